// Stand-in for UnityEngine.Time (the engine is not here): the clock that EngineLoop advances.
namespace UnityEngine
{
	public static class Time
	{
		private static float frameDelta;
		internal static bool inFixedStep;

		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;

		public static float deltaTime
		{
			get { return inFixedStep ? fixedDeltaTime : frameDelta; }
		}

		public static float unscaledDeltaTime { get; private set; }

		public static float time { get; private set; }

		/// <summary>
		/// Moves only when a frame begins here, unlike the engine's, which reads the real clock at
		/// each call.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }

		public static float timeSinceLevelLoad { get; private set; }

		public static int frameCount { get; private set; }

		internal static void BeginFrame(float realDelta)
		{
			unscaledDeltaTime = realDelta;
			frameDelta = realDelta * timeScale;
			time += frameDelta;
			timeSinceLevelLoad += frameDelta;
			realtimeSinceStartup += realDelta;
			frameCount++;
		}

		internal static void LevelLoaded()
		{
			timeSinceLevelLoad = 0f;
		}

		internal static void ResetClock()
		{
			frameDelta = 0f;
			inFixedStep = false;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			unscaledDeltaTime = 0f;
			time = 0f;
			realtimeSinceStartup = 0f;
			timeSinceLevelLoad = 0f;
			frameCount = 0;
		}
	}
}
