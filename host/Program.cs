// The start: plays the engine player's part for the first scenes, printing the log, until the main menu is asked for.
using System;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public const float FRAME = 1f / 60f;

		public static int Main(string[] args)
		{
			Application.logMessageReceived += (condition, stackTrace, type) => Console.WriteLine("[" + type + "] " + condition);
			SceneLoader.OnSceneLoaded += () => Console.WriteLine("scene loaded: " + Application.loadedLevelName);
			Scenes.Register();
			Console.WriteLine("data folder: " + Application.persistentDataPath);
			bool reached = Run(Console.WriteLine);
			return reached ? 0 : 1;
		}

		// Loads the splash scene and steps frames until the main menu is asked for, or two simulated minutes pass.
		public static bool Run(Action<string> report)
		{
			Application.LoadLevel(Scenes.SPLASH);
			string scene = null;
			for (int frame = 0; frame < 120 * 60; frame++)
			{
				EngineLoop.Step(FRAME);
				if (Application.loadedLevelName != scene)
				{
					scene = Application.loadedLevelName;
					if (scene == Scenes.PERFORMANCE)
					{
						report("performance test started");
					}
					if (scene == "MainMenu")
					{
						report("quality level: " + PlayerPrefs.GetInt("AndroidQualitySetting"));
						report("main menu asked for at " + Time.time.ToString("0.00") + " s");
						return true;
					}
				}
			}
			report("the main menu was not asked for");
			return false;
		}
	}
}
