using UnityEngine;

/// <summary>
/// The game's shared state, kept across scene loads. Instance finds it, or builds it from the
/// prefab "Blackboard", whose object also holds the car builder, the copilots, the campaign, the
/// offers and the rewards with their data. This part holds the settings and flags; the save and
/// the services built on it are in Blackboard.Services.cs.
/// </summary>
public partial class Blackboard : MonoBehaviour
{
	public const int DEFAULT_FUEL_AMOUNT = 5;
	public const int MAX_FUEL_AMOUNT = 10;
	public const int SECONDS_IN_A_DAY = 86400;
	public const int COPILOT_DEFAULT_REFRESH_DAYS = 1;
	/// <summary>
	/// The share of the player's level by which an enemy must be stronger to read HARD.
	/// </summary>
	public const float DIFFICULTY_PERCENT = 0.2f;

	/// <summary>
	/// Where the player is, for analytics.
	/// </summary>
	public static string applicationPlace;

	/// <summary>
	/// What the player was doing, for analytics when the application quits.
	/// </summary>
	public static string applicationQuitDetail;

	public bool premiumMode;
	public string BUNDLE_VERSION = "1.0.0";
	public string androidGlobalLeaderboardId;
	/// <summary>
	/// The unique name of the starter car.
	/// </summary>
	public string defaultCar;
	public float defaultTimeScale = 1f;
	public float defaultSoundVolume = 1f;

	// Debug switches.
	public bool unlockAllCars;
	public bool forceShowBoss;
	public bool forceDailyReward;
	public bool skipTutorial;
	public bool onlyCombatInRandom;
	public bool godMode;

	/// <summary>
	/// The menu screen opened by the next menu load.
	/// </summary>
	public MenuStates menuInitialState { get; set; }

	/// <summary>
	/// The part the upgrade screen selects when it opens.
	/// </summary>
	public CarSpecs.SpecType upgradeInitialSpec { get; set; } = CarSpecs.SpecType.PRIMARY_WEAPON;

	private static Blackboard instance;

	public static Blackboard Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<Blackboard>();
				if (instance == null)
				{
					GameObject prefab = (GameObject)Resources.Load("Blackboard");
					if (prefab == null)
					{
						Debug.LogError("The Blackboard prefab must exist in the Resources folder");
						return null;
					}
					// The copy wakes here, and Awake sets instance before its other components wake.
					GameObject go = (GameObject)Instantiate(prefab);
					go.name = "Blackboard";
					instance = go.GetComponent<Blackboard>();
					DontDestroyOnLoad(go);
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// An NGUI colour tag, "[rrggbb]", for label text; the text closes it with "[-]".
	/// </summary>
	public static string RGBtoHEX(Color _color)
	{
		Color32 c = _color;
		return "[" + c.r.ToString("x2") + c.g.ToString("x2") + c.b.ToString("x2") + "]";
	}

	/// <summary>
	/// A screen less elongated than 16:10 is taken for a tablet's.
	/// </summary>
	public bool IsTablet()
	{
		return (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Min(Screen.width, Screen.height) < 1.6f;
	}
}
