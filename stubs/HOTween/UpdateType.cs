// Stand-in for the HOTween tween library (not here): which clock advances a tween.
namespace Holoville.HOTween
{
	public enum UpdateType
	{
		Update,
		TimeScaleIndependentUpdate
	}
}
