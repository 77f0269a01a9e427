// Stand-in for UnityEngine.Application (the engine is not here): scene loading, platform, data folder and the log.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		Android,
		LinuxPlayer
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static string loadedLevelName { get; internal set; } = string.Empty;

		public static int targetFrameRate = -1;

		// Set once Quit has been asked for; the player would close.
		public static bool isQuitting { get; private set; }

		/// <summary>
		/// Fixed here, never the editor and always playing, where Unity's values depend on how the
		/// game is run.
		/// </summary>
		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		/// <summary>
		/// Always Android here, whatever the machine, unlike Unity, which reports the platform the
		/// player runs on.
		/// </summary>
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		// GAME_DATA_DIR, else a folder in the user's home.
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
				{
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
				}
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static void LoadLevel(string name)
		{
			EngineLoop.RequestScene(name, null);
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			AsyncOperation operation = new AsyncOperation();
			EngineLoop.RequestScene(name, operation);
			return operation;
		}

		public static void Quit()
		{
			isQuitting = true;
		}

		internal static void Report(object message, LogType type)
		{
			LogCallback callback = logMessageReceived;
			if (callback != null)
			{
				Exception e = message as Exception;
				callback(e != null ? e.GetType().Name + ": " + e.Message : (message == null ? "Null" : message.ToString()), e != null ? e.StackTrace : string.Empty, type);
			}
		}

		internal static void ResetState()
		{
			loadedLevelName = string.Empty;
			isQuitting = false;
		}
	}
}
