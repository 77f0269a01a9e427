// Stand-in for the HOTween tween library (not here): its plugins namespace, imported by one file and otherwise unused.
namespace Holoville.HOTween.Plugins { }
