using System;
using System.Collections.Generic;
using Facebook;
using UnityEngine;

/// <summary>
/// The game's shared state, kept across scene loads. Instance finds it, or builds it from the
/// prefab "Blackboard", whose object also holds the car builder, the copilots, the campaign, the
/// offers and the rewards with their data. Its services: the save, money, fuel, sound and music, the
/// language, the managers on this object, the timed tasks, the copilots, the Facebook login and the
/// play time. The tasks run here: TaskManager is updated every frame, its list is saved beside the
/// save, and the tasks it completes finish the car upgrades, the copilot contracts, the fuel
/// refills, the default copilot's turns and the offers.
/// </summary>
public class Blackboard : MonoBehaviour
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

	public delegate void OnFbLogin(bool _isLogged);

	/// <summary>
	/// Raised with the login state after each login or logout.
	/// </summary>
	public event OnFbLogin onFbRequest;

	/// <summary>
	/// Raised when another copilot becomes the default one, with the task that counts down to the
	/// next turn.
	/// </summary>
	public event Action<Task<TaskTypes>> onDefaultCopilotSpin;

	public static CarBuilder carBuilder;
	public static CopilotManager copilotManager;
	public static CampaignManager campaignManager;
	public static OffersManager offersManager;
	public static RewardsManager rewardManager;

	private const int COPILOT_CONTRACT_DAYS = 1;

	/// <summary>
	/// The owners of the tasks that are nobody's: one task each at a time.
	/// </summary>
	private class Owner : AbstractEntity
	{
		private readonly string id;

		public Owner(string _id)
		{
			id = _id;
		}

		public override int GetMaxActivesTasks()
		{
			return 1;
		}

		public override string GetId()
		{
			return id;
		}
	}

	private static readonly Owner defaultCopilotOwner = new Owner("DefaultCopilot");
	private static readonly Owner fuelOwner = new Owner("Fuel");
	private static readonly Owner offersOwner = new Owner("Offers");

	private bool initialized;
	private float sessionStart;

	/// <summary>
	/// The loaded save: the same object as SaveGame&lt;DRSaveGame&gt;.LoadedSaveGame.
	/// </summary>
	public static DRSaveGame saveGame
	{
		get { return SaveGame<DRSaveGame>.LoadedSaveGame; }
	}

	public static TaskManager<TaskTypes> taskManager
	{
		get { return TaskManager<TaskTypes>.Instance; }
	}

	/// <summary>
	/// The owner of the task that counts down to the next default copilot.
	/// </summary>
	public AbstractEntity defaultCopilotEntity
	{
		get { return defaultCopilotOwner; }
	}

	private void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
		Initialize();
	}

	/// <summary>
	/// Runs once per Blackboard, whoever calls it first: the managers' shortcuts are set before the
	/// save is read, since a new save asks them for the cars and copilots.
	/// </summary>
	public void Initialize()
	{
		if (initialized)
			return;
		initialized = true;

		carBuilder = GetComponent<CarBuilder>();
		copilotManager = GetComponent<CopilotManager>();
		campaignManager = GetComponent<CampaignManager>();
		offersManager = GetComponent<OffersManager>();
		rewardManager = GetComponent<RewardsManager>();

		SaveGame<DRSaveGame>.Load();
		if (!string.IsNullOrEmpty(saveGame.language))
			Localization.language = saveGame.language;
		rewardManager.FillChestRewardChances();

		// The handlers are static, so a Blackboard built after another replaces its handlers.
		taskManager.OnTaskCreated -= HandleTaskCreated;
		taskManager.OnTaskCreated += HandleTaskCreated;
		taskManager.OnTaskCompleted -= HandleTaskCompleted;
		taskManager.OnTaskCompleted += HandleTaskCompleted;
		taskManager.Restore(SaveGame<List<Task<TaskTypes>>>.Load());

		RefillFuelLater(0f);
		if (taskManager.GetFirstActiveTask(defaultCopilotOwner, TaskTypes.DEFAULT_COPILOT_SPIN) == null)
			StartCopilotSpin(0f);
		if (taskManager.GetFirstActiveTask(offersOwner, TaskTypes.OFFERS) == null)
			RefreshOffers();

		sessionStart = Time.realtimeSinceStartup;
	}

	private void Update()
	{
		taskManager.Update();
		saveGame.playTime += Time.unscaledDeltaTime;
	}

	private void OnApplicationPause(bool _paused)
	{
		if (_paused)
		{
			new EventTracker.ApplicationPausedTrackingInfo(applicationPlace, applicationQuitDetail, GetTotalSessionTime());
			Save();
		}
		else
		{
			sessionStart = Time.realtimeSinceStartup;
		}
	}

	private void OnApplicationQuit()
	{
		new EventTracker.ApplicationQuitTrackingInfo(applicationPlace, applicationQuitDetail);
		Save();
	}

	/// <summary>
	/// Writes the save, the task list and the record of the dialogs shown (DialogManager's).
	/// </summary>
	public void Save()
	{
		SaveGame<DRSaveGame>.Save();
		SaveGame<List<Task<TaskTypes>>>.Save();
		SaveGame<DialogsData>.Save();
	}

	#region Settings
	/// <summary>
	/// Music plays at the music manager's default volume or not at all. The change is instant,
	/// or a one-second fade when _instant is false (the options switch).
	/// </summary>
	public void SetMusic(bool _on, bool _instant = true)
	{
		saveGame.music = _on;
		if (MusicManager.Instance != null)
			MusicManager.Instance.SetVolume(_on ? MusicManager.Instance.defaultVolume : 0f, _instant ? 0f : 1f);
	}

	/// <summary>
	/// Effects play at the sound manager's default volume or not at all; sound changes are always
	/// instant.
	/// </summary>
	public void SetSound(bool _on, bool _instant = true)
	{
		saveGame.sound = _on;
		SoundManager.Instance.SetVolume(_on ? SoundManager.Instance.defaultVolume : 0f);
	}

	/// <summary>
	/// The language is kept in the save, and the next start restores it.
	/// </summary>
	public void SetLanguage(string _language, bool _save)
	{
		Localization.language = _language;
		saveGame.language = _language;
		if (_save)
			Save();
	}
	#endregion

	#region Money
	/// <summary>
	/// One argument credits gold, as the purchased coin packs do.
	/// </summary>
	public void ModifyMoney(int _quantity, bool _isCash = false, float _discount = 0f)
	{
		saveGame.ModifyMoney(_quantity, _isCash, _discount);
		Save();
	}

	/// <summary>
	/// Spends the price, given with either sign, if there is enough of that money.
	/// </summary>
	public bool BuyIfMoneyIsEnough(int _price, bool _isCash, float _discount = 0f)
	{
		if (!saveGame.BuyIfMoneyIsEnough(_price, _isCash, _discount))
			return false;
		Save();
		return true;
	}
	#endregion

	#region Fuel
	public void DecreaseFuel(EventTracker.DecreaseFuel.Modes _mode)
	{
		StartCoroutine(saveGame.ModifyFuel(-1));
		new EventTracker.DecreaseFuel(_mode);
		RefillFuelLater(0f);
		Save();
	}

	public void FillFuel(EventTracker.FillFuel.Modes _mode)
	{
		int quantity = saveGame.maxFuel - saveGame.fuel;
		StartCoroutine(saveGame.RefillFuel());
		StopFuelRefill();
		new EventTracker.FillFuel(_mode, quantity);
		Save();
	}

	/// <summary>
	/// The bigger tank comes full.
	/// </summary>
	public void UpgradeFuelTank()
	{
		StartCoroutine(saveGame.UpgradeFuelTank());
		StopFuelRefill();
		Save();
	}

	/// <summary>
	/// While the tank is not full one unit comes back every FuelRefillTime seconds; _elapsed
	/// seconds of the first wait have passed already.
	/// </summary>
	private static void RefillFuelLater(float _elapsed)
	{
		if (saveGame.fuel < saveGame.maxFuel && taskManager.GetActiveTasks(TaskTypes.FUEL).Count == 0)
			taskManager.CreateTask(fuelOwner, GameInitializer.Instance.GetActiveData().FuelRefillTime - (int)_elapsed, TaskTypes.FUEL, null, false);
	}

	private static void StopFuelRefill()
	{
		foreach (Task<TaskTypes> task in taskManager.GetActiveTasks(TaskTypes.FUEL))
			task.ChangeStatus(Status.CANCELLED);
	}
	#endregion

	#region Tasks
	/// <summary>
	/// Freezing holds every timed task until unfrozen: from the start of a race to its end.
	/// </summary>
	public void TasksFreezeToggle(bool _freeze)
	{
		taskManager.Freeze(_freeze);
	}

	/// <summary>
	/// Switching the tasks off holds them as freezing does, until the menu unfreezes them.
	/// </summary>
	public void TaskManagerToggle(bool _on)
	{
		TasksFreezeToggle(!_on);
	}

	/// <summary>
	/// A car upgrade task starts the upgrade of the equipped car, its owner.
	/// </summary>
	private static void HandleTaskCreated(Task<TaskTypes> _task)
	{
		if (_task.type < TaskTypes.COPILOT_CONTRACT)
			saveGame.StartUpgradeCar(_task.lengthInSeconds, (CarSpecs.SpecType)(int)_task.type);
	}

	/// <summary>
	/// A task that ran out late (the game was closed) counts the time since its end, so the fuel
	/// units and copilot turns of those hours are not lost.
	/// </summary>
	private static void HandleTaskCompleted(Task<TaskTypes> _task)
	{
		float late = Mathf.Max(0f, (float)TimeSpan.FromTicks(DateTime.UtcNow.Ticks - _task.endTime).TotalSeconds);
		switch (_task.type)
		{
		case TaskTypes.COPILOT_CONTRACT:
			// Only the contract of the copilot in use sends the player back to the default one.
			if (saveGame.copilotIndex == copilotManager.GetCopilotIndex(_task.ownerId))
				saveGame.CopilotEndContract(_task.ownerId, _task);
			break;
		case TaskTypes.DEFAULT_COPILOT_SPIN:
			float period = COPILOT_DEFAULT_REFRESH_DAYS * SECONDS_IN_A_DAY;
			saveGame.defaultCopilotArrayIndex = (saveGame.defaultCopilotArrayIndex + 1 + (int)(late / period)) % saveGame.copilotsArray.Length;
			Task<TaskTypes> next = StartCopilotSpin(late % period);
			if (Instance.onDefaultCopilotSpin != null)
				Instance.onDefaultCopilotSpin(next);
			break;
		case TaskTypes.FUEL:
			int refillTime = GameInitializer.Instance.GetActiveData().FuelRefillTime;
			Instance.StartCoroutine(saveGame.ModifyFuel(1 + (int)(late / refillTime)));
			RefillFuelLater(late % refillTime);
			break;
		case TaskTypes.OFFERS:
			RefreshOffers();
			break;
		default:
			saveGame.FinishUpgradeCar((CarSpecs.SpecType)(int)_task.type, _task.ownerId, _task);
			break;
		}
		Instance.Save();
	}

	private static Task<TaskTypes> StartCopilotSpin(float _elapsed)
	{
		return taskManager.CreateTask(defaultCopilotOwner, COPILOT_DEFAULT_REFRESH_DAYS * SECONDS_IN_A_DAY - (int)_elapsed, TaskTypes.DEFAULT_COPILOT_SPIN, null, false);
	}

	/// <summary>
	/// Every offer of the list is available again, until the next refresh.
	/// </summary>
	private static void RefreshOffers()
	{
		saveGame.SetNewOffers(offersManager.offersList.ConvertAll(o => o.id));
		taskManager.CreateTask(offersOwner, GameInitializer.Instance.GetActiveData().offersUpdateDays * SECONDS_IN_A_DAY, TaskTypes.OFFERS, null, false);
	}
	#endregion

	#region Copilots
	/// <summary>
	/// How many turns of the default copilot until this one is the default: 0 for the current one.
	/// </summary>
	public int GetCyclesToGetDefaultCopilot(int _copilotIndex)
	{
		int count = saveGame.copilotsArray.Length;
		return (Array.IndexOf(saveGame.copilotsArray, _copilotIndex) - saveGame.defaultCopilotArrayIndex + count) % count;
	}

	/// <summary>
	/// Hires the copilot for a contract, unless one is running, and makes it the copilot in use.
	/// </summary>
	public void SelectCopilot(int _copilotIndex)
	{
		CopilotManager.Copilot copilot = copilotManager.GetCopilot(_copilotIndex);
		if (taskManager.GetFirstActiveTask(copilot, TaskTypes.COPILOT_CONTRACT) == null)
			taskManager.CreateTask(copilot, COPILOT_CONTRACT_DAYS * SECONDS_IN_A_DAY, TaskTypes.COPILOT_CONTRACT, null, false);
		saveGame.SetCopilot(_copilotIndex);
		Save();
	}
	#endregion

	#region Facebook
	/// <summary>
	/// The first successful login pays the Facebook reward: gold, or cash in the premium edition.
	/// The caller's callback gets the login's answer, then onFbRequest the state.
	/// </summary>
	public void FbLogin(string _context, FacebookDelegate _callback = null)
	{
		FB.Login("email,publish_actions", delegate(FBResult _result)
		{
			bool reward = FB.IsLoggedIn && !saveGame.hasLoggedInFb;
			if (reward)
			{
				int amount = GameInitializer.Instance.GetActiveData().facebookReward;
				saveGame.hasLoggedInFb = true;
				saveGame.ModifyMoney(amount, premiumMode);
				new EventTracker.FacebookReward(EventTracker.FacebookReward.Modes.FacebookLogin, amount, premiumMode);
				Save();
			}
			if (FB.IsLoggedIn)
				new EventTracker.FacebookLoginTrackInfo(reward, _context);
			if (_callback != null)
				_callback(_result);
			if (onFbRequest != null)
				onFbRequest(FB.IsLoggedIn);
		});
	}

	public void FbLogout(string _context)
	{
		FB.Logout();
		new EventTracker.FacebookLogoutTrackInfo(_context);
		if (onFbRequest != null)
			onFbRequest(false);
	}
	#endregion

	#region Time
	/// <summary>
	/// Seconds played in all sessions, kept in the save.
	/// </summary>
	public float GetTotalPlayTime()
	{
		return (float)saveGame.playTime;
	}

	/// <summary>
	/// Seconds since the application started or came back from the background.
	/// </summary>
	public float GetTotalSessionTime()
	{
		return Time.realtimeSinceStartup - sessionStart;
	}
	#endregion
}
