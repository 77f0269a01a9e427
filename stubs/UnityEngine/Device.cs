// Stand-in for the engine's device and settings classes (the engine is not here): a fixed screen and
// device, and settings that hold their values.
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

	// A fixed landscape screen of 1280 x 720 pixels.
	public static class Screen
	{
		public static bool showCursor = true;

		public static int width
		{
			get { return 1280; }
		}

		public static int height
		{
			get { return 720; }
		}
	}

	public static partial class QualitySettings
	{
		public static int pixelLightCount;
		public static int masterTextureLimit;
		public static float shadowDistance;
		public static int shadowCascades;

		public static void SetQualityLevel(int index)
		{
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
		}

		internal static void ResetAll()
		{
			pixelLightCount = 0;
			masterTextureLimit = 0;
			shadowDistance = 0f;
			shadowCascades = 0;
		}
	}

	public static class RenderSettings
	{
		public static bool fog;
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
