// Stand-in for the HOTween tween library (not here): the callback types of a tween.
namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent tweenEvent);
	}
}
