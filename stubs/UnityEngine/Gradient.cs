// Stand-in for UnityEngine.Gradient and its keys (the engine is not here): the members the game's scripts call.
using System;

namespace UnityEngine
{
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	// Colour and alpha blend linearly between their keys and hold the end values outside them.
	[Serializable]
	public class Gradient
	{
		public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			GradientColorKey[] ck = (GradientColorKey[])colorKeys.Clone();
			Array.Sort(ck, (p, q) => p.time.CompareTo(q.time));
			if (ck.Length > 0)
			{
				int i = Segment(ck.Length, k => ck[k].time, time);
				if (i < 0) c = ck[0].color;
				else if (i >= ck.Length - 1) c = ck[ck.Length - 1].color;
				else c = Color.Lerp(ck[i].color, ck[i + 1].color, (time - ck[i].time) / (ck[i + 1].time - ck[i].time));
			}
			GradientAlphaKey[] ak = (GradientAlphaKey[])alphaKeys.Clone();
			Array.Sort(ak, (p, q) => p.time.CompareTo(q.time));
			c.a = 1f;
			if (ak.Length > 0)
			{
				int i = Segment(ak.Length, k => ak[k].time, time);
				if (i < 0) c.a = ak[0].alpha;
				else if (i >= ak.Length - 1) c.a = ak[ak.Length - 1].alpha;
				else c.a = Mathf.Lerp(ak[i].alpha, ak[i + 1].alpha, (time - ak[i].time) / (ak[i + 1].time - ak[i].time));
			}
			return c;
		}

		// The last key at or before time, or -1 before the first.
		static int Segment(int count, Func<int, float> timeOf, float time)
		{
			int i = -1;
			while (i + 1 < count && timeOf(i + 1) <= time) i++;
			return i;
		}
	}
}
