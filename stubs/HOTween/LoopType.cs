// Stand-in for the HOTween tween library (not here): how a looping tween repeats.
namespace Holoville.HOTween
{
	public enum LoopType
	{
		Restart,
		Yoyo
	}
}
