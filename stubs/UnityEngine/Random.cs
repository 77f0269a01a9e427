// Stand-in for UnityEngine.Random (the engine is not here): the members the game's scripts call.
using System;

namespace UnityEngine
{
	// Setting seed restarts the sequence, so runs can be repeated.
	public static class Random
	{
		static int s_seed = Environment.TickCount;
		static System.Random s_rng = new System.Random(s_seed);

		public static int seed
		{
			get { return s_seed; }
			set { s_seed = value; s_rng = new System.Random(value); }
		}

		// In [0, 1], both ends included.
		static float Unit() { return s_rng.Next(0x1000001) / (float)0x1000000; }

		public static float Range(float min, float max) { return min + (max - min) * Unit(); }

		// min included, max excluded; min when they are equal.
		public static int Range(int min, int max)
		{
			if (max > min) return min + s_rng.Next(max - min);
			if (max < min) return min - s_rng.Next(min - max);
			return min;
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}
	}
}
