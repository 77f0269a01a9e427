// Stand-in for the HOTween tween library (not here): real tweens advanced by the engine stand-in's loop.
using System.Collections.Generic;

namespace Holoville.HOTween
{
	public static class HOTween
	{
		static readonly List<Tweener> tweens = new List<Tweener>();

		public static Tweener To(object target, float duration, TweenParms parms)
		{
			return Add(new Tweener(target, duration, parms, false));
		}

		public static Tweener From(object target, float duration, TweenParms parms)
		{
			return Add(new Tweener(target, duration, parms, true));
		}

		public static void Kill()
		{
			foreach (Tweener t in tweens) t.killed = true;
			tweens.Clear();
		}

		// Stops every tween of the target where it is, without completing it.
		public static void Kill(object target)
		{
			foreach (Tweener t in tweens.ToArray())
			{
				if (ReferenceEquals(t.target, target)) Remove(t);
			}
		}

		public static void Complete()
		{
			foreach (Tweener t in tweens.ToArray())
			{
				if (t.killed) continue;
				if (t.TargetGone) Remove(t);
				else t.Complete();
			}
		}

		// Jumps every tween of the target to its end, firing OnComplete.
		public static void Complete(object target)
		{
			foreach (Tweener t in tweens.ToArray())
			{
				if (!t.killed && ReferenceEquals(t.target, target)) t.Complete();
			}
		}

		// True while a tween of the target runs or waits out its delay.
		public static bool IsTweening(object target)
		{
			foreach (Tweener t in tweens)
			{
				if (ReferenceEquals(t.target, target) && t.Playing) return true;
			}
			return false;
		}

		// The engine stand-in's own hook, called once per frame after the scripts' Update.
		public static void EngineStep(float scaledDeltaTime, float unscaledDeltaTime)
		{
			foreach (Tweener t in tweens.ToArray())
			{
				if (t.killed) continue;
				if (t.TargetGone) Remove(t);
				else t.Step(t.TimeScaleIndependent ? unscaledDeltaTime : scaledDeltaTime);
			}
		}

		// The engine stand-in's own hook, called from its test reset: drops every tween.
		public static void EngineReset()
		{
			Kill();
		}

		static Tweener Add(Tweener t)
		{
			if (t.target == null) t.killed = true;
			else tweens.Add(t);
			return t;
		}

		internal static void Remove(Tweener t)
		{
			t.killed = true;
			tweens.Remove(t);
		}
	}
}
