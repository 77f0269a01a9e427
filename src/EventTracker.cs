/*
 * A persistent MonoBehaviour singleton sends gameplay, economy and purchase analytics to
 * GameAnalytics and reports achievements. It also keeps a per-user purchase history that it loads
 * and saves through SaveGame<UserHistoryData>. Initialize must run before most tracking: it reads
 * the save game from Blackboard, turns logging off for jailbroken saves and hooks shop and
 * Facebook events. Each frame, Update sends race checkpoint stats during season missions, and once
 * total play time passes each entry of trackingTimes it sends a one-time snapshot of the user's
 * history. The nested tracking classes are single-use events: most constructors fill public fields
 * and call Track, whose overrides send events when logToGA is set and then chain to the base
 * Track, which only writes a debug line.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

public class EventTracker : MonoBehaviour
{
	/// <summary>
	/// Keys that tie game milestones to entries of the achievements array. The _0 to _3 entries of
	/// each family are reported together on every qualifying event, so each tier's counter moves by
	/// the same increment.
	/// </summary>
	public enum ACHIEVEMENT_TYPE
	{
		SEASON_0_COMPLETED,
		SEASON_1_COMPLETED,
		SEASON_2_COMPLETED,
		SEASON_0_LADDER_COMPLETED,
		SEASON_1_LADDER_COMPLETED,
		SEASON_2_LADDER_COMPLETED,
		DAILY_TOTAL_0,
		DAILY_TOTAL_1,
		DAILY_TOTAL_2,
		DAILY_TOTAL_3,
		CHALLENGE_TOTAL_0,
		CHALLENGE_TOTAL_1,
		CHALLENGE_TOTAL_2,
		CHALLENGE_TOTAL_3,
		WINS_TOTAL_0,
		WINS_TOTAL_1,
		WINS_TOTAL_2,
		WINS_TOTAL_3,
		UPGRADES_TOTAL_0,
		UPGRADES_TOTAL_1,
		UPGRADES_TOTAL_2,
		UPGRADES_TOTAL_3
	}

	/// <summary>
	/// One achievement entry, filled in the inspector. GetAchievement matches entries by type, and
	/// isIncremental picks between a step increment and a single full unlock.
	/// </summary>
	[Serializable]
	public class Achievement
	{
		public ACHIEVEMENT_TYPE type;
		public string androidId;
		public string iosId;
		public bool isIncremental = true;
		
		/// <summary>
		/// Returns androidId whatever the platform, and UnlockAchievement passes this id to both
		/// reporting paths.
		/// </summary>
		public string GetId()
		{
			return androidId;
		}
	}
	
	/// <summary>
	/// Searched linearly by GetAchievement. When two entries share a type, the first one wins.
	/// </summary>
	public Achievement[] achievements;
	/// <summary>
	/// When set, the base Track writes each event's name and fields to the Unity console.
	/// </summary>
	public bool showDebugInfo;

	/// <summary>
	/// Cached from Blackboard by Initialize or lazily by SaveGame(). Several tracking classes read
	/// this field directly through instance.saveGame, which skips the lazy path.
	/// </summary>
	private DRSaveGame saveGame;
	/// <summary>
	/// Purchase and progress history that goes with the save. It is persisted only when the app
	/// pauses or quits.
	/// </summary>
	private UserHistoryData userHistoryData;
	private bool initialized;
	/// <summary>
	/// Set by the shop open and close handlers. The quit and pause events read it to report "SHOP
	/// OPENED" when no detail is given.
	/// </summary>
	private bool shopOpened;
	/// <summary>
	/// Becomes true on the first restore-purchases event, and no shown code clears it. From then
	/// on, non-consumable purchases are not sent to GameAnalytics.
	/// </summary>
	private bool purchasesRestored;

	public string flurryKeyiOS = "YOUR_FLURRY_IOS_KEY";
	public string flurryKeyAndroid = "YOUR_FLURRY_ANDROID_KEY";
	/// <summary>
	/// Initialize overwrites both flags from the jailbreak state, so the inspector values only hold
	/// until then.
	/// </summary>
	public bool logToFlurry = true;
	public bool logToGA = true;

	/// <summary>
	/// Play-time thresholds in seconds, in ascending order. TrackUserHistoryInfo divides each by 60
	/// for its label, so 30*60 = 1800 gives "First 30 min". The saved trackingTimeIndex walks
	/// through them one at a time.
	/// </summary>
	public float[] trackingTimes = { 30*60, 60*60, 3*60*60 };

	/// <summary>
	/// Race checkpoints in seconds since the scene loaded. They must ascend, because Update only
	/// ever compares against the next unsent entry.
	/// </summary>
	public float[] raceTrackingTimes = { 15, 30, 45, 60, 75, 100, 115, 130, 145, 150, 175, 200 };
	/// <summary>
	/// Index of the next checkpoint in raceTrackingTimes. It lives only in memory, and Update
	/// resets it when the level clock drops below the last sent checkpoint.
	/// </summary>
	private int raceTimeIndex = 0;

	private static EventTracker instance;
	/// <summary>
	/// Lazily resolves the singleton. It first looks for an existing EventTracker in the scene,
	/// then instantiates the "EventTracker" prefab from Resources. If the prefab is absent it logs
	/// an error and returns null, so callers can still get null back.
	/// </summary>
	public static EventTracker Instance
	{
		get
		{
			if (instance == null)
			{
				// Try to find an EventTracker
				instance = (EventTracker) GameObject.FindObjectOfType(typeof(EventTracker));

				if (instance == null)
				{
					GameObject resource = (GameObject) Resources.Load("EventTracker");
					if (resource == null)
					{
						Debug.LogError("EventTracker prefab must exist in Resources folder");
					}
					else 
					{
						GameObject prefabInstance = (GameObject) MonoBehaviour.Instantiate(resource);
						if (prefabInstance)
						{
							instance = prefabInstance.GetComponent<EventTracker>();
							// Renames the component's GameObject (Component.name is the
							// GameObject's name), so the clone does not keep Unity's "(Clone)"
							// suffix.
							instance.name = "EventTracker";
						}
					}
				}
			}

			return instance;
		}
	}

	/// <summary>
	/// Whichever EventTracker wakes last becomes the static instance. It survives scene loads, so
	/// the history and flags persist across levels.
	/// </summary>
	void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Runs its body only once per tracker object; later calls do nothing. Blackboard must be
	/// initialized first, because the save game it exposes decides the logging flags and the
	/// first-execution event.
	/// </summary>
	public void Initialize(string _sampleId, string _version)
	{
		if(!initialized)
		{
			Blackboard.Instance.Initialize();
			saveGame = Blackboard.saveGame;
			// A jailbroken save disables both analytics paths. Every Track override checks
			// logToGA, so after this point none of those events are sent.
			logToGA = !saveGame.isJailBroken;
			logToFlurry = !saveGame.isJailBroken;

			// Handlers are attached only if the shop and Facebook managers exist at this moment.
			// Because the initialized flag blocks later calls, a manager created afterwards is
			// never hooked.
			if (BravoShop.Instance != null)
			{
				BravoShop.Instance.OnShopOpen += HandleOnShopOpen;
				BravoShop.Instance.OnShopCloseEvent += HandleOnShopCloseEvent;
				BravoShop.Instance.onPurchaseSuccesfull += HandleonPurchaseSuccesfull;
				BravoShop.Instance.OnRestorePurchases += HandleOnRestorePurchases;
			}
			if (FacebookManager.instance != null)
			{
				FacebookManager.instance.OnGetUserData += HandleOnGetUserData;
			}

			// GAMEANALYTICS
			if (logToGA)
			{
				if (GameInitializer.Instance != null)
				{
					string sampleID = GameInitializer.Instance.sampleID;
					
					// The build string is written only when GameInitializer holds a non-empty
					// sampleID, but the value written comes from the parameters. With version
					// "1.2" and sample "B", every build entry becomes "1.2B".
					if (!string.IsNullOrEmpty(sampleID))
					{
						for (int i = 0; i < GameAnalyticsSDK.GameAnalytics.SettingsGA.Build.Length;++i)
						{
							GameAnalyticsSDK.GameAnalytics.SettingsGA.Build[i] = _version + _sampleId;
						}
					}
				}
			}

			// The history is loaded before initialized is set, so UserData() later returns this
			// copy rather than loading again.
			userHistoryData = SaveGame<UserHistoryData>.Load();

			initialized = true;

			// The flag is cleared before the event is logged, so the "FIRST EXECUTION" event goes
			// out once per save, as long as the save is persisted afterwards.
			if(saveGame.firstExecution)
			{
				saveGame.firstExecution = false;
				Instance.SimpleLog("FIRST EXECUTION");
			}
		}
	}

	void OnDestroy()
	{
		// Clears the static reference, so the next Instance access searches the scene or
		// instantiates the prefab again.
		instance = null;
	}

	void Start()
	{
		DontDestroyOnLoad(gameObject);
	}

	void OnEnable()
	{
	}

	void OnApplicationPause(bool _paused) 
	{   
		// Saves only when pausing, not when resuming. On mobile, a pause may be the last callback
		// before the process is killed.
		if (_paused) SaveGame<UserHistoryData>.Save();
	}

	void OnApplicationQuit()
	{
		SaveGame<UserHistoryData>.Save();
	}

	/// <summary>
	/// Runs two independent checks each frame: race checkpoint stats while a season mission is in
	/// play, and play-time milestone snapshots that run whatever the logging flag.
	/// </summary>
	void Update()
	{
		if(logToGA)
		{
			if (GameMode.Instance != null && CampaignManager.SelectedRace != null && CampaignManager.SelectedRace.raceType == RaceType.SeasonMission)
			{
				// Each checkpoint fires once. The index moves on after sending, so later frames
				// wait for the next threshold. Times are seconds since the scene loaded, so the 15
				// entry sends on the first frame past 15 s, and a clock back under the last sent
				// checkpoint is a new race, which starts again from the first.
				if (raceTimeIndex > 0 && Time.timeSinceLevelLoad < raceTrackingTimes[raceTimeIndex - 1])
				{
					raceTimeIndex = 0;
				}
				// The first check in the comment above resets the index for a new race. This one
				// sends at most one checkpoint per frame, so a frame that jumps past two
				// thresholds sends the second one on the next frame.
				if (raceTimeIndex < raceTrackingTimes.Length && Time.timeSinceLevelLoad >= raceTrackingTimes[raceTimeIndex])
				{
					SeasonMissionRace race = CampaignManager.SelectedRace as SeasonMissionRace;
					// The id has the form "In Game Progress
					// Detail:<pathsDefinitionId>:<checkpoint>SECONDS:", and each stat name is
					// appended to it. A checkpoint of 15 gives "...:15SECONDS:SHOOTS".
					string trackingId = "In Game Progress Detail:" + race.missionInfo.pathsDefinitionId + ":" + raceTrackingTimes[raceTimeIndex] + "SECONDS:";
					float enemyLife = 0;
					// Enemy life stays 0 until the enemy vehicle reports it is initialized. Shots
					// come from the player's first main weapon.
					if (GameMode.Instance.EnemyVehicle.IsInitialized())
					{
						enemyLife = GameMode.Instance.EnemyVehicle.LifeModule.GetPercentage();
					}
					float playerShoots = GameMode.Instance.PlayerVehicle.Weapons.MainWeapons[0].GetTotalShots();
					float playerAccuracy = GameMode.Instance.GetPlayerPrimaryAccuaracy();
					GameAnalyticsSDK.GA_Design.NewEvent(trackingId + "ENEMY LIFE", enemyLife);
					GameAnalyticsSDK.GA_Design.NewEvent(trackingId + "SHOOTS", playerShoots);
					GameAnalyticsSDK.GA_Design.NewEvent(trackingId + "ACCURACY", playerAccuracy);
					raceTimeIndex ++;
				}
			}
		}
		// PLAY TIME TRACKING
		if (trackingTimes == null || trackingTimes.Length == 0)
		{ 
			return;
		}
		
		// The milestone index is stored in the user history, so thresholds already reported stay
		// reported across sessions once the history is saved.
		UserHistoryData data = UserData();
		if (data.trackingTimeIndex >= trackingTimes.Length)
		{
			return;
		}
		
		// Uses a strict greater-than on total play time. TrackUserHistoryInfo advances the index,
		// so each threshold fires once and the next frame compares against the following entry.
		if (Blackboard.Instance.GetTotalPlayTime() > trackingTimes[data.trackingTimeIndex])
		{
			TrackUserHistoryInfo();
			Debug.LogError("TRACKING TIME INFO");
		}
	}

	/// <summary>
	/// Returns the first configured achievement whose type matches. If none matches, it logs an
	/// error and returns null, and callers skip reporting.
	/// </summary>
	private Achievement GetAchievement(ACHIEVEMENT_TYPE _type)
	{
		foreach (Achievement achievement in achievements)
		{
			if (achievement.type == _type)
			{
				return achievement;
			}
		}

		Debug.LogError("Requested unsupported achievement type '" + _type.ToString() + "'!");
		return null;
	}

	/// <summary>
	/// Maps a game milestone to its configured achievement. Incremental ones add _increment steps
	/// through Google Play Games; others are fully unlocked through Unity's Social API. An
	/// unconfigured type logs an error and reports nothing.
	/// </summary>
	public void UnlockAchievement(ACHIEVEMENT_TYPE _type, int _increment = 1)
	{
		// Get the achievement information from the type
		// Check if it's incremental or not
		Achievement achievement = GetAchievement(_type);
		if (achievement == null)
		{
			return;
		}

		if (achievement.isIncremental)
		{
			IncrementAchievement(achievement.GetId(), _increment);
		}
		else
		{
			UnlockAchievement(achievement.GetId());
		}
	}

	public void UnlockAchievement(string _id)
	{
		// Progress of 100.0 marks the achievement unlocked. The callback ignores whether the
		// report succeeded.
		Social.ReportProgress(_id, 100.0, (bool success) => {});
	}

	public void IncrementAchievement(string _id, int _increment)
	{
		// Adds _increment steps to an incremental achievement on the Google Play Games platform.
		// The result callback is ignored.
		GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(_id, _increment, (bool success) => {});
	}

	//Simple log using GameAnalytics

	public void SimpleLog(string _eventName, object _value = null)
	{
		// Sends a design event with only the name, and only when GameAnalytics logging is on.
		if (logToGA)
		{
			GameAnalyticsSDK.GA_Design.NewEvent(_eventName);
		}
	}

	/// <summary>
	/// Sends a snapshot of the user's history and economy for the current play-time milestone, then
	/// advances the milestone index so Update moves to the next threshold. The index advances even
	/// when logToGA is off, so skipped milestones are not sent later.
	/// </summary>
	public void TrackUserHistoryInfo()
	{
		UserHistoryData userData = UserData();
		DRSaveGame currentSaveGame = SaveGame();

		// With the index at 1 and the default 60*60 threshold, the label is "First 60 min". Every
		// event below is prefixed with it.
		string id = "First " + Mathf.RoundToInt(trackingTimes[userData.trackingTimeIndex] / 60) + " min";

		if (logToGA)
		{
			//UPGRADES
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":UPGRADES PURCHASED COUNTER", userData.GetTotalUpgradesPurchases());
			// One event per upgrade type, carrying the count that UpgradeCarTrackingInfo
			// accumulated for it.
			foreach (KeyValuePair<string, int> pair in userData.upgrades)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(id + ":UPGRADES PURCHASED:" + pair.Key, pair.Value);
			}

			//CARS
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":CARS PURCHASED COUNTER", userData.GetTotalCars());
			// The car counts come from BuyCarTrackingInfo, which stores 1 per distinct car, so
			// each value here is 1.
			foreach(KeyValuePair<string, int> pair in userData.cars)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(id + ":CARS PURCHASED COUNTER:" + pair.Key, pair.Value);
			}

			//COPILOTS
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":COPILOTS PURCHASED COUNTER", userData.GetTotalCopilots());
			foreach(KeyValuePair<string, int> pair in userData.copilots)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(id + ":COPILOTS PURCHASED:" + pair.Key, pair.Value);
			}

			//COLORS
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":SKINS PURCHASED COUNTER", userData.skinsAndColor.Count);
			// One valueless event per recorded purchase string of the form "<car> Skin<n>
			// Color<n>".
			foreach(string str in userData.skinsAndColor)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(id + ":SKINS PURCHASED:" + str);
			}

			GameAnalyticsSDK.GA_Design.NewEvent(id + ":COLORS PURCHASED COUNTER", userData.colors);

			//ECONOMY
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":TOTAL HARD COINS EARNED", currentSaveGame.goldEarned);
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":TOTAL HARD COINS EXPENDED", currentSaveGame.goldSpent);
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":TOTAL SOFT COINS EARNED", currentSaveGame.cashEarned);
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":TOTAL SOFT COINS EXPENDED", currentSaveGame.cashSpent);
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":SOFT COINS IN BANK", currentSaveGame.cash);
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":HARD COINS IN BANK", currentSaveGame.gold);

			//GAS
			string hasGasToPlay = currentSaveGame.fuel > 0 ? "YES" : "NO";
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":FUEL:" + hasGasToPlay);

			//FACEBOOK
			string hasLoggedIn = currentSaveGame.hasLoggedInFb ? "YES" : "NO";
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":HAS LOGGED TO FACEBOOK:" + hasLoggedIn);

			//RACES
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":RACE RESULTS:VICTORIES", currentSaveGame.racesWon);
			GameAnalyticsSDK.GA_Design.NewEvent(id +":RACE RESULTS:DEFEATS", currentSaveGame.racesLost);
			// Win-loss balance over all races. With 6 wins and 2 losses it is (6 - 2) / 8 = 0.5.
			// With at least one race, it ranges from -1 (all losses) to 1 (all wins).
			float playerQuality = (float) (currentSaveGame.racesWon - currentSaveGame.racesLost) / (float)(currentSaveGame.racesWon + currentSaveGame.racesLost);
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":PLAYER QUALITY", playerQuality);

			//LEVEL
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":PLAYER XP LEVEL", currentSaveGame.level);

			//MISSIONS
			string campaignId = Blackboard.campaignManager.campaigns[0].id;
			int latestSeasonUnlocked = currentSaveGame.GetLatestSeasonUnlocked(campaignId);
			int latestMissionSeason = currentSaveGame.GetNextSeasonMissionLevel(campaignId);
			string mission = "Season " + latestSeasonUnlocked + " Mission " + latestMissionSeason;
			GameAnalyticsSDK.GA_Design.NewEvent(id + ":MISSION COMPLETED:" + mission);
		}
		// Advanced after the events are sent, so the index still points at the threshold being
		// reported while the label is built.
		userData.trackingTimeIndex ++;
	}

	//Handlers

	private void HandleOnShopOpen(string _context, bool _auto)
	{
		// The constructor sends the "Shop Open" event itself. The object is not kept.
		new ShopOpenTrackingInfo (_context, _auto);
		shopOpened = true;
	}

	private void HandleOnShopCloseEvent()
	{
		shopOpened = false;
	}

	/// <summary>
	/// Handles a successful shop purchase. It records the pack, picks a KPI category and a
	/// hard-coin amount from the Google product id, then sends a GameAnalytics business event and a
	/// resource source event.
	/// </summary>
	private void HandleonPurchaseSuccesfull(BravoShopItem _item, string _receipt, string _signature)
	{
		 new BuyHardCoinTrackingInfo(_item.inGameItemName);

		// Adjust Revenue
		string token = null;
		string packNameForKpi = "HardCoin";
		int hardCoinsNonStandable = 0;

		// Each known product id selects a token string and a hard-coin amount. The five coin packs
		// read their amounts from the active game data; the fuel product switches the category to
		// "Gas". An unknown id leaves the token null, the category "HardCoin" and the amount 0.
		switch (_item.GetProductId(BravoShopItem.ShopItemStore.GOOGLE))
		{
			case "com.peltara.deathrace.hardcoinpack1": 		
				token = "ADJUST_EVENT_TOKEN_1";
				hardCoinsNonStandable = GameInitializer.Instance.GetActiveData().hardCoinPack1;
				break;
			case "com.peltara.deathrace.hardcoinpack2": 		
				token = "ADJUST_EVENT_TOKEN_2";
				hardCoinsNonStandable = GameInitializer.Instance.GetActiveData().hardCoinPack2;
				break;
			case "com.peltara.deathrace.hardcoinpack3": 		
				token = "ADJUST_EVENT_TOKEN_3";
				hardCoinsNonStandable = GameInitializer.Instance.GetActiveData().hardCoinPack3;
				break;
			case "com.peltara.deathrace.hardcoinpack4": 		
				token = "ADJUST_EVENT_TOKEN_4";
				hardCoinsNonStandable = GameInitializer.Instance.GetActiveData().hardCoinPack4;
				break;
			case "com.peltara.deathrace.hardcoinpack5": 		
				token = "ADJUST_EVENT_TOKEN_5";
				hardCoinsNonStandable = GameInitializer.Instance.GetActiveData().hardCoinPack5;
				break;
			case "com.peltara.deathrace.fuelupgrade": 		
				token = "ADJUST_EVENT_TOKEN_6";
				packNameForKpi = "Gas";
				hardCoinsNonStandable = 10;
				break;
		}
		
		if (!string.IsNullOrEmpty(token))
		{
			double value = 0;
			if(!double.TryParse(_item.Price, out value))
			{
				Debug.LogWarning("Can't log to adjust because price format isn0t parseable to double: " + _item.Price);
			}
		}
		
		// GameAnalytics
		if (logToGA)
		{
			// Don't send to Analytics when localy restoring purchases
			if(_item.consumable || !purchasesRestored)
			{

				// A comma decimal separator is turned into a dot before parsing, so a price of
				// "0,99" becomes "0.99". A price that fails to parse sends nothing to
				// GameAnalytics.
				string stringPrice = _item.Price.Replace(',','.');
				float price = 0;
				if(float.TryParse(stringPrice, out price))
				{
					// Business events take the amount in minor units: 0.99 * 100 = 99 after
					// rounding. RoundToInt absorbs float error such as 98.99999.
					price = price * 100;
					int RoundedPrice = Mathf.RoundToInt(price);

					Debug.Log("IN APP: " + RoundedPrice + " CODE: " + _item.CurrencyCode);
					GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay(_item.CurrencyCode, RoundedPrice, packNameForKpi, _item.inGameItemName, BravoShop.Instance.ContextWhereOpened, _receipt, _signature);
					// Coin packs add their configured hard-coin amount as a "Purchase" source. The
					// fuel product adds one "Gas" unit instead.
					if (packNameForKpi == "HardCoin")
					{
						GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "HardCoin", hardCoinsNonStandable, "Purchase", _item.inGameItemName);
					}
					else if (packNameForKpi == "Gas")
					{
						GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Gas", 1, "Purchase", "GasTankIncreased");
					}
				}
			}
		}
	}

	private void HandleOnGetUserData()
	{
		if (logToGA)
		{
			// Links the GameAnalytics user to the Facebook user id once the Facebook manager
			// reports user data.
			GameAnalyticsSDK.GameAnalytics.SetFacebookId(FB.UserId);
		}
	}

	private void HandleOnRestorePurchases()
	{
		purchasesRestored = true;
	}

	/// <summary>
	/// Lazily returns the game save held by Blackboard and caches it in the field that the tracking
	/// classes also read.
	/// </summary>
	public DRSaveGame SaveGame()
	{
		if (saveGame == null)
		{
			saveGame = Blackboard.saveGame;
		}
		return saveGame;
	}

	public UserHistoryData UserData()
	{
		if (userHistoryData == null)
		{
			// global:: names the top-level SaveGame<T> type rather than this class's SaveGame
			// method. The loaded history is cached, so every tracking class edits the same object
			// that pause and quit save.
			userHistoryData = global::SaveGame<UserHistoryData>.Load();
		}
		return userHistoryData;
	}

	////////////////////////////
	/// Tracking info classes
	////////////////////////////

	public class CommonTrackingInfo  
	{
		/// <summary>
		/// Name prefix for events. The base constructor fills it with the runtime type name when
		/// given an empty string, and every subclass then overwrites it with its own label.
		/// </summary>
		public string eventName;
		
		public CommonTrackingInfo(string _eventName = "")
		{
			if (string.IsNullOrEmpty(_eventName))
			{
				eventName = GetType().ToString();

			}
			else
			{
				eventName = _eventName;
			}
		}

		/// <summary>
		/// Has a private setter, so only StartTrackingTime turns it on, and nothing shown turns it
		/// off.
		/// </summary>
		public bool Timed
		{
			get;
			private set;
		}

		/// <summary>
		/// Builds a name-to-text map of every public field, inherited ones included, through
		/// reflection. Fields whose value is null are skipped, and eventName is left out. Private
		/// fields such as NoFuelTrackingInfo.where never appear.
		/// </summary>
		public Dictionary<string, string> GetTrackingInfoDictionary()
		{
			Dictionary<string, string> trackingParams = new Dictionary<string, string>();

			FieldInfo[] fields = GetType().GetFields();

			foreach( FieldInfo info in fields ) 
			{
				if (info == null || info.GetValue(this) == null)
				{
					continue;
				}
				if (info.Name != "eventName")
				{
					trackingParams.Add(info.Name, info.GetValue(this).ToString());
				}
			}
			
			return trackingParams;
		}

		/// <summary>
		/// Formats the event for the console as "&lt;name&gt;: {[field,value]...}" wrapped in a
		/// yellow rich-text color tag, using the reflected field map.
		/// </summary>
		public string ToString()
		{
			Dictionary<string, string> trackingParams = GetTrackingInfoDictionary();

			string str = "<color=yellow>" + eventName + ": {";
			foreach(KeyValuePair<string, string> pair in trackingParams)
			{
				str += string.Format("[{0},{1}]", pair.Key, pair.Value);
			}
			str += "}</color>";

			return str;
		}

		public virtual void StartTrackingTime()
		{
			Timed = true;
		}

		/// <summary>
		/// The base step of every event. It sends nothing to analytics and only logs the formatted
		/// event when showDebugInfo is set. Overrides call it after, or in two cases before, their
		/// own GameAnalytics calls.
		/// </summary>
		public virtual void Track()
		{
			if (Instance.showDebugInfo)
			{
				Debug.Log(ToString());
			}
		}
	}

	/// <summary>
	/// Adds a snapshot of the player's economy and play time to an event. The base constructor runs
	/// before the derived one, so the values are taken before the purchase or event fields are set.
	/// </summary>
	public class CommonTrackingInfoForMenus : CommonTrackingInfo
	{
		public int softCoins;
		public int hardCoins;
		public int softCoinsSpent;
		public int hardCoinsSpent;
		public float playerQuality;
		public float playTime;
		
		public CommonTrackingInfoForMenus() : base(string.Empty)
		{
			DRSaveGame saveGame = EventTracker.Instance.SaveGame();
			
			softCoins = saveGame.cash;
			hardCoins = saveGame.gold;
			
			playTime = Blackboard.Instance.GetTotalPlayTime();
			// Same win-loss balance as TrackUserHistoryInfo: 3 wins and 1 loss gives (3 - 1) / 4 =
			// 0.5.
			playerQuality = (float) (saveGame.racesWon - saveGame.racesLost) / (float)(saveGame.racesWon + saveGame.racesLost);
			softCoinsSpent = saveGame.cashSpent;
			hardCoinsSpent = saveGame.goldSpent;
		}
	}

	/// <summary>
	/// Purchase event base that turns the save's latest-purchase record into an amount and a
	/// currency for GameAnalytics resource sinks.
	/// </summary>
	public class BuyTrackingInfo : CommonTrackingInfoForMenus 
	{
		public bool isCash;
		public int quantity;
		public float discount;
		public string currencyId;
		
		public BuyTrackingInfo(DRSaveGame.LatestPurchaseData _latestPurchaseData)
		{
			isCash = _latestPurchaseData.isCash;
			discount = _latestPurchaseData.discount;
			// Amount spent is the balance before minus the balance after. A purchase taking the
			// balance from 500 to 350 gives a quantity of 150.
			quantity = _latestPurchaseData.old - _latestPurchaseData.current;
			currencyId = _latestPurchaseData.isCash ? "SoftCoin" : "HardCoin";
		}
	}
	
	/// <summary>
	/// Event base for screens offering an item. It records whether the player could afford the soft
	/// and hard prices at that moment.
	/// </summary>
	public class WantToBuyTrackingInfo : CommonTrackingInfoForMenus
	{
		//I can buy
		public bool hasSoftCoins;
		public bool hasHardCoins;
		public float discount;
		
		public WantToBuyTrackingInfo(int _softCost, int _hardCost, float _discount)
		{
			// Affordability uses greater-or-equal, so a balance of exactly the price counts as
			// able to buy.
			hasSoftCoins = EventTracker.Instance.SaveGame().cash >= _softCost;
			hasHardCoins = EventTracker.instance.SaveGame().gold >= _hardCost;
			discount = _discount;
		}
		
		/// <summary>
		/// Collapses the two affordability flags into "Both", "Soft", "Hard" or "None". With 100
		/// cash and 5 gold, a soft price of 200 and a hard price of 3 give "Hard".
		/// </summary>
		protected string GetHashCash()
		{
			string hasCash = "None";
			if (hasSoftCoins && hasHardCoins)
			{
				hasCash = "Both";
			}
			if (hasSoftCoins && !hasHardCoins)
			{
				hasCash = "Soft";
			}
			if (!hasSoftCoins && hasHardCoins)
			{
				hasCash = "Hard";
			}
			return hasCash;
		}
	}
	
	/// <summary>
	/// Reports a car purchase or a tier upgrade, along with the currency sink. Plain purchases are
	/// also recorded in the user history.
	/// </summary>
	public class BuyCarTrackingInfo : BuyTrackingInfo
	{
		public string car;
		public bool upgradeToTier;
		
		public BuyCarTrackingInfo(string _car, bool _upgradedToTier, DRSaveGame.LatestPurchaseData _latestPurchaseData) : base (_latestPurchaseData)
		{
			eventName = "Buy Car";
			car = _car;
			upgradeToTier = _upgradedToTier;
			Track();
		}

		public override void Track()
		{
			if (instance.logToGA)
			{
				// The play time in minutes, rounded, is sent as the event value: 125 seconds gives
				// 2.08, which rounds to 2.
				float time = Mathf.RoundToInt(Blackboard.Instance.GetTotalPlayTime() / 60.0f);
				if (!upgradeToTier)
				{
					GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + car, time);
					GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, currencyId, quantity, "Car", car);
				}
				else
				{
					GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":UpgradeToTier:" + car, time);
					GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, currencyId, quantity, "CarUpgradeTier", car);
				}
			}
			// Only plain purchases enter the history, and each car is stored once with a value of
			// 1, so buying a car again changes nothing.
			if (!upgradeToTier)
			{
				UserHistoryData userData = EventTracker.Instance.UserData();
				if (!userData.cars.ContainsKey(car))
				{
					userData.cars.Add(car, 1);
				}
			}
			base.Track();
		}
	}
	
	/// <summary>
	/// Reports an upgrade purchase and counts it per upgrade type in the user history, which
	/// TrackUserHistoryInfo later reports.
	/// </summary>
	public class UpgradeCarTrackingInfo : BuyTrackingInfo
	{
		public string car;
		public string upgradeType;
		public int upgradeLevel;
		
		public UpgradeCarTrackingInfo(string _car, string _upgradeType, int _upgradeLevel, DRSaveGame.LatestPurchaseData _latestPurchaseData) : base (_latestPurchaseData)
		{
			eventName = "Upgrade Purchased";
			car = _car;
			upgradeType = _upgradeType;
			upgradeLevel = _upgradeLevel;
			Track();
		}

		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + upgradeType, 1);
                GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + upgradeType + ":" + upgradeLevel);
                // playTime is the snapshot in seconds taken by the menu base constructor, so
                // dividing by 60 sends minutes: 300 seconds gives 5.
                GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + upgradeType + ":Play Time", playTime / 60.0f);
			}
			UserHistoryData userData = EventTracker.Instance.UserData();
			// The first purchase of a type creates its entry at 0, and the increment then makes it
			// 1. Each later purchase adds one.
			if (!userData.upgrades.ContainsKey(upgradeType.ToString()))
			{
				userData.upgrades.Add(upgradeType.ToString(), 0);
			}
			userData.upgrades[upgradeType.ToString()] ++;

			base.Track();
		}
	}
	
	/// <summary>
	/// Reports how an upgrade finished and the currency spent on it. endType is "Quick" when the
	/// task was quick-completed and "Immediate" when it completed with zero length; anything else
	/// is "Normal".
	/// </summary>
	public class UpgradeCompleted : BuyTrackingInfo
	{
		public string car;
		public string upgradeType;
		public int upgradeLevel;
		public string endType;
		
		
		public UpgradeCompleted(string _car, string _upgradeType, int _upgradeLevel, Task<TaskTypes> _task, DRSaveGame.LatestPurchaseData _latestPurchaseData) : base (_latestPurchaseData)
		{
			eventName = "Upgrade Completed";
			car = _car;
			upgradeType = _upgradeType;
			upgradeLevel = _upgradeLevel;
			endType = "Normal";
			if (_task.status == Status.QUICK_COMPLETED)
			{
				endType = "Quick";
			}
			else if (_task.status == Status.COMPLETED && _task.lengthInSeconds == 0)
			{
				endType = "Immediate";
			}

			Track();
		}

		public override void Track()
		{
			EventTracker et = EventTracker.Instance;
			// All four upgrade achievement tiers advance on every completed upgrade, whether or
			// not analytics logging is on.
			et.UnlockAchievement(ACHIEVEMENT_TYPE.UPGRADES_TOTAL_0);
			et.UnlockAchievement(ACHIEVEMENT_TYPE.UPGRADES_TOTAL_1);
			et.UnlockAchievement(ACHIEVEMENT_TYPE.UPGRADES_TOTAL_2);
			et.UnlockAchievement(ACHIEVEMENT_TYPE.UPGRADES_TOTAL_3);
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + endType);
				// Quick completion is booked as a "SkipTime" sink; the other end types as an
				// "Upgrade" sink. Both are labelled "<type> <level>".
				if (endType == "Quick")
				{
					GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, currencyId, quantity, "SkipTime", (upgradeType + " " + upgradeLevel));
				}
				else
				{
					GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, currencyId, quantity, "Upgrade", (upgradeType + " " + upgradeLevel));
				}
			}
			base.Track();
		}
	}
	
	/// <summary>
	/// Reports a skin or color purchase. colorOnly picks the sink label ("Color" or "Skin"), and
	/// the history gets an entry either way.
	/// </summary>
	public class BuySkinAndColorTrackingInfo : BuyTrackingInfo
	{
		public string car;
		public int skin;
		public int color;
		public bool colorOnly;

		public BuySkinAndColorTrackingInfo(string _car, int _skin, int _color, DRSaveGame.LatestPurchaseData _latestPurchaseData, bool _colorOnly) : base (_latestPurchaseData)
		{
			eventName = "Buy ColorSkin";
			car = _car;
			skin = _skin;
			color = _color;
			colorOnly = _colorOnly;
			Track();
		}

		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + car + ":" + "Skin " + skin + ":" + color);
				if (colorOnly)
				{
					GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, currencyId, quantity, "Color", (car + " Color " + color));
				}
				else
				{
					GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, currencyId, quantity, "Skin", (car + " Skin " + skin));
				}
			}
			UserHistoryData userData = EventTracker.Instance.UserData();
			// Every purchase appends an entry and increments colors, so colors counts skin
			// purchases as well as color-only ones.
			userData.skinsAndColor.Add(car + " Skin" + skin + " Color" + color);
			userData.colors ++;
			base.Track();
		}
	}
	
	/// <summary>
	/// Reports a copilot purchase and counts purchases per "Copilot &lt;n&gt;" key in the user
	/// history.
	/// </summary>
	public class BuyCopilotTrackingInfo : BuyTrackingInfo
	{
		public int copilot;
		
		public BuyCopilotTrackingInfo(int _copilot, DRSaveGame.LatestPurchaseData _latestPurchaseData) : base (_latestPurchaseData)
		{
			eventName = "Buy Copilot";
			copilot = _copilot;
			Track();
		}

		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + "Copilot " + copilot);
				GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, currencyId, quantity, "Copilot", ("Copilot " + copilot));
			}		
			UserHistoryData userData = EventTracker.Instance.UserData();
			if (!userData.copilots.ContainsKey("Copilot " + copilot))
			{
				userData.copilots.Add("Copilot " + copilot, 0);
			}
			userData.copilots["Copilot " + copilot] ++;
			base.Track();
		}
	}
	
	/// <summary>
	/// Reports a copilot weapon upgrade with its currency sink. Unlike the other purchase events,
	/// it leaves the user history untouched.
	/// </summary>
	public class UpgradeCopilotTrackingInfo : BuyTrackingInfo
	{
		public int copilot;
		public int weapon;
		
		public UpgradeCopilotTrackingInfo(int _copilot, int _weapon, DRSaveGame.LatestPurchaseData _latestPurchaseData) : base (_latestPurchaseData)
		{
			eventName = "Upgrade Copilot";
			copilot = _copilot;
			weapon =  _weapon;
			Track();
		}

		public override void Track()
		{
			if (EventTracker.Instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + "Copilot " + copilot + ":" + "Weapon " + weapon);
				GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, currencyId, quantity, "CopilotUpgrade", (copilot.ToString() + " " + weapon));
			}
			base.Track();
		}
	}

	/// <summary>
	/// Reports that a skin offer was viewed, with the affordability summary from GetHashCash.
	/// </summary>
	public class ViewSkinTrackingInfo : WantToBuyTrackingInfo
	{
		public int skin;
		
		public ViewSkinTrackingInfo(int _skin, int _softCost, int _hardCost, float _discount) : base (_softCost, _hardCost, _discount)
		{
			eventName = "ViewSkin";
			skin = _skin;
			Track();
		}

		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent (eventName + ":HAS CASH:" + GetHashCash());
			}
			base.Track();
		}
	}
	
	/// <summary>
	/// Reports that a car offer was viewed, with the car id and the affordability summary.
	/// </summary>
	public class ViewCarTrackingInfo : WantToBuyTrackingInfo
	{
		public string car;
		
		public ViewCarTrackingInfo(string _car, int _softCost, int _hardCost, float _discount) : base (_softCost, _hardCost, _discount)
		{
			eventName = "ViewCar";
			car = _car;
			Track();
		}

		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent (eventName + ":" + car + ":HAS CASH:" + GetHashCash());
			}
			base.Track();
		}
	}

	/// <summary>
	/// Reports a Facebook login with where it happened and whether a reward was given.
	/// </summary>
	public class FacebookLoginTrackInfo : CommonTrackingInfo
	{
		public bool reward;
		public string from;
		
		public FacebookLoginTrackInfo(bool _reward, string _from) : base(string.Empty)
		{
			eventName = "Facebook Login";
			reward = _reward;
			from = _from;
			Track();
		}
		
		public override void Track()
		{
			if (instance.logToGA)
			{
				// The reward flag becomes "YES" or "NO", so the event reads "Facebook
				// Login:<from>:YES".
				string rewardStr = reward ? "YES" : "NO";
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + from + ":" + rewardStr);
			}
			base.Track();
		}
	}	
	
	
	/// <summary>
	/// Reports a Facebook logout with where it happened.
	/// </summary>
	public class FacebookLogoutTrackInfo : CommonTrackingInfo
	{
		public string from;
		
		public FacebookLogoutTrackInfo(string _from) : base(string.Empty)
		{
			eventName = "Facebook Logout";
			from = _from;
			Track();
		}
		
		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + from);
			}
			base.Track();
		}
	}

	/// <summary>
	/// Reports a screenshot share to Facebook with where it happened.
	/// </summary>
	public class FacebookShareScreenshotTrackInfo : CommonTrackingInfo
	{
		public string from;
		
		public FacebookShareScreenshotTrackInfo(string _from) : base(string.Empty)
		{
			eventName = "Facebook Share Screenshot";
			from = _from;
			Track();
		}
		
		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + from);
			}
			base.Track();
		}
	}

	/// <summary>
	/// Sent through HandleOnShopOpen whenever the shop opens. auto becomes "AUTO" or "NO AUTO" in
	/// the event name.
	/// </summary>
	public class ShopOpenTrackingInfo : CommonTrackingInfo
	{
		public string from;
		public bool auto;
		
		public ShopOpenTrackingInfo(string _from, bool _auto) : base(string.Empty)
		{
			eventName = "Shop Open";
			from = _from;
			auto = _auto;
			Track();
		}
		
		public override void Track()
		{
			if (instance.logToGA)
			{
				string auto_str = auto ? "AUTO" : "NO AUTO";
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + from + ":" + auto_str);
			}
			base.Track();
		}
	}
	
	/// <summary>
	/// Records the in-game name of a purchased hard-coin pack under "Buy Hard Coin".
	/// </summary>
	public class BuyHardCoinTrackingInfo : CommonTrackingInfo
	{
		public string pack;
		
		public BuyHardCoinTrackingInfo(string _pack) : base(string.Empty)
		{
			eventName = "Buy Hard Coin";
			pack = _pack;
		}
		
		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + pack);
			}
			base.Track();
		}
	}

	/// <summary>
	/// Reports a fuel capacity increase. It writes the debug line first, then sends an event named
	/// after the loaded scene, with the play-time snapshot as the value.
	/// </summary>
	public class IncreaseFuelCapacityTrackingInfo : CommonTrackingInfoForMenus
	{
		public IncreaseFuelCapacityTrackingInfo()
		{
			eventName = "Increase Fuel Capacity";
			Track();
		}
		
		public override void Track()
		{
			base.Track();
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent("Fuel capacity increased:" + Application.loadedLevelName, playTime);
			}
		}
	}

	/// <summary>
	/// Reports running out of fuel at a named place. where is private, so it is missing from the
	/// debug output.
	/// </summary>
	public class NoFuelTrackingInfo : CommonTrackingInfoForMenus
	{
		private string where = string.Empty;
		public NoFuelTrackingInfo(string _where)
		{
			eventName = "No fuel";
			where = _where;
			Track();
		}
		
		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent("No Fuel:" + where, playTime);
			}
			base.Track();
		}
	}

	/// <summary>
	/// Gathers a finished race's context, rewards and combat stats into fields. The constructor
	/// fills them and Track fans them out into general, per-mode, weapon and economy events, then
	/// advances win achievements.
	/// </summary>
	public class EndRaceTrackingInfo : CommonTrackingInfoForMenus
	{
		public string raceType;
		public int levelOrIndex;
		public string trackId;
		public string playerCar;
		public int playerCopilot;
		public string enemyCar;
		public int enemyCopilot;
		public int playerLevel;
		public int enemyLevel;
		public int season;
		public string specialReward;
		public int score;
		public int coinsReward;
		public int hardCoinsReward;
		public int coinsByScore;
		public int coinsByPrize;
		public int hardCoinsByPrize;
		public int coinsBySpecial;
		public int hardCoinsBySpecial;
		public float raceTime;
		public float accuracy;
		public float playerHealth;
		public float enemyHealth;
		public float primaryWeaponDamageT1;
		public float primaryWeaponAccuracy;
		public float primaryWeaponUsage;
		public float secondaryWeaponDamageT1;
		public float secondaryWeaponAccuracy;
		public float secondaryWeaponUsage;
		public float copilotPrimaryWeaponDamageT1;
		public float copilotPrimaryWeaponAccuracy;
		public float copilotPrimaryWeaponUsage;
		public float copilotSecondaryWeaponDamageT1;
		public float copilotSecondaryWeaponAccuracy;
		public float copilotSecondaryWeaponUsage;		
		public string primaryWeaponName;
		public string secondaryWeaponName;
		public string copilotPrimaryWeaponName;
		public string copilotSecondaryWeaponName;
		public float primaryDamageReceived;
		public float secondaryDamageReceived;
		public float chargeDamageReceived;
		public float chargeDamageDone;
		public int weaponSwitches;
		public string powerUpType;
		public string lastGameMode;
		public bool win;
		public float timeInDefense;
		public float timeInOfense;
		public float timeInCharge;
		public float timeInCurve;
		public string countDownResult;

		
		public EndRaceTrackingInfo(Race _race,
		                           ChestReward _specialReward, 
		                           int _score, 
		                           int _totalCoins,
		                           int _totalHardCoins,
		                           int _coinsByScore, 
		                           int _coinsByPrize,
		                           int _hardCoinsByPrize,
		                           float _raceTime,
		                           float _playerHealth,
		                           float _enemyHealth,
		                           float _primaryWeaponDamageT1,
		                           float _primaryWeaponAccuracy,
		                           float _primaryWeaponUsage,
		                           float _secondaryWeaponDamageT1,
		                           float _secondaryWeaponAccuracy,
		                           float _secondaryWeaponUsage,
		                           float _copilotPrimaryWeaponDamageT1,
		                           float _copilotPrimaryWeaponAccuracy,
		                           float _copilotPrimaryWeaponUsage,
		                           float _copilotSecondaryWeaponDamageT1,
		                           float _copilotSecondaryWeaponAccuracy,
		                           float _copilotSecondaryWeaponUsage,
		                           float _primaryDamageReceived,
		                           float _secondaryDamageReceived,
		                           float _chargeDamageDone,
		                           float _chargeDamageReceived,
		                           int _weaponSwitches,
		                           string _powerUpType,
		                           string _lastGameMode,
		                           bool _win,
		                           float _timeInDefense,
		                           float _timeInOfense,
		                           float _timeInCharge,
		                           float _timeInCurve,
		                           string _countDownResult)
		{
			eventName = "End Race";
			//EVENT PARAMETERS
			if (_race != null)
			{
				// raceType keeps the enum name as text. Track compares it against RaceType names,
				// and the achievement switch parses it back.
				raceType = _race.raceType.ToString();
				levelOrIndex = _race.levelOrIndex;
				if (_race.raceType == RaceType.SeasonMission)
				{
					trackId = (_race as SeasonMissionRace).missionInfo.pathsDefinitionId;
				}
				else
				{
					trackId = "Random";
				}
				playerCar = _race.playerCar;
				enemyCar = _race.enemyCar;
				playerCopilot = _race.playerCopilot;
				enemyCopilot = _race.enemyCopilot;
				playerLevel = _race.playerLevel;
				enemyLevel = _race.enemyLevel;
				season = _race.season;
			}
			else
			{
				// With no race object, raceType stays null and the levels, season and copilots
				// stay 0. The player's car comes from the save, so the weapon lookup below still
				// has a car id.
				trackId = "Random";
				playerCar = EventTracker.instance.SaveGame().currentCar;
			}

			// A special reward counts toward coins only when its key is "_rewardCoins", and toward
			// hard coins only when it is "_rewardGold". Any other key only shows up in
			// specialReward.
			specialReward = _specialReward != null ? _specialReward.key : "None";
			score = _score;
			coinsByPrize = _coinsByPrize;
			coinsByScore = _coinsByScore;
			coinsBySpecial = _specialReward != null && _specialReward.key == "_rewardCoins" ? _specialReward.amount : 0;
			hardCoinsBySpecial = _specialReward != null && _specialReward.key == "_rewardGold" ? _specialReward.amount : 0;
			coinsReward = _totalCoins;
			hardCoinsReward = _totalHardCoins;
			raceTime = _raceTime;
			playerHealth = _playerHealth;
			enemyHealth = _enemyHealth;

			// The weapon names come from the garage definition of the player's car, not from the
			// race.
			CarBuilder.GarageCar car = Blackboard.Instance.GetComponent<CarBuilder>().GetCar(playerCar);
			primaryWeaponName = car.primaryWeaponName;
			secondaryWeaponName = car.secondaryWeaponName;

			int copilotIndex = EventTracker.instance.SaveGame().copilotIndex;
			CopilotManager manager = Blackboard.Instance.GetComponent<CopilotManager>();
			// With no copilot equipped (a negative index), both copilot weapon names stay null.
			// Track then skips the copilot weapon events, and the reflected field map leaves them
			// out.
			if (copilotIndex >= 0)
			{
				copilotPrimaryWeaponName = manager.GetCopilot(copilotIndex).weapon1.name;
				copilotSecondaryWeaponName = manager.GetCopilot(copilotIndex).weapon2.name;
			}

			primaryWeaponDamageT1 = _primaryWeaponDamageT1;
			primaryWeaponAccuracy = _primaryWeaponAccuracy;
			primaryWeaponUsage = _primaryWeaponUsage;
			
			secondaryWeaponDamageT1 = _secondaryWeaponDamageT1;
			secondaryWeaponAccuracy = _secondaryWeaponAccuracy;
			secondaryWeaponUsage = _secondaryWeaponUsage;
			
			copilotPrimaryWeaponDamageT1 = _copilotPrimaryWeaponDamageT1;
			copilotPrimaryWeaponAccuracy = _copilotPrimaryWeaponAccuracy;
			copilotPrimaryWeaponUsage = _copilotPrimaryWeaponUsage;
			
			copilotSecondaryWeaponDamageT1 = _copilotSecondaryWeaponDamageT1;
			copilotSecondaryWeaponAccuracy = _copilotSecondaryWeaponAccuracy;
			copilotSecondaryWeaponUsage = _copilotSecondaryWeaponUsage;

			primaryDamageReceived = _primaryDamageReceived;
			secondaryDamageReceived = _secondaryDamageReceived;

			chargeDamageDone = _chargeDamageDone;
			chargeDamageReceived = _chargeDamageReceived;

			weaponSwitches = _weaponSwitches;

			powerUpType = _powerUpType;
			lastGameMode = _lastGameMode;
			win = _win;
			
			timeInDefense = _timeInDefense;
			timeInOfense = _timeInOfense;
			timeInCharge = _timeInCharge;
			timeInCurve = _timeInCurve;
			countDownResult = _countDownResult;

			Track();
		}

		/// <summary>
		/// Sends the result events only when logToGA is set. Achievements advance on a win
		/// regardless, and the debug line is written last.
		/// </summary>
		public override void Track()
		{
			if (instance.logToGA)
			{
				int skin = EventTracker.instance.SaveGame().GetEquippedSkin(playerCar);
				int color = EventTracker.instance.SaveGame().GetEquippedColor(playerCar);

				// Daily races are left out of the per-car usage event. Every other type, and the
				// null type of a race without a race object, is counted.
				if (raceType != RaceType.Daily.ToString())
				{
					GameAnalyticsSDK.GA_Design.NewEvent("Car Use:" + playerCar + ":Skin "  + skin + ":Color "  + color );
				}

				// pointOfView is "WIN" or "LOOSE" and sits inside every result event name below,
				// so both spellings must stay as they are to keep the series continuous.
				string pointOfView = win ? "WIN" : "LOOSE";
				GameAnalyticsSDK.GA_Design.NewEvent("General Race Results Counter:" + pointOfView);
				GameAnalyticsSDK.GA_Design.NewEvent("General Race Results:" + pointOfView + ":LEVEL DIFFERENCE", playerLevel - enemyLevel);
				GameAnalyticsSDK.GA_Design.NewEvent("General Race Results:" + pointOfView + ":CAR USED:" + playerCar + ":SKIN:" + skin + ":COLOR:" + color);
				GameAnalyticsSDK.GA_Design.NewEvent("General Race Results:" + pointOfView + ":COPILOT USED:Copilot " + playerCopilot);
				GameAnalyticsSDK.GA_Design.NewEvent("General Race Results:" + pointOfView + ":PLAYER SKILL", playerQuality);
				GameAnalyticsSDK.GA_Design.NewEvent("General Race Results:" + pointOfView + ":MATCH LENGTH", raceTime);
				GameAnalyticsSDK.GA_Design.NewEvent("General Race Results:" + pointOfView + ":PRIMARY PRECISSION", primaryWeaponAccuracy);
				GameAnalyticsSDK.GA_Design.NewEvent("General Race Results:" + pointOfView + ":COPILOT PRIMARY PRECISSION", copilotPrimaryWeaponAccuracy);
				if (win)
				{
					// On a win, LIFE REMAINING is the player's health; on a loss, it is the
					// enemy's. Each value describes the side that survived.
					GameAnalyticsSDK.GA_Design.NewEvent("General Race Results:" + pointOfView + ":LIFE REMAINING", playerHealth);
				}
				else
				{
					GameAnalyticsSDK.GA_Design.NewEvent("General Race Results:" + pointOfView + ":LIFE REMAINING", enemyHealth);
				}
				if (raceType == RaceType.SeasonMission.ToString())
				{
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission Counter:" + trackId + ":RESULT:" + pointOfView );
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":CAR USED:" + playerCar);
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":CAR COPILOT USED:" + "Copilot " + playerCopilot);
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":LEVEL DIFFERENCE", playerLevel - enemyLevel);
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":HARD COINS IN BANK", hardCoins);
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":SOFT COINS IN BANK", softCoins);
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":SOFT COINS SPENT", softCoinsSpent);
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":HARD COINS SPENT", hardCoinsSpent);
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":PLAYER XP LEVEL", Instance.saveGame.level);

					// Fuel as a fraction of the maximum: 3 of 5 gives 0.6. It reads the tracker's
					// cached save field directly.
					float fuelProgress = (float) Instance.saveGame.fuel / (float) Instance.saveGame.maxFuel;
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":FUEL PROGRESS", fuelProgress);

					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":PLAYER SKILL", playerQuality);
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":PRIMARY PRECISSION", primaryWeaponAccuracy);
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":COPILOT PRIMARY PRECISSION", copilotPrimaryWeaponAccuracy);
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":MATCH DURATION", raceTime);

					Dictionary<string, int> retries = EventTracker.instance.SaveGame().storyRetries;
					// Retries are looked up by track id and default to 0 when the save holds no
					// entry for that mission.
					int thisRetries = retries.ContainsKey(trackId) ? retries[trackId] : 0;
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":RETRIES", thisRetries );

					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":RESULT:" + pointOfView +  ":PLAYER SKILL", playerQuality);
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":RESULT:" + pointOfView +  ":PRIMARY PRECISSION", primaryWeaponAccuracy);
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":RESULT:" + pointOfView +  ":COPILOT PRIMARY PRECISSION", copilotPrimaryWeaponAccuracy);
					GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":RESULT:" + pointOfView +  ":MATCH DURATION", raceTime);
					if (win)
					{
						GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":RESULT:" + pointOfView +  ":LIFE REMAINING:" , playerHealth);
					}
					else
					{
						GameAnalyticsSDK.GA_Design.NewEvent("Story Mission:" + trackId + ":RESULT:" + pointOfView +  ":LIFE REMAINING:" , enemyHealth);
					}

					CampaignManager campaign = FindObjectOfType<CampaignManager>();
					if (campaign != null)
					{
						if (win)
						{
							// A progression event keyed by selected campaign id, season and
							// mission index. Win marks it complete and loss marks it failed. It is
							// skipped when no CampaignManager is in the scene.
							GameAnalyticsSDK.GA_Progression.NewEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusComplete, campaign.SelectedCampaign.id, season.ToString(), levelOrIndex.ToString());
						}
						else
						{
							GameAnalyticsSDK.GA_Progression.NewEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusFail, campaign.SelectedCampaign.id, season.ToString(), levelOrIndex.ToString());
						}
					}
				}
				else if (raceType == RaceType.Challenge.ToString())
				{
					// The challenge index picks the difficulty label: 1 is "NORMAL", 2 is "HARD",
					// and 0 or any other value is "EASY".
					string modifier = "EASY";
					if (levelOrIndex == 1) modifier = "NORMAL";
					else if (levelOrIndex == 2) modifier = "HARD";
					GameAnalyticsSDK.GA_Design.NewEvent("Challenge Race Results Counter:" + modifier + ":" + pointOfView);
					GameAnalyticsSDK.GA_Design.NewEvent("Challenge Race Results:" + modifier + ":" + pointOfView + ":LEVEL DIFFERENCE", playerLevel - enemyLevel);
					GameAnalyticsSDK.GA_Design.NewEvent("Challenge Race Results:" + modifier + ":" + pointOfView + ":SEASON " + season);
				}
				else if (raceType == RaceType.Lader.ToString())
				{
					GameAnalyticsSDK.GA_Design.NewEvent("Lader Race Results Counter:" + "Level " + levelOrIndex + ":"  + pointOfView);
					GameAnalyticsSDK.GA_Design.NewEvent("Lader Race Results:" + "Level " + levelOrIndex + ":"  + pointOfView + ":LEVEL DIFFERENCE", playerLevel - enemyLevel);
					GameAnalyticsSDK.GA_Design.NewEvent("Lader Race Results:" + "Level " + levelOrIndex + ":"  + pointOfView + ":SEASON " + season);
					GameAnalyticsSDK.GA_Design.NewEvent("Lader Race Results Win Lose Counter:" + pointOfView);
				}
				else if (raceType == RaceType.Daily.ToString())
				{
					GameAnalyticsSDK.GA_Design.NewEvent("Daily Race Results Counter:" + pointOfView);
					GameAnalyticsSDK.GA_Design.NewEvent("Daily Race Results:" + pointOfView + ":LEVEL DIFFERENCE", playerLevel - enemyLevel);
					GameAnalyticsSDK.GA_Design.NewEvent("Daily Race Results:" + pointOfView + ":SEASON " + season);
				}
				// Weapon stats are sent only for weapons that did some damage share in this race.
				if (primaryWeaponUsage > 0)
				{
					GameAnalyticsSDK.GA_Design.NewEvent("Weapon Usage Counter:" + primaryWeaponName);
					GameAnalyticsSDK.GA_Design.NewEvent("Weapon Usage:" + primaryWeaponName + ":DAMAGE", primaryWeaponDamageT1);
					GameAnalyticsSDK.GA_Design.NewEvent("Weapon Usage:" + primaryWeaponName + ":ACCURACY", primaryWeaponAccuracy);
					GameAnalyticsSDK.GA_Design.NewEvent("Weapon Usage:" + primaryWeaponName + ":DAMAGE DONE PERCENTAGE", primaryWeaponUsage);
				}

				if (secondaryWeaponUsage > 0)
				{
					GameAnalyticsSDK.GA_Design.NewEvent("Secondary Weapon Usage Counter:" + secondaryWeaponName);
					GameAnalyticsSDK.GA_Design.NewEvent("Secondary Weapon Usage:" + secondaryWeaponName + ":DAMAGE", secondaryWeaponDamageT1);
					GameAnalyticsSDK.GA_Design.NewEvent("Secondary Weapon Usage:" + secondaryWeaponName + ":ACCURACY", secondaryWeaponAccuracy);
					GameAnalyticsSDK.GA_Design.NewEvent("Secondary Weapon Usage:" + secondaryWeaponName + ":DAMAGE DONE PERCENTAGE", secondaryWeaponUsage);
				}

				if (!string.IsNullOrEmpty(copilotPrimaryWeaponName) && copilotPrimaryWeaponUsage > 0)
				{
					GameAnalyticsSDK.GA_Design.NewEvent("Copilot Weapon Usage Counter:" + copilotPrimaryWeaponName);
					GameAnalyticsSDK.GA_Design.NewEvent("Copilot Weapon Usage:" + copilotPrimaryWeaponName + ":DAMAGE", copilotPrimaryWeaponDamageT1);
					GameAnalyticsSDK.GA_Design.NewEvent("Copilot Weapon Usage:" + copilotPrimaryWeaponName + ":ACCURACY", copilotPrimaryWeaponAccuracy);
					GameAnalyticsSDK.GA_Design.NewEvent("Copilot Weapon Usage:" + copilotPrimaryWeaponName + ":DAMAGE DONE PERCENTAGE", copilotPrimaryWeaponUsage);
				}

				if (!string.IsNullOrEmpty(copilotSecondaryWeaponName) && copilotSecondaryWeaponUsage > 0)
				{
					GameAnalyticsSDK.GA_Design.NewEvent("Copilot Sec Weapon Usage Counter:" + copilotSecondaryWeaponName);
					GameAnalyticsSDK.GA_Design.NewEvent("Copilot Sec Weapon Usage:" + copilotSecondaryWeaponName + ":DAMAGE", copilotSecondaryWeaponDamageT1);
					GameAnalyticsSDK.GA_Design.NewEvent("Copilot Sec Weapon Usage:" + copilotSecondaryWeaponName + ":ACCURACY", copilotSecondaryWeaponAccuracy);
					GameAnalyticsSDK.GA_Design.NewEvent("Copilot Sec Weapon Usage:" + copilotSecondaryWeaponName + ":DAMAGE DONE PERCENTAGE", copilotSecondaryWeaponUsage);
				}

				GameAnalyticsSDK.GA_Design.NewEvent("Secondary Weapon Usage:TIMES IN MATCH", weaponSwitches);

				GameAnalyticsSDK.GA_Design.NewEvent("Economy:SOFT COINS:BY SCORE", coinsByScore);
				GameAnalyticsSDK.GA_Design.NewEvent("Economy:SOFT COINS:BY PRIZE", coinsByPrize);
				GameAnalyticsSDK.GA_Design.NewEvent("Economy:SOFT COINS:BY SPECIAL", coinsBySpecial);
				// This total adds the three soft-coin parts, for example 120 + 50 + 0 = 170. The
				// resource event below uses the total passed to the constructor instead.
				GameAnalyticsSDK.GA_Design.NewEvent("Economy:SOFT COINS:TOTAL", coinsByScore + coinsByPrize + coinsBySpecial);

				GameAnalyticsSDK.GA_Design.NewEvent("Economy:HARD COINS:BY PRIZE", hardCoinsByPrize);
				GameAnalyticsSDK.GA_Design.NewEvent("Economy:HARD COINS:BY SPECIAL", hardCoinsBySpecial);
				GameAnalyticsSDK.GA_Design.NewEvent("Economy:HARD COINS:TOTAL", hardCoinsByPrize + hardCoinsBySpecial);

				
				DRSaveGame saveGame = EventTracker.Instance.SaveGame();
				GameAnalyticsSDK.GA_Design.NewEvent("End Race Fuel", (float) EventTracker.Instance.SaveGame().fuel / (float) EventTracker.Instance.SaveGame().maxFuel );
				// Books the race rewards as "Reward" sources of soft and hard coins, using the
				// constructor's totals.
				GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "SoftCoin", coinsReward, "Reward", "EndGame" );
				GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "HardCoin", hardCoinsReward, "Reward", "EndGame" );
			}	

			if (win)
			{
				EventTracker et = EventTracker.Instance;
				// Every win advances all four win tiers by one step.
				et.UnlockAchievement(ACHIEVEMENT_TYPE.WINS_TOTAL_0);
				et.UnlockAchievement(ACHIEVEMENT_TYPE.WINS_TOTAL_1);
				et.UnlockAchievement(ACHIEVEMENT_TYPE.WINS_TOTAL_2);
				et.UnlockAchievement(ACHIEVEMENT_TYPE.WINS_TOTAL_3);

				CampaignManager campaignManager = FindObjectOfType<CampaignManager>();
				// raceType was stored as the enum's name, so it is parsed back here. A race reported
				// without its race object has no type, and counts for no race type.
				if (raceType != null)
				switch ((RaceType) Enum.Parse(typeof(RaceType), raceType))
				{
				case RaceType.Daily:
					et.UnlockAchievement(ACHIEVEMENT_TYPE.DAILY_TOTAL_0);
					et.UnlockAchievement(ACHIEVEMENT_TYPE.DAILY_TOTAL_1);
					et.UnlockAchievement(ACHIEVEMENT_TYPE.DAILY_TOTAL_2);
					et.UnlockAchievement(ACHIEVEMENT_TYPE.DAILY_TOTAL_3);
					break;
				case RaceType.Challenge:
					et.UnlockAchievement(ACHIEVEMENT_TYPE.CHALLENGE_TOTAL_0);
					et.UnlockAchievement(ACHIEVEMENT_TYPE.CHALLENGE_TOTAL_1);
					et.UnlockAchievement(ACHIEVEMENT_TYPE.CHALLENGE_TOTAL_2);
					et.UnlockAchievement(ACHIEVEMENT_TYPE.CHALLENGE_TOTAL_3);
					break;
				case RaceType.Lader:
					// Ladder achievements depend on the campaign manager's current-season check
					// and on this race's season. Only seasons 0 to 2 have an achievement; any
					// other season logs an error.
					if (campaignManager.AreAllLaderCompletedForCurrentSeason())
					{
						switch (season)
						{
						case 0:
							et.UnlockAchievement(ACHIEVEMENT_TYPE.SEASON_0_LADDER_COMPLETED);
							break;
						case 1:
							et.UnlockAchievement(ACHIEVEMENT_TYPE.SEASON_1_LADDER_COMPLETED);
							break;
						case 2:
							et.UnlockAchievement(ACHIEVEMENT_TYPE.SEASON_2_LADDER_COMPLETED);
							break;
						default:
							Debug.LogError("There's no achievement for all ladders in completing season " + season.ToString() + "!");
							break;
						}
					}
					break;
				case RaceType.SeasonMission:
					// The mission achievement requires every season mission to be complete, and
					// the race's season chooses which one unlocks.
					if (campaignManager.AreAllSeasonMissionCompleted())
					{
						switch (season)
						{
						case 0:
							et.UnlockAchievement(ACHIEVEMENT_TYPE.SEASON_0_COMPLETED);
							break;
						case 1:
							et.UnlockAchievement(ACHIEVEMENT_TYPE.SEASON_1_COMPLETED);
							break;
						case 2:
							et.UnlockAchievement(ACHIEVEMENT_TYPE.SEASON_2_COMPLETED);
							break;
						default:
							Debug.LogError("There's no achievement for completing all missions in season " + season.ToString() + "!");
							break;
						}
					}
					break;
				}
			}

			base.Track();
		}
	}

	/// <summary>
	/// Reports a vehicle destroyed as "PLAYER" or "ENEMY". The debug line is written before the
	/// GameAnalytics call.
	/// </summary>
	public class VehicleKilledTrackingInfo : CommonTrackingInfo
	{
		public bool isPlayer;
		
		public VehicleKilledTrackingInfo(bool _isPlayer) : base(string.Empty)
		{
			eventName = "VehicleKilled";
			isPlayer = _isPlayer;
			Track();
		}
		
		public override void Track()
		{
			base.Track();
			if (instance.logToGA)
			{
				string playerOrEnemy = isPlayer ? "PLAYER" : "ENEMY";
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + playerOrEnemy);
			}
		}
	}

	/// <summary>
	/// Reports how many races of one type the player has won or lost in a season, read from the
	/// campaign counters in the save.
	/// </summary>
	public class SeasonRacesCounterTrackingInfo : CommonTrackingInfo
	{
		public int season;
		public bool result;
		public RaceType raceType;
		public int racesQuantity;
		
		public SeasonRacesCounterTrackingInfo(string _campaignId, int _season, bool _result, RaceType _raceType) : base(string.Empty)
		{
			eventName = "Played Race Types Counter";
			season = _season;
			result = _result;
			raceType = _raceType;
			if (result)
			{
				// The save must already hold the campaign, the season and the type name in these
				// nested dictionaries; the indexer throws on any missing key. It reads the
				// tracker's cached save field directly.
				racesQuantity = EventTracker.instance.saveGame.campaigns[_campaignId].racesWonCounter[_season][raceType.ToString()];	
			}
			else
			{
				racesQuantity = EventTracker.instance.saveGame.campaigns[_campaignId].racesLostCounter[_season][raceType.ToString()];	
			}
			Track();
		}

		public override void Track()
		{
			if (instance.logToGA)
			{
				string pointOfView = result ? "WON" : "LOST";
				// The event name has the form "Played Race Types Counter:Season 1:WON:Daily", and
				// the count is the value.
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":Season " + season+ ":" + pointOfView + ":" + raceType.ToString(), racesQuantity);
			}
			base.Track();
		}
	}

	/// <summary>
	/// Reports a power-up offer, whether it was bought and with which currency, on top of the
	/// affordability summary.
	/// </summary>
	public class PowerUpShowTrackingInfo : WantToBuyTrackingInfo
	{
		public string powerUpType;
		public bool bought;
		public bool hardCoinUsed;
		public int softCost;
		public int hardCost;
		public PowerUpShowTrackingInfo(string _powerUpType, bool _bought, int _softCost, int _hardCost, float _discount, bool _hardCoinUsed) 
			: base (_softCost, _hardCost, _discount)
		{
			eventName = "Power Up Show";
			powerUpType = _powerUpType;
			bought = _bought;
			hardCoinUsed = _hardCoinUsed;
			softCost = _softCost;
			hardCost = _hardCost;
			Track();
		}

		public override void Track()
		{
			if (instance.logToGA)
			{
				// The bool is concatenated as text, so the name ends in "True" or "False".
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":HAS PURCHASED:" + bought);
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":HAS CASH:" + GetHashCash());
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":PURCHASED:" + powerUpType);
				if (bought)
				{
					// A purchase is booked as a "Boost" sink of the hard price when hard coins
					// were used, and of the soft price otherwise.
					if (hardCoinUsed)
					{
						GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "HardCoin", hardCost, "Boost", powerUpType.ToString());
					}
					else
					{
						GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "SoftCoin", softCost, "Boost", powerUpType.ToString());
					}
				}
			}
			base.Track();
		}
	}

	/// <summary>
	/// Reports whether a power-up was used in a race. An empty type is renamed "Not used" before
	/// storing.
	/// </summary>
	public class UsedPowerUpTrackingInfo : CommonTrackingInfo
	{
		public string powerUpType;
		public float raceTime;
		public bool used;
		public string gameMode;
		
		public UsedPowerUpTrackingInfo(string _powerUpType, float _raceTime, bool _used, string _gameMode) : base(string.Empty)
		{
			eventName = "Power Up Usage";
			if (string.IsNullOrEmpty(_powerUpType))
			{
				_powerUpType = "Not used";
			}
			powerUpType = _powerUpType;
			raceTime = _raceTime;
			used = _used;
			gameMode = _gameMode;
			Track();
		}

		public override void Track()
		{
			if (instance.logToGA)
			{
				if (used)
				{
					// Only a used power-up carries the race time as its value and adds a game-mode
					// event.
					GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":HAS USED:YES" + ":" + powerUpType, raceTime);
					GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":GAME MODE:" + gameMode);
				}
				else
				{
					GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":HAS USED:NO" + ":" + powerUpType);
				}
			}
			base.Track();
		}
	}
	
	/// <summary>
	/// Reports the quality label of a charge quick-time event.
	/// </summary>
	public class ChargingTrackingInfo : CommonTrackingInfo
	{
		public string quality;
		
		public ChargingTrackingInfo(string _quality) : base(string.Empty)
		{
			eventName = "QTE Charge";
			quality = _quality;
			Track();
		}

		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + quality);
			}
			base.Track();
		}
	}
	
	/// <summary>
	/// Reports the quality label of the start-line quick-time event.
	/// </summary>
	public class StartLineTrackingInfo : CommonTrackingInfo
	{
		public string quality;
		
		public StartLineTrackingInfo(string _quality) : base(string.Empty)
		{
			eventName = "QTE Start Line";
			quality = _quality;
			Track();
		}

		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + quality);
			}
			base.Track();	
		}
	}

	/// <summary>
	/// Reports a curve's quality label, grouped by story mission.
	/// </summary>
	public class CurveTrackingInfo : CommonTrackingInfo
	{
		public string quality;

		public CurveTrackingInfo(string _quality) : base(string.Empty)
		{
			eventName = "Curve";
			quality = _quality;
			Track();
		}

		public override void Track()
		{
			if (instance.logToGA)
			{
				Race race = CampaignManager.SelectedRace;
				// Outside a season mission, the mission id is replaced by "NO STORY", so every
				// curve event keeps three parts.
				string storyId = "NO STORY";
				if (race != null && race.raceType == RaceType.SeasonMission)
				{
					SeasonMissionRace smRace = race as SeasonMissionRace;
					storyId = smRace.missionInfo.pathsDefinitionId;
				}
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + storyId + ":" + quality);
			}
			base.Track();	
		}
	}

	/// <summary>
	/// Two constructors report two moments of the secondary weapon: the time since it became
	/// available, or the aim progress and whether it hit. Each calls its own track method, because
	/// Track is not overridden here.
	/// </summary>
	public class SecondaryWeaponAiming : CommonTrackingInfo
	{
		public float aimingPercentage;
		public float timeSinceAvailable;
		public bool hasHit;

		public SecondaryWeaponAiming(float _timeSinceAvailable):base(string.Empty)
		{
			eventName = "Secondary Weapon Aiming";
			timeSinceAvailable = _timeSinceAvailable;
			Track1();
		}

		public SecondaryWeaponAiming(float _aimingPercentage, bool _hasHit):base(string.Empty)
		{
			eventName = "Secondary Weapon Aiming";
			aimingPercentage = _aimingPercentage;
			hasHit = _hasHit;
			Track2();
		}
		
		/// <summary>
		/// Sends the waiting time as the value, then writes the debug line through the shared base
		/// Track.
		/// </summary>
		public void Track1()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":TIME SINCE AVAILABLE", timeSinceAvailable);
			}
			base.Track();	
		}

		public void Track2()
		{
			if (instance.logToGA)
			{
				// The hit flag becomes "YES" or "NO" in a second event, sent alongside the aim
				// progress value.
				string didHit = hasHit ? "YES" : "NO";
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":AIMING PROGRESSS", aimingPercentage);
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":HAS HIT:" + didHit);
			}
			base.Track();	
		}
	}

	/// <summary>
	/// Reports a level-up with the fuel fraction as the value. newLevel is private, so it is
	/// missing from the debug output.
	/// </summary>
	public class LevelUpEvent : CommonTrackingInfo
	{
		int newLevel;
		public LevelUpEvent(int _newLevel) : base(string.Empty)
		{
			eventName = "Level Up";
			newLevel = _newLevel;
			Track();
		}

		public override void Track()
		{
			if (Instance.logToGA)
			{
				// Fuel as a fraction of the maximum: 2 of 8 gives 0.25. It reads the tracker's
				// cached save field directly.
				float fuelProgress = (float) EventTracker.instance.saveGame.fuel / (float) EventTracker.instance.saveGame.maxFuel;
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + newLevel.ToString(), fuelProgress);
			}
			base.Track();
		}
	}


	/// <summary>
	/// Marks a race start as a GameAnalytics progression start, using the same campaign, season and
	/// index keys as the end-race complete and fail events.
	/// </summary>
	public class GameStarted : CommonTrackingInfo
	{
		public GameStarted() : base(string.Empty)
		{
			eventName = "Start Game";
			Track();
		}

		public override void Track()
		{
			if (instance.logToGA)
			{
				CampaignManager campaignManager = FindObjectOfType<CampaignManager>();
				// A start is sent only when a CampaignManager exists and a race is selected.
				// Otherwise the event sends only the debug line.
				if (campaignManager != null && CampaignManager.SelectedRace != null)
				{
					GameAnalyticsSDK.GA_Progression.NewEvent(GameAnalyticsSDK.GA_Progression.GAProgressionStatus.GAProgressionStatusStart, campaignManager.SelectedCampaign.id, CampaignManager.SelectedRace.season.ToString(), CampaignManager.SelectedRace.levelOrIndex.ToString());
				}
			}
			base.Track();
		}
	}
	
	/// <summary>
	/// Track is overridden with an empty body, so creating this event sends no analytics and no
	/// debug line.
	/// </summary>
	public class FinishTutorial : CommonTrackingInfo
	{
		public FinishTutorial() : base(string.Empty)
		{
			eventName = "Finish Tutorial";
			Track();
		}
		
		public override void Track()
		{
			//do nothing
		}
	}

	/// <summary>
	/// Reports which tutorial window opened.
	/// </summary>
	public class TutorialWindowOpenedTrckingInfo : CommonTrackingInfo
	{
		public string id;

		public TutorialWindowOpenedTrckingInfo(string _tutorialId) : base(string.Empty)
		{
			eventName = "Tutorial Window Opened";
			id = _tutorialId;
			Track();
		}

		public override void Track()
		{
			if (EventTracker.Instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + id);
			}
			base.Track();
		}
	}

	/// <summary>
	/// Reports which tutorial window closed, with the given time as the value.
	/// </summary>
	public class TutorialWindowCloseTrckingInfo: CommonTrackingInfo
	{
		public string id;
		public float time;

		public TutorialWindowCloseTrckingInfo(string _tutorialId, float _time) : base(string.Empty)
		{
			eventName = "Tutorial Window Closed";
			id = _tutorialId;
			time = _time;
			Track();
		}
		
		public override void Track()
		{
			if (EventTracker.Instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + id, time);
			}
			base.Track();
		}
	}

	/// <summary>
	/// Reports an app quit with where it happened and a detail, valued with the total session time
	/// from Blackboard.
	/// </summary>
	public class ApplicationQuitTrackingInfo : CommonTrackingInfo
	{
		public string where;
		public string detail;

		public ApplicationQuitTrackingInfo(string _where, string _detail) : base(string.Empty)
		{
			eventName = "Application Quit";
			where = _where;
			detail = _detail;
			Track();
		}

		public override void Track()
		{
			if (Instance.logToGA)
			{
				// An explicit detail is kept. An empty one becomes "SHOP OPENED" while the shop is
				// open and "NONE" otherwise. The field is overwritten, so the debug line shows the
				// resolved text.
				string detailStr = string.IsNullOrEmpty(detail) ? "NONE" : detail;
				if (string.IsNullOrEmpty(detail) && instance.shopOpened)
				{
					detailStr = "SHOP OPENED";
				}
				else if (string.IsNullOrEmpty(detail) && !instance.shopOpened)
				{
					detailStr = "NONE";
				}
				detail = detailStr;
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + where + ":" + detail, Blackboard.Instance.GetTotalSessionTime());
			}
			base.Track();
		}
	}
	/// <summary>
	/// Reports an app pause with where it happened and a detail, valued with the seconds passed in.
	/// </summary>
	public class ApplicationPausedTrackingInfo : CommonTrackingInfo
	{
		public string where;
		public string detail;
		public float seconds;
		
		public ApplicationPausedTrackingInfo(string _where, string _detail, float _sessionSeconds) : base(string.Empty)
		{
			eventName = "Application Paused";
			where = _where;
			detail = _detail;
			seconds = _sessionSeconds;
			Track();
		}
		
		public override void Track()
		{
			if (Instance.logToGA)
			{
				// Pauses on the splash screen are dropped. The return also skips base.Track, so no
				// debug line is written either.
				if (where == "SPLASH")
				{
					return;//Dont matter pausing
				}
				// Same detail resolution as the quit event: an explicit detail is kept, and an
				// empty one becomes "SHOP OPENED" or "NONE" depending on the shop state.
				string detailStr = string.IsNullOrEmpty(detail) ? "NONE" : detail;
				if (string.IsNullOrEmpty(detail) && instance.shopOpened)
				{
					detailStr = "SHOP OPENED";
				}
				else if (string.IsNullOrEmpty(detail) && !instance.shopOpened)
				{
					detailStr = "NONE";
				}
				detail = detailStr;
				GameAnalyticsSDK.GA_Design.NewEvent(eventName + ":" + where + ":" + detail, seconds);
			}
			base.Track();
		}
	}

	/// <summary>
	/// Marks in the save that an interstitial has been shown. It sends no analytics event, only the
	/// debug line.
	/// </summary>
	public class ShowIntersitial : CommonTrackingInfo	
	{
		public ShowIntersitial() : base(string.Empty)
		{
			eventName = "View First Interstitial";
			Track();
		}
		
		public override void Track()
		{
			if (!instance.saveGame.hasShowedIntersitial)
			{
				instance.saveGame.hasShowedIntersitial = true;
			}
			base.Track();
		}
	}
	
	/// <summary>
	/// Sends a single valueless "Jailbreak Purchase" design event when logging is on.
	/// </summary>
	public class JailbreakPurchase : CommonTrackingInfo
	{
		public JailbreakPurchase() : base(string.Empty)
		{
			eventName = "Jailbreak Purchase";
			Track();
		}
		
		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Design.NewEvent(eventName);
			}
			base.Track();
		}
	}

	/// <summary>
	/// Books fuel added as a "Gas" source labelled by how it was filled.
	/// </summary>
	public class FillFuel : CommonTrackingInfo
	{
		public enum Modes
		{
			LevelUp,
			GasWindow,
			VideoAd
		}
		
		public Modes mode;
		public int quantity;
		
		public FillFuel(Modes _mode, int _quantity) : base(string.Empty)
		{
			eventName = "FillFuel";
			mode = _mode;
			quantity = _quantity;
			Track();
		}
		
		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Gas", quantity, "Continuity", mode.ToString());
				if (mode == Modes.GasWindow)
				{
					// A gas-window refill also books its hard-coin cost as a sink, from the latest
					// purchase delta: from 40 to 30 gives 10. quantity is overwritten, so the
					// debug line shows coins, not fuel.
					quantity = DRSaveGame.GetLatestPurchaseData().old - DRSaveGame.GetLatestPurchaseData().current;
					GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "HardCoin", quantity, "Continuity", "FillGas" );
				}
			}
			base.Track();
		}
	}

	/// <summary>
	/// Books one "Gas" unit as a sink per race start or retry.
	/// </summary>
	public class DecreaseFuel : CommonTrackingInfo
	{
		public enum Modes
		{
			Start,
			Retry
		}
		
		public Modes mode;
		
		public DecreaseFuel(Modes _mode) : base(string.Empty)
		{
			eventName = "DecreaseFuel";
			mode = _mode;
			Track();
		}
		
		public override void Track()
		{
			if (instance.logToGA)
			{
				GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gas", 1.0f, "Continuity", mode.ToString() );
			}
			base.Track();
		}
	}

	/// <summary>
	/// Books a Facebook reward as a source. isCash picks "SoftCoin", otherwise "HardCoin", and the
	/// mode becomes the item label.
	/// </summary>
	public class FacebookReward : CommonTrackingInfo
	{
		public enum Modes
		{
			FacebookLogin,
			FacebookPost
		}
		
		public Modes mode;
		int quantity;
		bool isCash;
		
		public FacebookReward(Modes _mode,  int _quantity, bool _isCash) : base(string.Empty)
		{
			eventName = "FacebookReward";
			mode = _mode;
			quantity = _quantity;
			isCash = _isCash;
			Track();
		}
		
		public override void Track()
		{
			if (instance.logToGA)
			{
				string currency = "HardCoin";
				if (isCash == true)
				{
					currency = "SoftCoin";
				}
				
				GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, currency, quantity, "Reward", mode.ToString() );
			}
			base.Track();
		}
	}

	/// <summary>
	/// Books a video-ad reward as a source labelled "VideoAd". The Cash mode maps to "SoftCoin" and
	/// HardCoin maps to "HardCoin".
	/// </summary>
	public class VideoAdReward : CommonTrackingInfo
	{
		public enum Modes
		{
			Cash,
			HardCoin
		}
		
		public Modes mode;
		int quantity;
		
		public VideoAdReward(Modes _mode,  int _quantity) : base(string.Empty)
		{
			eventName = "VideoAdReward";
			mode = _mode;
			quantity = _quantity;
			Track();
		}
		
		public override void Track()
		{
			if (instance.logToGA)
			{
				string currency = "HardCoin";
				if (mode == Modes.Cash)
				{
					currency = "SoftCoin";
				}
				
				GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, currency, quantity, "Reward", ("VideoAd") );
			}
			base.Track();
		}
	}
}
