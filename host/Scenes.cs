// The host's scenes: what the engine player would load from the first two scene files, built by hand.
using UnityEngine;

namespace Host
{
	public static class Scenes
	{
		public const string SPLASH = "Splash";
		public const string PERFORMANCE = "PerformanceScene";

		public static void Register()
		{
			EngineLoop.RegisterScene(SPLASH, BuildSplash);
			EngineLoop.RegisterScene(PERFORMANCE, BuildPerformance);
		}

		// A root object that stays inactive while its scripts get their fields, as a scene file's would.
		private static GameObject Inactive(string name, Transform parent)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			if (parent != null)
			{
				go.transform.parent = parent;
			}
			return go;
		}

		// The services that live across scenes, on one object of the splash scene that their Awake
		// keeps through every scene load: the Facebook and Fyber managers.
		public static void BuildServices()
		{
			GameObject services = Inactive("Services", null);
			services.AddComponent<FacebookManager>();
			services.AddComponent<FyberManager>();
			services.SetActive(true);
		}

		private static void BuildSplash()
		{
			BuildServices();

			GameObject camera = new GameObject("HudCamera");
			camera.tag = "HudCamera";
			camera.AddComponent<Camera>();

			// Prefabs live under an inactive holder, so their scripts run only in their copies.
			GameObject prefabs = Inactive("Prefabs", null);
			GameObject transition = new GameObject("TransitionSplash");
			transition.transform.parent = prefabs.transform;
			transition.AddComponent<UIWidget>();
			GameObject needle = new GameObject("Needle");
			needle.transform.parent = transition.transform;
			GameObject background = new GameObject("Background");
			background.transform.parent = transition.transform;
			GameObject bottom = new GameObject("Bottom");
			bottom.transform.parent = transition.transform;
			GameObject tip = new GameObject("Tip");
			tip.transform.parent = bottom.transform;
			FadeSceneTransition fade = transition.AddComponent<FadeSceneTransition>();
			fade.needle = needle.transform;
			fade.backGround = background.AddComponent<UITexture>();
			fade.tipLabel = tip.AddComponent<UILocalize>();
			fade.bottom = bottom;
			fade.firstTimeSplash = "loadingBackground_splash";
			fade.loadingWidgets = new UIWidget[] { fade.backGround };
			fade.maintTainLoadScreenSeconds = 0.5f;

			GameObject splash = Inactive("Splash", null);
			SplashController controller = splash.AddComponent<SplashController>();
			controller.torvaRia = new GameObject("Logo").AddComponent<UITexture>();
			controller.deathRaceSplash = new GameObject("GameSplash").AddComponent<UITexture>();
			controller.androidBackgroundColor = Color.white;
			controller.transitionSplash = transition;
			controller.path = "intro.mp4";
			splash.SetActive(true);
		}

		private static void BuildPerformance()
		{
			GameObject test = Inactive("PerformanceTest", null);
			FPSQualityAutoSetting setting = test.AddComponent<FPSQualityAutoSetting>();
			setting.percentaje = new GameObject("Percentage").AddComponent<UILabel>();
			setting.vertexCount = 10000;
			test.SetActive(true);
		}
	}
}
