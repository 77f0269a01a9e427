// Stand-in for the HOTween tween library (not here): the easing curves the game names, and their math.
using System;

namespace Holoville.HOTween
{
	/// <summary>
	/// Only these curves are named here. HOTween's EaseType also has others, among them EaseInQuad,
	/// EaseInCubic, EaseInBounce, EaseInElastic and AnimationCurve, so a member's number here does
	/// not match the library's.
	/// </summary>
	public enum EaseType
	{
		Linear,
		EaseInSine,
		EaseOutSine,
		EaseInOutSine,
		EaseOutQuad,
		EaseInOutQuad,
		EaseOutCubic,
		EaseInOutCubic,
		EaseOutQuart,
		EaseInExpo,
		EaseOutExpo,
		EaseInOutExpo,
		EaseInCirc,
		EaseOutCirc,
		EaseInBack,
		EaseOutBack,
		EaseInOutBack,
		EaseOutBounce,
		EaseOutElastic
	}

	internal static class Easing
	{
		const double Back = 1.70158;

		// Maps the linear progress t in [0, 1] to the eased progress (Back and Elastic overshoot).
		public static float Apply(EaseType ease, float progress)
		{
			double t = progress;
			switch (ease)
			{
				case EaseType.EaseInSine: return (float)(1 - Math.Cos(t * Math.PI / 2));
				case EaseType.EaseOutSine: return (float)Math.Sin(t * Math.PI / 2);
				case EaseType.EaseInOutSine: return (float)((1 - Math.Cos(t * Math.PI)) / 2);
				case EaseType.EaseOutQuad: return (float)(1 - Math.Pow(1 - t, 2));
				case EaseType.EaseInOutQuad: return (float)(t < 0.5 ? 2 * t * t : 1 - Math.Pow(2 - 2 * t, 2) / 2);
				case EaseType.EaseOutCubic: return (float)(1 - Math.Pow(1 - t, 3));
				case EaseType.EaseInOutCubic: return (float)(t < 0.5 ? 4 * t * t * t : 1 - Math.Pow(2 - 2 * t, 3) / 2);
				case EaseType.EaseOutQuart: return (float)(1 - Math.Pow(1 - t, 4));
				case EaseType.EaseInExpo: return t <= 0 ? 0f : (float)Math.Pow(2, 10 * t - 10);
				case EaseType.EaseOutExpo: return t >= 1 ? 1f : (float)(1 - Math.Pow(2, -10 * t));
				case EaseType.EaseInOutExpo:
					if (t <= 0) return 0f;
					if (t >= 1) return 1f;
					return (float)(t < 0.5 ? Math.Pow(2, 20 * t - 10) / 2 : (2 - Math.Pow(2, 10 - 20 * t)) / 2);
				case EaseType.EaseInCirc: return (float)(1 - Math.Sqrt(Math.Max(0, 1 - t * t)));
				case EaseType.EaseOutCirc: return (float)Math.Sqrt(Math.Max(0, 1 - (t - 1) * (t - 1)));
				case EaseType.EaseInBack: return (float)(t * t * ((Back + 1) * t - Back));
				case EaseType.EaseOutBack:
				{
					double u = t - 1;
					return (float)(1 + u * u * ((Back + 1) * u + Back));
				}
				case EaseType.EaseInOutBack:
				{
					double s = Back * 1.525, u = 2 * t;
					if (u < 1) return (float)(u * u * ((s + 1) * u - s) / 2);
					u -= 2;
					return (float)((u * u * ((s + 1) * u + s) + 2) / 2);
				}
				case EaseType.EaseOutBounce: return (float)Bounce(t);
				case EaseType.EaseOutElastic:
					if (t <= 0) return 0f;
					if (t >= 1) return 1f;
					return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * (2 * Math.PI) / 0.3) + 1);
				default: return progress;
			}
		}

		static double Bounce(double t)
		{
			const double k = 7.5625, d = 2.75;
			if (t < 1 / d) return k * t * t;
			if (t < 2 / d) { t -= 1.5 / d; return k * t * t + 0.75; }
			if (t < 2.5 / d) { t -= 2.25 / d; return k * t * t + 0.9375; }
			t -= 2.625 / d;
			return k * t * t + 0.984375;
		}
	}
}
