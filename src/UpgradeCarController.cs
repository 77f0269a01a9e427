/*
 * Drives the garage upgrade panel for one car spec. It shows the spec's level step, the car value
 * before and after the upgrade, the cash and gold prices with their delivery times, any running
 * upgrade task with an animated progress bar, and the next campaign race's level and upgrade
 * requirements. Initialize must run first to cache the save game, the next mission and the top
 * tier. Enter then binds the car, builds the localized texts and subscribes to the save game's
 * upgrade events, which Exit removes. SelectUpgradingObj fills the panel through UpdateSpec, and
 * the finish callback reruns UpdateSpec for the shown spec; the prices and waits it caches are
 * what GetPrice and GetWaitingTimeInSeconds return.
 */
using UnityEngine;

public class UpgradeCarController : MonoBehaviour 
{
    [System.Serializable]
    public class SpecObj
	{
	    public CarSpecs.SpecType type;
		public GameObject button;
		public string spriteName;
	    public string description;
        [HideInInspector]
	    public string specName;
        [HideInInspector]
        public string localizedDesc;
	    public Vector2 size;
	}
	
	[SerializeField] private GameObject leftMaxLvlReachedGrp;
	[SerializeField] private GameObject leftNotMaxLvlReachedGrp;
	[SerializeField] private UILabel    objectLbl;
	[SerializeField] private UILabel 	currentLvlLbl;
	[SerializeField] private UILabel 	nextLvlLbl;
	[SerializeField] private UITexture 	objectImg;
	[SerializeField] private GameObject rightMaxLvlReachedGrp;
	[SerializeField] private GameObject rightNotMaxLvlReachedGrp;
    [SerializeField] private GameObject requiredLvlGrp;
    [SerializeField] private GameObject noRequirementsGrp;
    [SerializeField] private GameObject bottomBtnsGrp;
    [SerializeField] private GameObject bottomDeliveryInfoGrp;
    [SerializeField] private GameObject offerInfoGrp;
    [SerializeField] private GameObject freeUpgradeGrp;
    [SerializeField] private UILabel    objectDescLbl;
    [SerializeField] private UILabel    fromToCurrentCarLvlLbl;
    [SerializeField] private UILabel    fromToNextCarLvlLbl;
    [SerializeField] private UILabel    currentCarLvlLbl;
    [SerializeField] private UILabel    requiredLvlLbl;
    [SerializeField] private UILabel    requiredSpecLbl;
    [SerializeField] private UILabel    cashBtnLbl;
    [SerializeField] private UILabel    goldBtnLbl;
    [SerializeField] private UILabel    prevGoldLbl;
    [SerializeField] private UILabel    prevCashLbl;
    [SerializeField] private UILabel    offerLbl;
    [SerializeField] private UILabel    cashDeliveryLbl;
    [SerializeField] private UILabel    goldDeliveryLbl;
    [SerializeField] private UILabel    realDeliveryLbl;
    [SerializeField] private UILabel    maxTierReachedLbl;
    [SerializeField] private UISprite   requiredSkullSp;
    [SerializeField] private UISprite   cashDeliveryChronoSp;
    [SerializeField] private UISprite   goldDeliveryChronoSp;
    [SerializeField] private UISprite   deliveryTimeBarSp;
    public UILabel upgradeNowPriceLbl;
    public GameObject cashBtn;
    public GameObject goldBtn;
    public GameObject upgradeNowBtn;
    public GameObject freeUpgradeBtn;
    public GameObject upgradeTierBtn;
    public GameObject reduceTimeBtn;

    /// <summary>
    /// Used for met/unmet requirements and for delivery times; Awake also turns them into hex
    /// strings for inline label markup.
    /// </summary>
    public Color greenCol = Color.green;
    public Color redCol   = Color.red;

    public SpecObj[] specObjs;

    private CarSpecs.SpecType  currentSpecType;
    private DRSaveGame          saveGame;
    private CampaignManager.SeasonMission missionInfo;
    /// <summary>
    /// Set by UpdateSpec only when it reaches the price step, already discounted. On the
    /// delivery-task or free-ticket early returns they keep the values of the last spec priced.
    /// </summary>
    private int                 cashPrice;
    private int                 goldPrice;
    private int                 cashWait;
    private int                 goldWait;
    /// <summary>
    /// Offer percentage last passed to UpdateSpec; -1 or any value of 0 or less means no offer.
    /// </summary>
    [HideInInspector] public float discount;
    /// <summary>
    /// First active task for this car and the shown spec, or null. The progress tween, its label
    /// update and VideoOk all read it.
    /// </summary>
    private Task<TaskTypes>     currentTask;
    private int                 requiredLvlForRace;
    private int                 requiredSpecLvlForRace;
    private string              requiredSpecForRace;
    private CarBuilder.GarageCar car;
    private string      deliverInStr;
    private string      requiredSpecStr;
    private string      requiredSpecLvlStr;
    private string      greenHex;
    private string      redHex;
    private int         maxTier;

    private bool hasFreeTicket
    {
        get { return saveGame.freeUpgrades > 0; }
    }

    private bool isMaxTier
    {
        get { return maxTier == saveGame.GetCarTier(); }
    }

    private void Awake()
    {
        greenHex = Blackboard.RGBtoHEX(greenCol);
        redHex = Blackboard.RGBtoHEX(redCol);
    }

    public void Initialize()
    {
        saveGame = Blackboard.saveGame;
        // Null once every season is completed; Enter then treats the race as having no
        // requirements.
        missionInfo = Blackboard.campaignManager.AllSeasonsCompleted() ? null : Blackboard.campaignManager.GetNextMissionRace();
        // Half the count of Tiers names, floored, minus one: 8 names give 3 and 7 names give 2.
        maxTier = Mathf.FloorToInt(System.Enum.GetNames(typeof(Tiers)).Length * 0.5f) - 1;
        currentTask = null;
    }

    public void Enter(CarBuilder.GarageCar _car)
    {
        car = _car;
        foreach (SpecObj obj in specObjs)
        {
            // Spec names are looked up under "_" plus the enum name, for example "_ENGINE".
            obj.specName = Localization.Get("_" + obj.type);
			obj.localizedDesc = Localization.Get(obj.description);
        }
        deliverInStr = Localization.Get("_deliveryTime");

        // -1 and the empty string mark "no requirement" until a mission supplies values.
        requiredLvlForRace = -1;
        requiredSpecLvlForRace = -1;
        requiredSpecForRace = string.Empty;
        bool raceReqBool1 = false;
        bool raceReqBool2 = false;
        if (missionInfo != null)
        {
            //Required level for a race
            requiredLvlForRace = missionInfo.enemyLevel;
            raceReqBool1 = true;

            if (missionInfo.raceCondition == CampaignManager.RaceConditions.UPGRADE)
            {
                requiredSpecForRace = missionInfo.conditionDetail;
                requiredSpecLvlForRace = missionInfo.conditonValue;
                raceReqBool2 = true;
            }
        }
        bool raceReqBool = raceReqBool1 || raceReqBool2;
        noRequirementsGrp.SetActive(!raceReqBool);
        requiredLvlGrp.SetActive(raceReqBool1);
        requiredSpecLbl.gameObject.SetActive(raceReqBool2);
        // The grid is repositioned so that hiding one of the requirement rows closes the gap.
        requiredLvlGrp.transform.parent.GetComponent<UIGrid>().Reposition();
        if (raceReqBool1)
        {
            requiredLvlLbl.text = requiredLvlForRace.ToString();
        }
        if (raceReqBool2)
        {
			requiredSpecStr = Localization.Get("_requiredUpgrade") + " ";
			// The trailing "[-]" closes the colour markup that UpdateCarLevelAndSpec inserts
			// between requiredSpecStr and this string.
			requiredSpecLvlStr = Localization.Get("_" + requiredSpecForRace) + " " + Localization.Get("_LEVEL") + " " + requiredSpecLvlForRace + "[-]";
        }

        // Must come after the requirement rows are activated, because UpdateCarLevelAndSpec only
        // recolours rows that are active.
        UpdateCarLevelAndSpec(saveGame.GetCarValue());

        //Register events
        saveGame.onCarUpgradeStart += OnCarUpgradeStart;
        saveGame.onCarUpgradeFinished += OnCarUpgradeFinished;
    }

    public void Exit()
    {
        // Stops the progress-bar tween so its OnUpdate no longer writes the label after the panel
        // is left.
        Holoville.HOTween.HOTween.Kill(deliveryTimeBarSp);
        
        //Unregister events
        saveGame.onCarUpgradeStart -= OnCarUpgradeStart;
        saveGame.onCarUpgradeFinished -= OnCarUpgradeFinished;
    }

    public void SelectUpgradingObj(CarSpecs.SpecType _spec, float _discount = -1f)
    {
        currentSpecType = _spec;
        SpecObj specObj = GetSpecObj(currentSpecType);
        int specLvl = saveGame.GetSpecsLevels()[currentSpecType.ToString()];
        // Level 5 is treated as the spec's maximum; the max layout itself is shown later by
        // UpdateSpec, so only the not-max layout is switched here.
        bool maxLvlReached = specLvl == 5;

        if (!maxLvlReached)
        {
            SpecMaxLevelReachedToggle(maxLvlReached);
        }
        
        objectLbl.text      = specObj.specName;
        // Images are loaded by sprite name from the "Car Specs" folder under Resources.
        objectImg.mainTexture = (Resources.Load("Car Specs/" + specObj.spriteName) as Texture);
        objectImg.width     = (int)specObj.size.x;
        objectImg.height    = (int)specObj.size.y;
		objectDescLbl.text = specObj.localizedDesc;

        UpdateSpec(_spec, specLvl, maxLvlReached, _discount);
    }

    private void UpdateSpec(CarSpecs.SpecType _spec, int _specLvl, bool _maxLvlReached, float _discount = -1f)
    {
        discount = _discount;
        // The tier counts as locked while the car's tier is below the last season available; in
        // that case, or at max level, the tier prompt replaces the prices.
        bool tierNotUnlocked = saveGame.GetCarTier() < Blackboard.campaignManager.GetLastSeasonAvailable();
        if (_maxLvlReached || tierNotUnlocked)
        {
            SpecMaxLevelReachedToggle(true);
            UpgradeTier(tierNotUnlocked, _maxLvlReached);
            return;
        }
        
        //Update different car specs lvl
        UpdateCarNextSpecLevel(_maxLvlReached, _spec, _specLvl);

        //If the car already has a task toggle delivery time, otherwise toggle upgrades and done
        currentTask = TaskManager<TaskTypes>.Instance.GetFirstActiveTask(car, GetTaskType(_spec));
        // While a task runs, the delivery progress is shown and prices are left untouched; with a
        // free ticket the free-upgrade group is shown instead of the buy buttons.
        if (DeliveryTimeToggle()) return;
        if (hasFreeTicket) return;
		
		bool offer = _discount > 0;

        CarSpecs.UpgradingSpec upgradingSpec = car.specs.GetSpec(currentSpecType);
		// Prices and waits are always for the level after the current one, e.g. level 2 prices
		// level 3.
		int lvlToUpgrade = _specLvl + 1;

        if (Input.GetKeyDown(KeyCode.K))
        {
            upgradingSpec.SetWaitingTime(true, lvlToUpgrade);
        }
        
        cashPrice     = upgradingSpec.GetSpecPrice(true, lvlToUpgrade);
        goldPrice     = upgradingSpec.GetSpecPrice(false, lvlToUpgrade);
		cashWait      = upgradingSpec.GetWaitingTime(true, lvlToUpgrade);
		goldWait      = upgradingSpec.GetWaitingTime(false, lvlToUpgrade);

        MainMenu.Instance.PlayAlphaTween(offerInfoGrp, offer, true);

		if (offer)
		{
            // The offer label and the struck prices show the undiscounted numbers before the
            // multiplier is applied.
            offerLbl.text = "-" + _discount + "%";
            prevCashLbl.text = cashPrice.ToString("n0");
            prevGoldLbl.text = goldPrice.ToString("n0");
            // The percentage becomes a multiplier: an offer of 20 gives 0.8, so 1,250 cash becomes
            // 1,000.
            _discount = (100f - _discount) * 0.01f;
			cashPrice = Mathf.RoundToInt(cashPrice * _discount);
			goldPrice = Mathf.RoundToInt(goldPrice * _discount);
		}
		cashBtnLbl.text     = cashPrice.ToString("n0");
		cashDeliveryLbl.text = GetFormattedTime(cashWait);
        // Must follow the text assignment, since SetDeliveryColor detects "_NOW" by reading the
        // label text.
        SetDeliveryColor(cashDeliveryLbl, cashDeliveryChronoSp);

		goldBtnLbl.text     = goldPrice.ToString("n0");
        goldDeliveryLbl.text = GetFormattedTime(goldWait);
        SetDeliveryColor(goldDeliveryLbl, goldDeliveryChronoSp);
    }

    /// <summary>
    /// Needs a non-null currentTask, as when DeliveryTimeToggle last showed the delivery info; the
    /// change is saved at once and reported to analytics.
    /// </summary>
    public void VideoOk()
    {
        currentTask.SplitTimeProgress();
        Blackboard.Instance.Save();
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("VideoCompleted:UpgradeWaitTime");
    }

    /// <summary>
    /// Shows exactly one of three bottom states: delivery info when a task runs, the free-upgrade
    /// group when there is no task but a ticket, otherwise the buy buttons. Any old tween is killed
    /// before a new one starts, so two tweens never drive the bar. The bar fills linearly from the
    /// current progress to 1 over the remaining seconds. Returns true when a task exists.
    /// </summary>
    private bool DeliveryTimeToggle()
    {
        bool hasTask = (currentTask != null);
        MainMenu.Instance.PlayAlphaTween(freeUpgradeGrp, !hasTask && hasFreeTicket, true);
        MainMenu.Instance.PlayAlphaTween(bottomBtnsGrp, !hasTask && !hasFreeTicket, true);
        MainMenu.Instance.PlayAlphaTween(bottomDeliveryInfoGrp, hasTask, true);
        
        Holoville.HOTween.HOTween.Kill(deliveryTimeBarSp);

        if (hasTask)
        {
            deliveryTimeBarSp.fillAmount = currentTask.GetProgress();
            Holoville.HOTween.HOTween.To(deliveryTimeBarSp, (float)currentTask.GetRemainingSeconds(), new Holoville.HOTween.TweenParms()
                                     .Prop("fillAmount", 1f).OnUpdate(UpdateWaitingTime).Ease(Holoville.HOTween.EaseType.Linear));

            return true;
        }
        return false;
    }

    private void UpdateWaitingTime()
    {
        // Called on every tween update; "[b]" and "[-]" are label markup around the remaining
        // time.
        realDeliveryLbl.text = deliverInStr + " : [b]" + currentTask.GetAutoFormatedDate() + "[-]";
    }

    //Callbacks
    private void OnCarUpgradeStart(string _carName, CarSpecs.SpecType _spec, int _deliveryTime)
    {
        //Refresh to toggle delivery time
        if (_carName == saveGame.currentCar)
        {
            // Refreshes only for the current car and the spec on screen, looking the task up again
            // because a new one has just started.
            if (currentSpecType == _spec)
            {
                currentTask = TaskManager<TaskTypes>.Instance.GetFirstActiveTask(car, GetTaskType(currentSpecType));
                DeliveryTimeToggle();
            }
        }
    }

    private void OnCarUpgradeFinished(string _carName, CarSpecs.SpecType _spec, int _specLvl, int _carLevel)
    {
        // Events for other cars are ignored entirely.
        if (_carName != saveGame.currentCar) return;

        bool maxLvlReached = _specLvl == 5;
        // The spec button light goes from NONE to WHITE unless the spec has just reached level 5.
        LowerButton.LowerLight newLight = maxLvlReached ? LowerButton.LowerLight.NONE : LowerButton.LowerLight.WHITE;
        GetSpecObj(_spec).button.GetComponent<LowerButton>().ChangeOnOffColor(LowerButton.LowerLight.NONE, newLight);
        UpdateCarLevelAndSpec(_carLevel);
        //Refresh if it is in the current SpecObj
        if (currentSpecType == _spec)
        {
            // No discount is passed, so it falls back to -1 and the offer group is hidden after a
            // finished upgrade.
            UpdateSpec(_spec, _specLvl, maxLvlReached);
        }
    }

    /// <summary>
    /// Writes the current and next level and the car value the save game reports for after this
    /// spec's upgrade.
    /// </summary>
    private void UpdateCarNextSpecLevel(bool _specMaxLvlReached, CarSpecs.SpecType _type, int _specLevel)
    {
        if (_specMaxLvlReached)
        {
            SpecMaxLevelReachedToggle(true);
        }
        else
        {
            currentLvlLbl.text = _specLevel.ToString();
            nextLvlLbl.text = (_specLevel + 1).ToString();
            fromToNextCarLvlLbl.text = saveGame.GetUpgradedSpecCarValue(_type).ToString();
        }
    }

    /// <summary>
    /// Cross-fades the left and right not-max/max groups and the max-tier label together.
    /// </summary>
    private void SpecMaxLevelReachedToggle(bool _specMaxLvlReached)
    {
        MainMenu.Instance.PlayAlphaTween(leftNotMaxLvlReachedGrp, !_specMaxLvlReached, true);
        MainMenu.Instance.PlayAlphaTween(leftMaxLvlReachedGrp, _specMaxLvlReached, true);

        MainMenu.Instance.PlayAlphaTween(rightNotMaxLvlReachedGrp, !_specMaxLvlReached, true);
        MainMenu.Instance.PlayAlphaTween(rightMaxLvlReachedGrp, _specMaxLvlReached, true);

        MainMenu.Instance.PlayAlphaTween(maxTierReachedLbl, _specMaxLvlReached, true);
    }

    /// <summary>
    /// The tier button shows only when the tier is locked and the car is below maxTier. A locked
    /// tier also hides the left groups and the max label that SpecMaxLevelReachedToggle just
    /// showed.
    /// </summary>
    private void UpgradeTier(bool _tierUpgrade, bool _specMaxLvlReached)
    {
        MainMenu.Instance.PlayAlphaTween(upgradeTierBtn, _tierUpgrade && !isMaxTier, true);

        if (_tierUpgrade)
        {
            MainMenu.Instance.PlayAlphaTween(maxTierReachedLbl, false, true);
            MainMenu.Instance.PlayAlphaTween(leftNotMaxLvlReachedGrp, false, true);
            MainMenu.Instance.PlayAlphaTween(leftMaxLvlReachedGrp, false, true);
        }
    }

    public void UpdateCarLevelAndSpec(int _carLevel)
    {
        currentCarLvlLbl.text = _carLevel.ToString();
        fromToCurrentCarLvlLbl.text = _carLevel.ToString();

        if (requiredLvlGrp.activeSelf)
        {
            // Green when the car level meets the race level, e.g. 15 against 15; red for 12
            // against 15. Colours are only assigned when they change.
            Color raceReqCol = _carLevel >= requiredLvlForRace ? greenCol : redCol;
            if (raceReqCol != requiredLvlLbl.color)
            {
                requiredLvlLbl.color    = raceReqCol;
                requiredSkullSp.color   = raceReqCol;
            }
        }
        if (requiredSpecLbl.gameObject.activeSelf)
        {
            // The spec requirement line is rebuilt each call with the green or red colour string
            // from the campaign check.
            string specColor = Blackboard.campaignManager.PlayerMeetsRaceSpecialConditions(missionInfo) ? greenHex : redHex;
            requiredSpecLbl.text = requiredSpecStr + specColor + requiredSpecLvlStr;
        }
    }
	
    /// <summary>
    /// Formats as minutes:seconds without capping the minutes: 125 gives "02:05" and 3,700 gives
    /// "61:40". Zero or less returns the "_NOW" key, which SetDeliveryColor localizes.
    /// </summary>
    private string GetFormattedTime(int _seconds)
    {
		if (_seconds <= 0) 
		{return "_NOW";}
		return Mathf.FloorToInt(_seconds / 60).ToString("00") + ":" + Mathf.FloorToInt(_seconds % 60).ToString("00");
    }

    private void SetDeliveryColor(UILabel _lbl, UISprite _sp)
    {
        Color col = redCol;
        // Only the "_NOW" text is localized and turned green; any real wait stays red.
        if (_lbl.text == "_NOW") 
        {
            _lbl.text = Localization.Get(_lbl.text);
            col = greenCol;
        }
        _lbl.color = col;
        _sp.color = col;
    }

    /// <summary>
    /// Returns the first entry whose type matches. A missing type logs an error and falls back to
    /// the first entry, so an empty array throws here.
    /// </summary>
    private SpecObj GetSpecObj(CarSpecs.SpecType _type)
    {
        foreach (SpecObj obj in specObjs)
        {
            if (obj.type == _type)
            {
                return obj;
            }
        }
        Debug.LogError("SpecObj '" + _type + "' doesn't exist. Returning the first one");
        return specObjs[0];
    }

    /// <summary>
    /// Maps each spec type to the task type with the same name; anything unmatched logs an error
    /// and yields ENGINE.
    /// </summary>
    public TaskTypes GetTaskType(CarSpecs.SpecType _spec)
    {
        switch (_spec)
        {
            case CarSpecs.SpecType.ARMOR:           return TaskTypes.ARMOR;
            case CarSpecs.SpecType.CHASSIS:         return TaskTypes.CHASSIS;
            case CarSpecs.SpecType.ENGINE:          return TaskTypes.ENGINE;
            case CarSpecs.SpecType.PRIMARY_WEAPON:  return TaskTypes.PRIMARY_WEAPON;
            case CarSpecs.SpecType.SECONDARY_WEAPON: return TaskTypes.SECONDARY_WEAPON;
            case CarSpecs.SpecType.SUSPENSION:      return TaskTypes.SUSPENSION;
            case CarSpecs.SpecType.WHEELS:          return TaskTypes.WHEELS;
        }
        Debug.LogError("Car doesn't have a TaskType '" + _spec + "'! Returning ENGINE");
        return TaskTypes.ENGINE;
    }

    /// <summary>
    /// Returns the cached, discounted price from the last UpdateSpec that reached the price step.
    /// </summary>
    public int GetPrice(bool _isCash)
    {
        return _isCash ? cashPrice : goldPrice;
    }

    public int GetWaitingTimeInSeconds(bool _isCash)
    {
		return _isCash ? cashWait : goldWait;
    }
}
