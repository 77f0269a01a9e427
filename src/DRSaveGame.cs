/*
 * Holds one player's saved progress and settings in a single object: level and experience, fuel,
 * cash and gold, owned cars with their tiers, upgrades and skin/color choices, copilots, offers
 * and per-campaign progress. Mutating methods change the fields, raise the matching events, and in
 * several cases (car purchases, skin/color purchases, upgrade start and finish) call
 * Blackboard.Instance.Save straight away. ModifyMoney records each nonzero balance change in a
 * static LatestPurchaseData, and every tracking call here passes that object on. A money change
 * must therefore come before the purchase it belongs to. The constructor reads
 * Blackboard.copilotManager and Blackboard.carBuilder, so both must be ready before a save is
 * created.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class DRSaveGame
{
	/// <summary>
	/// One campaign's progress, stored in campaigns under its id. StartNewCampaign creates
	/// seasonLaderLevels and currentDailyRaces. challengesCounter and the race counters are created
	/// on first use by the methods that fill them.
	/// </summary>
	public class CampaignData
	{
		public string id;
		/// <summary>
		/// Latest unlocked season. UnlockNextSeason raises it and resets currentSeasonMissionIndex
		/// to 0.
		/// </summary>
		public int seasonIndex;
		public int currentSeasonMissionIndex;
		/// <summary>
		/// Keys are season indexes as strings. Each value counts IncreaseLaderLevel calls for that
		/// season.
		/// </summary>
		public Dictionary<string, int> seasonLaderLevels;
    public Dictionary<string, int> challengesCounter;
    /// <summary>
    /// UTC time as a string, set by SetupDailyRacesDate only when empty. GetDailyRace nulls it once
    /// the recycle interval has passed.
    /// </summary>
    public string dailyRaceReferenceDate;
    public List<DailyRace> currentDailyRaces;

    //Kpi's
    public List<Dictionary<string, int>> racesWonCounter;
    /// <summary>
    /// Like racesWonCounter: the list index is the season, and each dictionary maps a RaceType name
    /// to a count. SaveRaceResult pads the list with empty dictionaries up to the season.
    /// </summary>
    public List<Dictionary<string, int>> racesLostCounter;
    }

	/// <summary>
	/// Starts at 1 and is raised only by AddExp.
	/// </summary>
	public int level       			   {get; private set;}
	/// <summary>
	/// totalExperience keeps every amount added, while experience is progress inside the current
	/// level and drops by the threshold at each level up.
	/// </summary>
	public int totalExperience		   {get; private set;}
	public int experience  			   {get; private set;}
  
  /// <summary>
  /// Backing value for fuel. ModifyFuel keeps it between 0 and maxFuel.
  /// </summary>
  private int fuelAmount;
  public int fuel
  {
	  get { return fuelAmount;}
	  private set 
		{
		  fuelAmount = value;
		}
	}
  private int maxFuelAmount;
	public int maxFuel
	{
	  get { return maxFuelAmount;}
	  private set 
		{
		  maxFuelAmount = value;
		}
	}
  /// <summary>
  /// Backing value for cash. ModifyMoney keeps it at 0 or above.
  /// </summary>
  private int cashAmount;
	public int cash
	{
    get {return cashAmount;}
	  private set 
		{
		  cashAmount = value;
		}
	}
  private int goldAmount;
	public int gold
	{
    get {return goldAmount;}
	  private set 
		{
		  goldAmount = value;
		}
	}
    /// <summary>
    /// These four totals add the requested amounts, not the balance change, so spending past zero
    /// still counts in full.
    /// </summary>
    public int cashSpent {get; private set;}
    public int goldSpent {get; private set;}
    public int cashEarned {get; private set;}
    public int goldEarned {get; private set;}
	/// <summary>
	/// A position in copilotsArray, not a copilot index. CopilotEndContract reads the copilot
	/// stored there.
	/// </summary>
	public int defaultCopilotArrayIndex { get; set; }
    public bool firstExecution = true; //NOTE: This variable only is used to save
    /// <summary>
    /// Built by the constructor as a permutation of copilot indexes with slot 0 fixed to 0.
    /// </summary>
    public int[] copilotsArray          { get; set; }
	/// <summary>
	/// -1 means no copilot selected. Methods taking _copilotIndex = -1 resolve to this value.
	/// </summary>
	public int copilotIndex	            { get; set; }
	public string currentCar            { get; private set; }
	public string carDisplayName        { get; private set; }
	/// <summary>
	/// Reads and writes the equippedSkins entry of currentCar. With no car equipped, the getter
	/// returns the car builder's defaultSkin for currentCar and the setter does nothing. EquipCar
	/// only accepts owned cars, and owning a car creates its equippedSkins entry, so the lookup has
	/// a key.
	/// </summary>
	private int currentSkinIndex
	{
		get
		{
			int result = -1;

			//NOTE: This should not be happening...
			if (IsCurrentValidCar())
			{
				result = equippedSkins[currentCar];
			}
			else
			{
				result = Blackboard.carBuilder.GetCar(currentCar).defaultSkin;
			}
			
			return result;
		}
		set
		{
			//NOTE: This should not be happening...
			if (IsCurrentValidCar())
			{
				equippedSkins[currentCar] = value;
			}
		}
	}
	
	/// <summary>
	/// Same pattern as currentSkinIndex, over equippedColors and defaultColor.
	/// </summary>
	private int currentColorIndex
	{
		get
		{
			int result = -1;
			
			//NOTE: This should not be happening...
			if (IsCurrentValidCar())
			{
				result = equippedColors[currentCar];
			}
			else
			{
				result = Blackboard.carBuilder.GetCar(currentCar).defaultColor;
			}
			
			return result;
		}
		set
		{
			//NOTE: This should not be happening...
			if (IsCurrentValidCar())
			{
				equippedColors[currentCar] = value;
			}
		}
	}
    public bool googlePlayAuthenticated=true;
	/// <summary>
	/// Season indexes whose boss was already shown, filled by ShowBossIfNotShown.
	/// </summary>
	public List<int> shownBosses         {get; private set;}
	public List<string> availableOffers  {get; private set;}
	public List<string> cars			 {get; private set;}
	/// <summary>
	/// Raw tier per car unique name, seeded for every car-builder car, owned or not. GetCarTier
	/// halves it for the group tier, and UpgradeCarTier adds 2, which is one group step.
	/// </summary>
	public Dictionary<string, int> carTiers {get; private set;}
	/// <summary>
	/// Car unique name to spec name (SpecType.ToString) to level. Only owned cars have an entry.
	/// </summary>
	public Dictionary<string, Dictionary<string, int>> carsUpgrades {get; private set;}
	/// <summary>
	/// Indexed by copilot index. ModifyCopilotAffinity keeps values in 0..10000, where 10000 means
	/// 100%.
	/// </summary>
	public List<int> copilotsAffinity	 {get; private set;}
	/// <summary>
	/// Keys are copilot indexes as strings. Each list holds the levels, indexed by weapon number.
	/// </summary>
	public Dictionary<string, List<int>> copilotsWeaponLevels {get; private set;}
	
	/// <summary>
	/// Car name to skin index as a string to owned color indexes. A new car gets its default skin
	/// holding its default color.
	/// </summary>
	public Dictionary<string, Dictionary<string, List<int>>> carsCustomizations {get; private set;}
	public Dictionary<string, int> equippedSkins {get; private set;}
	public Dictionary<string, int> equippedColors {get; private set;}
	
	public Dictionary<string, CampaignData> campaigns {get; private set;}
	public Dictionary<string, int> storyRetries = new Dictionary<string, int>();
	public bool endGamePopupShown;

	public string language;
	public string idSample;
	public int tutorialStage;
	public bool music;
	public bool sound;
	public bool hasLoggedInFb;

	public bool hasShowedIntersitial;

	public DateTime timeLastFacebookReminder;
	public DateTime lastSaveGameDate;

	public DateTime unlockVideoAt;

	public double playTime;

	public int freeSkins;
	public int freeColors;
	public int freeCars;
	public int freeCopilots;
	public int freeUpgrades;
	public int freePowerUps;
	public string nextDailyRewardDate;
	public int nextDailyRewardIndex;

	public int chestChance;
	public bool isJailBroken;
	private int xpForLastLevel;

	public bool invertY;
	public bool invertX;

	public int racesWon;
	public int racesLost;

	public string tutorialNameStage;
	public string gameVersion;

	public int accumulatedScore;

	public List<int> rewardChances;

	/// <summary>
	/// Receives the balance before and after clamping.
	/// </summary>
	public delegate void MoneyChangeHandler        (int _oldQuantity, int _newQuantity, bool _isCash, float _discount);
	public delegate void ExpEarnedHandler          (float _expPercent, int _level);
	public delegate void LevelUpHandler            (int _previousLevel, int _newLevel);
	/// <summary>
	/// _isEmpty and _isFull are computed from the already clamped fuel.
	/// </summary>
	public delegate void FuelChangeHandler         (int _totalFuel, bool _isEmpty, bool _isFull);
	public delegate void FuelUpgradeHandler        (int _previousMaxFuel, int _newMaxFuel);
	public delegate void CarChangeHandler          (string _carName, int _carLevel);
	public delegate void CarUpgradeHandler         (string _carName, CarSpecs.SpecType _specType, int _specLevel, int _carLevel);
	public delegate void CarUpgradeStartHandler    (string _carName, CarSpecs.SpecType _specType, int _deliveryTime);
	public delegate void CopilotContractEndedHandler(string _oldCopilotName, Task<TaskTypes> _task);

	public event MoneyChangeHandler         onMoneyChange;
	public event ExpEarnedHandler           onExpEarned;
	public event LevelUpHandler             onLevelUp;
	public event FuelChangeHandler          onFuelChange;
	public event FuelUpgradeHandler         onFuelUpgrade;
	public event CarChangeHandler           onCarChange;
	public event CarUpgradeHandler          onCarUpgradeFinished;
	public event CarUpgradeStartHandler     onCarUpgradeStart;
	public event CopilotContractEndedHandler onCopilotContractEnded;

	/// <summary>
	/// Snapshot of the last nonzero ModifyMoney call. A single static instance is shared by all
	/// saves and overwritten in place, so a reference kept by a caller changes with later calls.
	/// </summary>
	public class LatestPurchaseData
	{
		public int old = 0;
		public int current = 0;
		public bool isCash = false;
		public float discount = 0f;
	}

	public DRSaveGame()
	{
		
		this.level = 1;
		this.totalExperience = 0;
		this.experience = 0;
		this.fuel = Blackboard.DEFAULT_FUEL_AMOUNT;
		this.maxFuel = Blackboard.DEFAULT_FUEL_AMOUNT;
		// New saves start with 100000 cash and no gold.
		this.cash = 100000;
		this.gold = 0;
		this.currentCar = string.Empty;
		this.carDisplayName = string.Empty;
		this.language = string.Empty;
		this.music = true;
		this.sound = true;
		this.hasLoggedInFb = false;
		this.freeSkins = 0;
		this.freeColors = 0;
		this.freeCars = 0;
		this.freeCopilots = 1;
		this.freeUpgrades = 0;
		this.freePowerUps = 0;
		// One day before creation, written with DateTime.ToString, so the format follows the
		// current culture.
		this.nextDailyRewardDate = System.DateTime.UtcNow.AddDays(-1).ToString();
		this.nextDailyRewardIndex = 0;
		this.tutorialStage = 0;
        tutorialNameStage = TutorialManager.Stages.START_DIALOG.ToString();
		this.chestChance = 100;
		this.xpForLastLevel = 0;
		this.firstExecution = true;
		this.endGamePopupShown = false;
		
		// One slot per copilot. Slots 1..n-1 are filled by drawing and removing from a pool of
		// 1..n-1. With 4 copilots the pool is {1,2,3}, giving a result such as {0,3,1,2}.
		this.copilotsArray = new int[Blackboard.copilotManager.copilots.Count];
		List<int> copilotsIndex = new List<int>();
		for (int i = 1; i < copilotsArray.Length; ++i)
		{
			copilotsIndex.Add(i);
		}
		copilotsArray[0] = 0;
		for (int i = 1; i < copilotsArray.Length; ++i)
		{
			int random = UnityEngine.Random.Range(0, copilotsIndex.Count);
			copilotsArray[i] = copilotsIndex[random];
			copilotsIndex.RemoveAt(random);
		}
		this.defaultCopilotArrayIndex = 0;
		this.copilotIndex = -1;
		this.shownBosses = new List<int>();
		this.availableOffers = new List<string>();
		
		this.cars = new List<string>();
		this.carTiers = new Dictionary<string, int>();
		this.carsUpgrades = new Dictionary<string, Dictionary<string, int>>();
		this.carsCustomizations = new Dictionary<string, Dictionary<string, List<int>>>();
		this.equippedSkins = new Dictionary<string, int>();
		this.equippedColors = new Dictionary<string, int>();
		this.campaigns = new Dictionary<string, CampaignData>();
		this.rewardChances = new List<int>();
		
		this.copilotsAffinity = Blackboard.copilotManager.GetDefaultCopilotsAffinities();
		this.copilotsWeaponLevels = Blackboard.copilotManager.GetDefaultCopilotsWeaponLevels();
		
		// Every car the builder knows gets its base tier here, so GetCarTier works even for cars
		// not owned.
		foreach (CarBuilder.GarageCar car in Blackboard.carBuilder.cars)
		{
			this.carTiers.Add(car.GetUniqueName(), (int)car.tier);
		}
		
		lastSaveGameDate = DateTime.Now;
	}
	
	/// <summary>
	/// Returns true only on the first call for a season, recording it so later calls return false.
	/// </summary>
	public bool ShowBossIfNotShown(int _seasonIndex)
	{
		if(shownBosses.Contains(_seasonIndex))
		   return false;

		shownBosses.Add(_seasonIndex);
		return true;
	}

	/// <summary>
	/// One-shot flag: true once, false on every later call.
	/// </summary>
	public bool ShowEndGameIfNotShown()
	{
		if(endGamePopupShown)
		{
			return false;
		}

		endGamePopupShown = true;
		return true;
	}

	/// <summary>
	/// Falls back to the copilot stored at defaultCopilotArrayIndex, which is copilot 0 unless that
	/// index was changed. Listeners are notified after the switch.
	/// </summary>
	public void CopilotEndContract(string _oldCopilotName, Task<TaskTypes> _task)
	{
		SetCopilot(copilotsArray[defaultCopilotArrayIndex]);

		if (onCopilotContractEnded != null)
		{
			onCopilotContractEnded(_oldCopilotName, _task);
		}
	}
	
	/// <summary>
	/// Stores the index without checking its range. The tracking record gets the current
	/// latestPurchase, so a preceding ModifyMoney sets what it reports.
	/// </summary>
	public void SetCopilot(int _copilotIndex)
	{
		copilotIndex = _copilotIndex;
		
		// KPI
		new EventTracker.BuyCopilotTrackingInfo(_copilotIndex, latestPurchase);
	}
	
	/// <summary>
	/// Looks up the weapon levels under the index as a string. -1 resolves to the selected copilot.
	/// </summary>
	public List<int> GetCopilotWeaponLevels(int _copilotIndex = -1)
	{
		if (_copilotIndex == -1)
			_copilotIndex = copilotIndex;
		
		return copilotsWeaponLevels[_copilotIndex.ToString()];
	}
	
	/// <summary>
	/// Raises one weapon by one level. Only copilots above index 0 produce a tracking record.
	/// </summary>
	public void UpgradeCopilotWeapon(int _weaponNumber, int _copilotIndex = -1)
	{
		if (_copilotIndex == -1)
			_copilotIndex = copilotIndex;
		
		copilotsWeaponLevels[_copilotIndex.ToString()][_weaponNumber]++;
		
		// KPI
		if (_copilotIndex > 0)
			new EventTracker.UpgradeCopilotTrackingInfo(_copilotIndex, _weaponNumber, latestPurchase);
	}
	
	/// <summary>
	/// Returns -1 when neither the argument nor copilotIndex names a copilot.
	/// </summary>
	public int GetCopilotAffinity(int _copilotIndex = -1)
	{
		if (_copilotIndex == -1)
			_copilotIndex = copilotIndex;
		
		if (_copilotIndex != -1)
			return copilotsAffinity[_copilotIndex];
		
		return -1;
	}
	
	/// <summary>
	/// Maps 0..10000 to 0..1, so 2500 gives 0.25. -1 is returned unchanged as -1f.
	/// </summary>
	public float GetCopilotAffinityPercent(int _copilotIndex = -1)
	{
		int affinity = GetCopilotAffinity(_copilotIndex);
		
		if (affinity != -1)
			return (float)affinity / 10000f;
		
		return -1f;
	}
	
	/// <summary>
	/// Adds and clamps, so 9800 + 500 stores 10000 and 200 - 500 stores 0. Does nothing when no
	/// copilot is resolved.
	/// </summary>
	public void ModifyCopilotAffinity (int amount, int _copilotIndex = -1)
	{
		if (_copilotIndex == -1)
			_copilotIndex = copilotIndex;
		
		if (_copilotIndex != -1)
			copilotsAffinity[_copilotIndex] = Mathf.Clamp(copilotsAffinity[_copilotIndex] + amount, 0, 10000);
	}
	
	/// <summary>
	/// Resets all spec levels of the current car to defaults, then raises the raw tier by 2 (one
	/// group tier). The event carries the value recomputed from both.
	/// </summary>
	public void UpgradeCarTier()
	{
        carsUpgrades[currentCar] = CarSpecs.GetDefaultSpecs();
		carTiers[currentCar] += 2;
		
		if (onCarChange != null)
		{
			onCarChange(carDisplayName, GetCarValue(currentCar));
		}
		
		new EventTracker.BuyCarTrackingInfo(currentCar, true, latestPurchase);
	}
	
	/// <summary>
	/// With _group the raw tier is halved and floored, so raw 5 gives 2. Value calculations use the
	/// raw tier.
	/// </summary>
	public int GetCarTier(string _carName = null, bool _group = true)
	{
		if (_carName == null)
			_carName = currentCar;
		
		return _group ? Mathf.FloorToInt(carTiers[_carName] * 0.5f) : carTiers[_carName];
	}

    /// <summary>
    /// For owned cars this returns the stored dictionary itself, so changes made by the caller
    /// change the save. Other cars get CarSpecs defaults.
    /// </summary>
    public Dictionary<string, int> GetSpecsLevels(string _carName = null)
    {
        if (_carName == null)
            _carName = currentCar;

        if (IsCarOwned(_carName))
        {
            return carsUpgrades[_carName];
        }
        else
        {
            return CarSpecs.GetDefaultSpecs();
        }
    }

    /// <summary>
    /// Indexes carsUpgrades directly, so the car must be owned.
    /// </summary>
    public int GetUpgradedSpecCarValue(CarSpecs.SpecType _type, string _carName = null)
    {
        if (_carName == null)
            _carName = currentCar;

        CarBuilder.GarageCar car = Blackboard.Instance.GetComponent<CarBuilder>().GetCar(_carName);
        return car.specs.GetUpgradedSpecCarValue(carsUpgrades[_carName], _type, GetCarTier(_carName, false));
    }
    
    /// <summary>
    /// Works for unowned cars too, since GetSpecsLevels supplies default specs for them.
    /// </summary>
    public int GetCarValue(string _carName = null)
	{
		if (_carName == null)
			_carName = currentCar;

        CarBuilder.GarageCar car = Blackboard.Instance.GetComponent<CarBuilder>().GetCar(_carName);
        return car.specs.GetCarValue(GetSpecsLevels(_carName), GetCarTier(_carName, false));
	}
	
	/// <summary>
	/// Does not change the level: it only tracks the level the spec will reach and announces the
	/// delivery time. FinishUpgradeCar does the increment. With zero seconds no start event fires.
	/// </summary>
	public void StartUpgradeCar(int _timeInSeconds, CarSpecs.SpecType _type)
	{
        int upgradeLevel = carsUpgrades[currentCar][_type.ToString()] + 1;
		new EventTracker.UpgradeCarTrackingInfo(currentCar, _type.ToString(), upgradeLevel, latestPurchase);
        if (_timeInSeconds > 0 && onCarUpgradeStart != null)
		{
			onCarUpgradeStart(currentCar, _type, _timeInSeconds);
		}
		
		Blackboard.Instance.Save();
	}
	
	/// <summary>
	/// Applies one spec level to the named car, which need not be the equipped one, then tracks,
	/// notifies with the new value and saves.
	/// </summary>
	public void FinishUpgradeCar(CarSpecs.SpecType _type, string _carName, Task<TaskTypes> _task)
	{
		carsUpgrades[_carName][_type.ToString()]++;

        int upgradeLevel = carsUpgrades[_carName][_type.ToString()];
		new EventTracker.UpgradeCompleted(_carName, _type.ToString(), upgradeLevel, _task, latestPurchase);
		
		if (onCarUpgradeFinished != null)
		{
			onCarUpgradeFinished(_carName, _type, carsUpgrades[_carName][_type.ToString()], GetCarValue(_carName));
		}
		
		Blackboard.Instance.Save();
	}
	
	/// <returns>Returns true if was already owned</returns>
	private bool BuyCarIfNotOwned(string _carName)
	{
		if (!IsCarOwned(_carName))
		{
			cars.Add(_carName);
			CarBuilder.GarageCar car = Blackboard.carBuilder.GetCar(_carName);

            carsUpgrades.Add(_carName, CarSpecs.GetDefaultSpecs());
			equippedSkins.Add(_carName, car.defaultSkin);
			equippedColors.Add(_carName, car.defaultColor);
			carsCustomizations.Add(_carName, new Dictionary<string, List<int>>()
				{
					{ car.defaultSkin.ToString(), new List<int>(){ car.defaultColor } }
				});
			
			new EventTracker.BuyCarTrackingInfo(_carName, false, latestPurchase);
			Blackboard.Instance.Save();
			return false;
		}
		
		return true;
	}
	
	/// <returns>Returns true if was already owned</returns>
	private bool BuySkinIfNotOwned(string _carName, int _skinIndex)
	{
		if (!IsSkinOwned(_carName, _skinIndex))
		{
			carsCustomizations[_carName].Add(_skinIndex.ToString(), new List<int>());
			return false;
		}
		
		return true;
	}
	
	/// <returns>Returns true if was already owned</returns>
	private bool BuyColorIfNotOwned(string _carName, int _skinIndex, int _colorIndex)
	{
		if (!IsColorOwned(_carName, _skinIndex, _colorIndex))
		{
			carsCustomizations[_carName][_skinIndex.ToString()].Add(_colorIndex);
			return false;
		}
		
		return true;
	}
	
	public void BuyCar(string _carName)
	{
		if (BuyCarIfNotOwned(_carName))
		{
			Debug.LogError("Car " + _carName + " bought, but already owned!");
		}
	}

	/// <summary>
	/// Grants the car too if it is missing, logging an error for that, before adding the skin.
	/// </summary>
	public void BuyCarSkin(string _carName, int _skinIndex)
	{
		if (!BuyCarIfNotOwned(_carName))
		{
			Debug.LogError("You bought a skin for a car you don't own [" + _carName + "]");
		}
		
		if (BuySkinIfNotOwned(_carName, _skinIndex))
		{
			Debug.LogError("Car " + _carName + "'s skin " + _skinIndex + " bought, but already owned!");
		}
		
		Blackboard.Instance.Save();
	}

    /// <summary>
    /// Grants any missing car or skin on the way, logging an error for each, then the color.
    /// Tracking runs after the save.
    /// </summary>
    public void BuyCarColor(string _carName, int _skinIndex, int _colorIndex, bool _colorOnly)
	{	
		if (!BuyCarIfNotOwned(_carName))
		{
			Debug.LogError("You bought a color for a car you don't own [" + _carName + "]");
		}
		
		if (!BuySkinIfNotOwned(_carName, _skinIndex))
		{
			Debug.LogError("You bought a color for a car " + _carName + "'s skin you don't own [" + _skinIndex + "]");
		}
		
		if (BuyColorIfNotOwned(_carName, _skinIndex, _colorIndex))
		{
			Debug.LogError("Car " + _carName + "'s skin " + _skinIndex + "'s color " + _colorIndex + " bought, but already owned!");
		}
		
		Blackboard.Instance.Save();

        new EventTracker.BuySkinAndColorTrackingInfo(_carName, _skinIndex, _colorIndex, latestPurchase, _colorOnly);
	}

	/// <summary>
	/// Same path as buying, including its tracking record and save, but without the error logs.
	/// </summary>
	public void ForceOwnCar(string _carName)
	{
		BuyCarIfNotOwned(_carName);
	}

	/// <summary>
	/// Unlike ForceOwnCar, this and ForceOwnColor do not save, and both require the car to be owned
	/// already.
	/// </summary>
	public void ForceOwnSkin(string _carName, int _skinIndex)
	{
		BuySkinIfNotOwned(_carName, _skinIndex);
	}
	
	public void ForceOwnColor(string _carName, int _skinIndex, int _colorIndex)
	{
		BuyColorIfNotOwned(_carName, _skinIndex, _colorIndex);
	}
	
	/// <summary>
	/// Re-equipping the current car only logs a warning, then still raises onCarChange.
	/// </summary>
	public bool EquipCar(string _carName)
	{
		if (!IsCarOwned(_carName))
		{
			Debug.LogWarning("Tried to equip a car [" + _carName + "] you don't own");
			return false;
		}
		
		if (currentCar == _carName)
		{
			Debug.LogWarning("Tried to equip a car [" + _carName + "] that is already equipped");
		}

		currentCar = _carName;
		carDisplayName = Blackboard.carBuilder.GetDisplayNameByUniqueName(currentCar);
		
		if (onCarChange != null)
		{
			onCarChange(carDisplayName, GetCarValue(currentCar));
		}
		
		return true;
	}
	
	/// <summary>
	/// Does not check ownership. When no car is equipped the writes are ignored. Equal skin and
	/// color leave everything as it was.
	/// </summary>
	public void EquipSkin(int _skinIndex, int _colorIndex = 0)
	{
		if (currentSkinIndex == _skinIndex && currentColorIndex == _colorIndex)
		{
			Debug.LogWarning("Tried to equip the car " + currentCar + "'s skin " + _skinIndex + "-" + _colorIndex + " but is already equipped");
			return;
		}
		
		currentSkinIndex = _skinIndex;
		EquipColor(_colorIndex);
	}

	public void EquipColor(int _colorIndex)
	{	
		currentColorIndex = _colorIndex;
	}
	
	/// <summary>
	/// A null name means the equipped car. A car without entries reports -1 for both, so valid
	/// indexes compare false.
	/// </summary>
	public bool IsCustomizationEquipped(int _skinIndex, int _colorIndex, string _carName = null)
	{
		return GetEquippedSkin(_carName) == _skinIndex && GetEquippedColor(_carName) == _colorIndex;
	}
	
	/// <returns>Returns -1 if not equipped</returns>
	public int GetEquippedSkin(string _carName = null)
	{
		if (_carName == null)
			_carName = currentCar;
		
		if (equippedSkins.ContainsKey(_carName))
			return equippedSkins[_carName];
		
		return -1;
	}
	
	/// <returns>Returns -1 if not equipped</returns>
	public int GetEquippedColor(string _carName = null)
	{
		if (_carName == null)
			_carName = currentCar;
		
		if (equippedColors.ContainsKey(_carName))
			return equippedColors[_carName];
		
		return -1;
	}
	
	/// <summary>
	/// Linear search of the owned list. Ownership checks below build on it: color requires skin,
	/// skin requires car.
	/// </summary>
	public bool IsCarOwned(string _carName)
	{
		return cars.Contains(_carName);
	}
	
	public bool IsSkinOwned(string _carName, int _skinIndex)
	{
		if (!IsCarOwned(_carName))
			return false;

		return carsCustomizations[_carName].ContainsKey(_skinIndex.ToString());
	}
	
	public bool IsColorOwned(string _carName, int _skinIndex, int _colorIndex)
	{
		if (!IsSkinOwned(_carName, _skinIndex))
			return false;
		
		return carsCustomizations[_carName][_skinIndex.ToString()].Contains(_colorIndex);
	}

	/// <summary>
	/// Stores the caller's list itself, so later ConsumeOffer calls remove from that same list.
	/// </summary>
	public void SetNewOffers(List<string> _newOffers)
	{
		availableOffers.Clear();
		availableOffers = _newOffers;
	}
	
	public bool isOfferAvailable (string _id)
	{
		return availableOffers.Contains(_id);
	}
	
	public void ConsumeOffer(string _id)
	{
		availableOffers.Remove(_id);
	}

	private static readonly LatestPurchaseData latestPurchase = new LatestPurchaseData();
	
	/// <summary>
	/// The sign is ignored, so -300 and 300 ask the same question.
	/// </summary>
	public bool HasMoneyEnough(int _quantity, bool _isCash)
	{
		_quantity = Mathf.Abs(_quantity);
		return _isCash ? cash >= _quantity : gold >= _quantity;
	}
	
	/// <summary>
	/// The amount is forced negative, so 300 and -300 both spend 300. When funds are short nothing
	/// changes and latestPurchase keeps its old values.
	/// </summary>
	public bool BuyIfMoneyIsEnough(int _quantity, bool _isCash, float _discount = 0f)
	{
		_quantity = -Math.Abs(_quantity);
		
		if (HasMoneyEnough(_quantity, _isCash))
		{
			ModifyMoney(_quantity, _isCash, _discount);
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Negative amounts spend and positive amounts earn; the balance is clamped at 0, but the spent
	/// total records the full amount. For example, spending 700 with 500 cash leaves 0 cash and
	/// adds 700 to cashSpent. Zero changes nothing, raises no event and leaves latestPurchase as it
	/// was. Returns the new balance. Without _isCash the money is cash.
	/// </summary>
	public int ModifyMoney(int _quantity, bool _isCash = true, float _discount = 0f)
	{
		if (_quantity != 0)
		{
		    int old;
		    int current;
			if (_isCash)
			{
				old = cash;
				// The clamp stops the balance at 0 when a spend exceeds it.
				cash = Mathf.Clamp(cash + _quantity, 0, Int32.MaxValue);
				current = cash;
                if (_quantity < 0)
                {
                    cashSpent += Mathf.Abs(_quantity);
                }
                else
                {
                    cashEarned += _quantity;
                }
			}
			else
			{
				old = gold;
				gold = Mathf.Clamp(gold + _quantity, 0, Int32.MaxValue);
				current = gold;
                if (_quantity < 0)
                {
                    goldSpent += Mathf.Abs(_quantity);
                }
                else
                {
                    goldEarned += _quantity;
                }
			}

			if (onMoneyChange != null)
			{
				// Listeners run before latestPurchase is updated, so a handler reading
				// GetLatestPurchaseData still sees the previous change.
				onMoneyChange(old, current, _isCash, _discount);
			}
			
			latestPurchase.old = old;
			latestPurchase.current = current;
			latestPurchase.isCash = _isCash;
			latestPurchase.discount = _discount;
		}
		
		return _isCash ? cash : gold;
	}
	
	/// <summary>
	/// Returns the shared instance, not a copy.
	/// </summary>
	public static LatestPurchaseData GetLatestPurchaseData()
	{
		return latestPurchase;
	}
	
	/// <summary>
	/// Levels up repeatedly while experience covers the threshold. From level 1 with 0 experience,
	/// adding 45000 goes to level 2 with 25000, then to level 3 with 5000 (threshold 40000). That
	/// fires two onLevelUp events, then onExpEarned with 0.125. Negative amounts lower experience
	/// but never the level.
	/// </summary>
	public void AddExp(int _quantity)
	{
		if (_quantity == 0)
			return;

		totalExperience += _quantity;
		experience += _quantity;
		int expToNextLvl = GetExpToNextLvl();
		
		int levelsUp = 0;
		while (experience >= expToNextLvl)
		{
			levelsUp++;
			level++;
			experience -= expToNextLvl;
			expToNextLvl = GetExpToNextLvl();
			
			if (onLevelUp != null)
			{
				onLevelUp(level - 1, level);
			}
		}
		
		if (onExpEarned != null)
		{
			onExpEarned(GetExpPercent(), level);
		}
	}
	
	public float GetExpPercent()
	{
		return (float)experience / (float)GetExpToNextLvl();
	}
	
	/// <summary>
	/// Level 1 and level 2 both need 20000. Level n needs 20000*(n-1), so level 4 needs 60000.
	/// </summary>
	private int GetExpToNextLvl()
	{
		return level == 1 ? 20000 : 20000 * (level - 1);
	}

	/// <summary>
	/// An iterator method, so nothing happens until the enumerator is run, for example with
	/// StartCoroutine. Fuel changes at once on the first step, and the event waits for the end of
	/// that frame. With maxFuel 10 and fuel 8, adding 5 stores 10 and reports full.
	/// </summary>
	public IEnumerator ModifyFuel(int _addedQuantity)
	{
		// No modifico la cantidad de combustible si el modo Premium está activado.
		if (Blackboard.Instance.premiumMode)
		   yield break;

		if (_addedQuantity != 0)
		{
			fuel = Mathf.Clamp(fuel + _addedQuantity, 0, maxFuel);
			yield return new WaitForEndOfFrame();
			if (onFuelChange != null)
			{
				onFuelChange(fuel, fuel == 0, fuel == maxFuel);
			}
		}
	}
	
	/// <summary>
	/// Adding maxFuel always reaches the cap after clamping.
	/// </summary>
	public IEnumerator RefillFuel()
	{
		return ModifyFuel(maxFuel);
	}
	
	/// <summary>
	/// Not an iterator, so the capacity change and onFuelUpgrade happen at call time, while the
	/// refill waits for the returned enumerator to run. Capacity is set to MAX_FUEL_AMOUNT, not
	/// raised step by step.
	/// </summary>
	public IEnumerator UpgradeFuelTank()
	{
		int oldCapacity = maxFuel;

		maxFuel = Blackboard.MAX_FUEL_AMOUNT;
		
		new EventTracker.IncreaseFuelCapacityTrackingInfo();
		
		if (onFuelUpgrade != null)
		{
			onFuelUpgrade(oldCapacity, maxFuel);
		}
		
		return ModifyFuel(maxFuel);
	}
	
    /// <summary>
    /// Returns 0 with an error log when the campaign was never started.
    /// </summary>
    public int GetNextSeasonMissionLevel (string _campaignId)
	{
		CampaignData campaignData = GetCampaignData(_campaignId);
		
		if (campaignData != null)
		{
			return campaignData.currentSeasonMissionIndex;
		}
		
        Debug.LogError("[ERROR] There is not campaing data and in this moment had to be");
		return 0;
	}

	/// <summary>
	/// The campaign must already exist, since the result of GetCampaignData is used without a null
	/// check.
	/// </summary>
	public void IncreaseSeasonMissionLevel(string _campaignId)
	{
		CampaignData campaignData = GetCampaignData(_campaignId);
		campaignData.currentSeasonMissionIndex++;
	}

	public int GetTotalChallenges(string _campaignId, int _season)
	{
		CampaignData campaignData = GetCampaignData(_campaignId);
        
        if (campaignData.challengesCounter == null)
        {
            campaignData.challengesCounter = new Dictionary<string, int>();
        }
    
        if (!campaignData.challengesCounter.ContainsKey(_season.ToString()))
        {
            return 0;
        }
    
		return campaignData.challengesCounter[_season.ToString()];
	}
    
	/// <summary>
	/// Creates the dictionary and the season key on demand, so the first call for a season stores
	/// 1.
	/// </summary>
	public void IncreseChallengesCounter(string _campaignId, int _season)
	{
		CampaignData campaignData = GetCampaignData(_campaignId);
        
        if (campaignData.challengesCounter == null)
        {
            campaignData.challengesCounter = new Dictionary<string, int>();
        }
    
        if (!campaignData.challengesCounter.ContainsKey(_season.ToString()))
        {
		  campaignData.challengesCounter.Add(_season.ToString(), 0);
        }
        
		campaignData.challengesCounter[_season.ToString()]++;
	}

    /// <summary>
    /// Sets the date only while empty, so the window keeps its first start until GetDailyRace
    /// clears it.
    /// </summary>
    public void SetupDailyRacesDate(string _campaignId)
    {
        CampaignData campaignData = GetCampaignData(_campaignId);

        if (string.IsNullOrEmpty(campaignData.dailyRaceReferenceDate))
            campaignData.dailyRaceReferenceDate = System.DateTime.UtcNow.ToString();
    }

    public void EndDailyRace(string _campaignId, int _dailyRace)
    {
        CampaignData campaignData = GetCampaignData(_campaignId);
        campaignData.currentDailyRaces[_dailyRace].alreadyWon = true;

    }

    /// <summary>
    /// An index at or past the end appends to the end. With Count 1 and index 3 the race lands at
    /// position 1.
    /// </summary>
    public void SaveDailyRace(string _campaignId, DailyRace _newRace, int _index)
    {
        CampaignData campaignData = GetCampaignData(_campaignId);

        if (_index >= campaignData.currentDailyRaces.Count)
            campaignData.currentDailyRaces.Add(_newRace);
        else
            campaignData.currentDailyRaces[_index]= _newRace;
    }

    /// <summary>
    /// Once more than _hoursToRecycle hours have passed since the reference date, all races and the
    /// date are cleared and null is returned. With 24 hours and a date 30 hours old, the list
    /// empties. An unparsable or null date skips the check and returns the stored race.
    /// </summary>
    public DailyRace GetDailyRace(string _campaignId, int _index, int _hoursToRecycle)
    {
        CampaignData campaignData = GetCampaignData(_campaignId);

        if (campaignData.currentDailyRaces == null)
            campaignData.currentDailyRaces = new List<DailyRace>();

        if (_index >= campaignData.currentDailyRaces.Count)
            return null;

        DailyRace newRace = campaignData.currentDailyRaces[_index];

        System.DateTime refereceDate = new System.DateTime();

        if (System.DateTime.TryParse(campaignData.dailyRaceReferenceDate, out refereceDate))
        {
            System.DateTime currentTime = System.DateTime.UtcNow;

            System.TimeSpan timeInterval = currentTime - refereceDate;

            if (timeInterval.TotalHours > _hoursToRecycle)
            {
                campaignData.currentDailyRaces.Clear();
                campaignData.dailyRaceReferenceDate = null;
                newRace = null;
            }
        }

        return newRace;
    }
        

	public int GetLaderLevel(string _campaignId, int _season)
	{
		CampaignData campaignData = GetCampaignData(_campaignId);
        
        if (campaignData.seasonLaderLevels == null)
        {
            campaignData.seasonLaderLevels = new Dictionary<string, int>();
        }
        
        if (!campaignData.seasonLaderLevels.ContainsKey(_season.ToString()))
        {
            return 0;
        }
        
        return campaignData.seasonLaderLevels[_season.ToString()];
	}
    
 	/// <summary>
 	/// Creates the dictionary and the season entry on demand, then counts one more level.
 	/// </summary>
 	public void IncreaseLaderLevel(string _campaignId, int _season)
	{
		CampaignData campaignData = GetCampaignData(_campaignId);
        
        if (campaignData.seasonLaderLevels == null)
        {
            campaignData.seasonLaderLevels = new Dictionary<string, int>();
        }
        
        if (!campaignData.seasonLaderLevels.ContainsKey(_season.ToString()))
        {
            campaignData.seasonLaderLevels.Add(_season.ToString(), 0);
        }
        
		campaignData.seasonLaderLevels[_season.ToString()]++;
	}

	/// <summary>
	/// An unknown campaign reports season 0.
	/// </summary>
	public int GetLatestSeasonUnlocked(string _campaignId)
	{
		CampaignData campaignData = GetCampaignData(_campaignId);

		if(campaignData == null)
			return 0;

		else 
			return campaignData.seasonIndex;

	}
	
	/// <summary>
	/// A duplicate id only logs an error and keeps the existing data.
	/// </summary>
	public void StartNewCampaign(string _campaignId)
	{
		if (campaigns.ContainsKey(_campaignId))
		{
            Debug.LogError("[ERROR] Campaign: " + _campaignId + " already exist!");
			return;
		}
        
		CampaignData campaignData = new CampaignData();
		campaignData.id = _campaignId;
        campaignData.seasonLaderLevels = new Dictionary<string, int>();
        campaignData.currentDailyRaces = new List<DailyRace>();
		
		campaigns.Add(_campaignId, campaignData);
	}
	
	public bool IsCampaignStarted(string _campaignId)
	{
		return GetCampaignData(_campaignId) != null;
	}

	/// <summary>
	/// Moves to the next season and restarts its missions at 0. The campaign must exist.
	/// </summary>
	public void UnlockNextSeason(string _campaignId)
	{
		CampaignData campaignData = GetCampaignData(_campaignId);
		++campaignData.seasonIndex;
		campaignData.currentSeasonMissionIndex = 0;
	}
	
	/// <summary>
	/// Returns null with a warning for an unknown id. Several callers use the result without
	/// checking.
	/// </summary>
	private CampaignData GetCampaignData(string _campaignId)
	{
		CampaignData campaignData = null;
		
		if (!campaigns.ContainsKey(_campaignId))
		{
			Debug.LogWarning("[WARNING] Campaign: " + _campaignId + " not found");
		}
		else
		{
			campaignData = campaigns[_campaignId];
		}
		
		return campaignData;
	}

	/// <summary>
	/// Season 2 with an empty list adds dictionaries for seasons 0, 1 and 2 first. Then the count
	/// for the RaceType name goes from 0 to 1.
	/// </summary>
	public void SaveRaceResult(string _campaignId, int _season, RaceType _type, bool _win)
	{
        CampaignData campaignData = GetCampaignData(_campaignId);

		if (_win)
		{
			if(campaignData.racesWonCounter == null)
			   campaignData.racesWonCounter = new List<Dictionary<string, int>>();

			while(campaignData.racesWonCounter.Count <= _season)
			   campaignData.racesWonCounter.Add(new Dictionary<string, int>());

			if (!campaignData.racesWonCounter[_season].ContainsKey(_type.ToString()))
			{
               campaignData.racesWonCounter[_season].Add(_type.ToString(), 0);
			}

			campaignData.racesWonCounter[_season][_type.ToString()]++;
		}
		else
		{
			if(campaignData.racesLostCounter == null)
				campaignData.racesLostCounter = new List<Dictionary<string, int>>();

			while(campaignData.racesLostCounter.Count <= _season)
				campaignData.racesLostCounter.Add(new Dictionary<string, int>());

			if (!campaignData.racesLostCounter[_season].ContainsKey(_type.ToString()))
			{
				campaignData.racesLostCounter[_season].Add(_type.ToString(), 0);
			}

			campaignData.racesLostCounter[_season][_type.ToString()]++;

		}
	}

    /// <summary>
    /// Uses FacebookManager.instance's name when FB.IsLoggedIn, the OS user name in the editor, and
    /// the localized NAME_DRIVER text otherwise.
    /// </summary>
    public string GetMyName()
    {
		string name = string.Empty;
		
		if (FB.IsLoggedIn)
		{
			name = FacebookManager.instance.GetMyName();
		}
		else if (Application.isEditor)
		{
            name = System.Environment.UserName;
		}
		else
		{
			name = Localization.Get("NAME_DRIVER");
		}
        
        return name;
    }

    /// <summary>
    /// True once any car is equipped. Ownership is not checked here.
    /// </summary>
    private bool IsCurrentValidCar()
    {
        return !string.IsNullOrEmpty(currentCar);
    }
}
