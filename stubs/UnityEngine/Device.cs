// Stand-in for the engine's device and settings classes (the engine is not here): they hold their values.
namespace UnityEngine
{
	public enum FullScreenMovieControlMode
	{
		Full,
		Minimal,
		CancelOnInput,
		Hidden
	}

	public static class Handheld
	{
		// No movie can be shown here: it returns at once, as after a tap.
		public static void PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
		}
	}

	public static partial class QualitySettings
	{
		private static int level;

		public static int pixelLightCount;
		public static int masterTextureLimit;

		public static void SetQualityLevel(int index)
		{
			level = index;
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			level = index;
		}
	}

	public static partial class SystemInfo
	{
		// A fixed device: 2 GB of memory.
		public static int systemMemorySize
		{
			get { return 2048; }
		}
	}
}
