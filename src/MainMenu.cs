/*
 * Runs the garage menu scene. Awake sets up the Blackboard singletons, audio and campaign
 * selection, then builds the player car and spawns the copilot after it, with only the garage
 * scene active. Start measures the NGUI root to place the top and bottom bars, creates an FSM over
 * eleven nested state classes, and hooks the bar buttons and save-game events. Each state holds
 * the menu as myOwner and works through shared helpers: PlayAlphaTween and PlayPositionTween show
 * and hide widgets, EnableTouches blocks input, ShowPopup and ClosePopup manage the shared
 * fadePanel, ShowScene swaps scenes behind a fade, and BuildCar builds car models. Update maps the
 * Escape key onto back, shop-close and exit actions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class MainMenu : MonoBehaviour
{
	
	/// <summary>
	/// Assigned in Awake; a later MainMenu replaces it.
	/// </summary>
	public static MainMenu Instance = null;
	
	// SCREEN BOUNDS SIZE IN WORLD WORLD
	private float SCREEN_TOP;
	/// <summary>
	/// Filled in Start together with the other three edges. Each edge is half the NGUI root extent
	/// plus one unit, and bottom and left are the negatives of top and right. UpgradeCarState,
	/// CustomizeCarState, SelectCopilotState and MapState read these values in Init to place their
	/// hidden windows just past an edge.
	/// </summary>
	private float SCREEN_BOTTOM;
	private float SCREEN_LEFT;
	private float SCREEN_RIGHT;
	
	/// <summary>
	/// The first three are scene roots. After Awake activates garageScene, ShowScene keeps one of
	/// them active at a time.
	/// </summary>
	public GameObject garageScene,
						bossScene,
						mapScene,
						highlight;
	public GameObject colorHighlights;	// To contain the highlights for every existent color.
	/// <summary>
	/// The scene root that is active now. ShowScene compares against it and does nothing, callbacks
	/// included, when asked for the same scene.
	/// </summary>
	private GameObject currentScene;
	
	// Bar reference.
	public UIWidget lowerBar;
	
	// Buttons grp reference.
	public UIWidget backBtn;
	
    /// <summary>
    /// Same object as Blackboard.saveGame, copied in Awake right after the Blackboard is
    /// initialized.
    /// </summary>
    [UnityEngine.HideInInspector]
	public DRSaveGame saveGame;
	/// <summary>
	/// Dimming overlay shared by every popup and by the shop. ShowPopup and ShowShopPopup add their
	/// window's Close to its onClick, and ClosePopup assigns null to onClick, which drops all of
	/// those handlers at once.
	/// </summary>
	public GameObject fadePanel;
	/// <summary>
	/// Full-screen fade that ShowScene uses to cover the scene swap.
	/// </summary>
	public GameObject lastFadePanel;    
	/// <summary>
	/// Full-screen tap catcher that each state switches on or off on entry. While it is active,
	/// HomeState uses a tap on it to open the photo state, PhotoState to go back home, and
	/// SelectCarState to close an open detail tab.
	/// </summary>
	public GameObject lastTouchPanel;

	//SAVEGAME BUTTONS
	public GameObject panelDialogWindow;
	/// <summary>
	/// Tutorial hint, toggled by SelectCarState.Update during BUY_UI_BLOCK and by
	/// CustomizeCarState.OnColorTouch during BUY_COLOR.
	/// </summary>
	public GameObject tutorialTapHere;
	public GameObject uniqueReward;
	public InfoPopupExt infoPopUpExt;
	
	/// <summary>
	/// Also the length of the level-up fade in HandleOnLevelUp.
	/// </summary>
	private const float ANIMATION_TIME = 1.0f;	// Some animations use this time.
	/// <summary>
	/// The default recovery in EnableTouches, 0.505 s, is this value plus 5 ms, so input comes back
	/// just after a default fade ends.
	/// </summary>
	public const float HALF_ANIM_TIME = 0.5f;	//Animation time / 2 for some animations that need that time. Also the fadePanel
	
	/// <summary>
	/// Assigned to the "_Cube" texture of the first renderer of every car that BuildCar creates.
	/// </summary>
	public Cubemap garageCube;
	/// <summary>
	/// Anchors for the models. BuildCar creates cars under playerCarParent and moves boss cars to
	/// bossCarParent, and SpawnCopilot parents the copilot to copilotParent.
	/// GetMenuCarConfiguration reads child 0 of playerCarParent, so only one car may sit there.
	/// </summary>
	[SerializeField]
	private Transform playerCarParent, bossCarParent, copilotParent;

	/// <summary>
	/// While disableTouchPanel is active it blocks input (see EnableTouches). Update also refuses
	/// the Escape-to-back path while it is up.
	/// </summary>
	[SerializeField]
	private UIWidget upperBar, disableTouchPanel, profileBtn, optsBtn, fuelBtn, shopBtn, achievementBtn;
	/// <summary>
	/// The profile, options and achievement buttons and the back button are kept mutually
	/// exclusive: each setter applies its own change, then flips the other property when both
	/// match. Example: with the profile buttons shown, setting ShowBackBtn = true activates backBtn
	/// and finds both true. It then sets ShowProfileOptsBtns = false, which hides the three
	/// buttons, sees true != false and stops, so the mutual calls end after one round.
	/// </summary>
	public bool ShowProfileOptsBtns
	{
		get { return optsBtn.gameObject.activeSelf; }
		set {
			// Reads the current state through the getter, so SetActive runs only on a real change.
			if(ShowProfileOptsBtns != value) {
				profileBtn.gameObject.SetActive(value);
				optsBtn.gameObject.SetActive(value);
				achievementBtn.gameObject.SetActive(value);
			}
			if(ShowBackBtn == ShowProfileOptsBtns) ShowBackBtn = !ShowProfileOptsBtns;
		}
	}
	public bool ShowBackBtn
	{
		get { return backBtn.gameObject.activeSelf; }
		set {
			if(ShowBackBtn != value) {
				backBtn.gameObject.SetActive(value);
			}
			if(ShowProfileOptsBtns == ShowBackBtn) ShowProfileOptsBtns = !ShowBackBtn;
		}
	}
	/// <summary>
	/// Several of these are cast to concrete popup classes where used: FuelPopup, DailyRewardPopup,
	/// LevelUpPopup, UpgradeTierPopup, InfoPopup, BuyUsingOtherMoneyPopup and CarTierInfoPopUp.
	/// Each field must therefore hold that subclass; an 'as' cast to the wrong type yields null and
	/// the call that follows throws.
	/// </summary>
	public DRWindow levelUpPopup,
					fuelPopup,
					optionsPopup,
					workInProgressPopup,
					dailyRewardPopup,
					upgradeTierPopup,
					infoPopup,
					buyUsingOtherMoneyPopup,
					carTierInfoPopUp,
		            facebookReminder,
		            exitApp;

	[SerializeField]
	private AudioClip menuSong;
	
	/// <summary>
	/// Cached in Awake from components on the Blackboard object; the nested states reach them
	/// through myOwner.
	/// </summary>
	private CarBuilder carBuilder;
	private CopilotManager copilotMngr;
	private MenuCameraController camController;
	private GameObject playerCarObj, 
						bossCarObj, 
						copilotObj;
	private CampaignManager campaignManager;
	
	/// <summary>
	/// NGUI camera: the target of WorldToHudposition and the second camera passed to
	/// UITransformFollower.Setup.
	/// </summary>
	[SerializeField] private Camera hudCamera;
	
	#region HSM - Properties
	/// <summary>
	/// Created in Start. The state fields below are serialized objects configured in the inspector
	/// and registered with the FSM in Start; each state fetches this menu as its owner in Init.
	/// </summary>
	public FSM 		Fsm;
	public HomeState 		homeState;
	public PhotoState 		photoState;
	public ProfileState		profileState;
	public SelectCarState 	selectCarState;
	public UpgradeCarState 	upgradeCarState;
	public CustomizeCarState customizeCarState;
	public SelectCopilotState 	selectCopilotState;
	public MapState 		mapState;
	public BossShowState 	bossState;
	public CarBoughtState 	carBoughtState;
	public LoadLevelState 	loadLevelState;
	#endregion

	#region Mono Funcitons

	/// <summary>
	/// Order matters here. The Blackboard must be initialized before saveGame is read and before
	/// its components and settings are used, and audio sources are prepared before the music plays.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		// Initialize all singletons
		Blackboard.Instance.Initialize();
		saveGame = Blackboard.saveGame;
		SoundManager.Instance.PrepareAudioSources();
		MusicManager.Instance.Play(menuSong);
		MusicManager.Instance.defaultVolume = 0.1f;
		// Resets the global time scale to the Blackboard default, whatever the previous scene
		// left.
		Time.timeScale = Blackboard.Instance.defaultTimeScale;
		Blackboard.Instance.SetMusic(saveGame.music, true);
		Blackboard.Instance.SetSound(saveGame.sound, true);

		carBuilder = Blackboard.Instance.GetComponent<CarBuilder>();
		copilotMngr = Blackboard.Instance.GetComponent<CopilotManager>();
		campaignManager = Blackboard.Instance.GetComponent<CampaignManager>();
		// The first campaign is selected, then the season becomes the latest one the save game has
		// unlocked in that campaign.
		if (campaignManager != null)
			campaignManager.SelectCampaign(campaignManager.campaigns[0]);
		
		campaignManager.SelectSeason(
			saveGame.GetLatestSeasonUnlocked(campaignManager.SelectedCampaign.id));
		
		// GetComponentInParent checks the main camera's own object first and then its parents.
		camController = Camera.main.GetComponentInParent<MenuCameraController>();

		// SpawnCopilot is passed as the success callback, so the copilot appears only after a
		// player car was built; if CreateCar yields no object, neither happens.
		StartCoroutine(BuildCar(	new System.Action(SpawnCopilot) ));

		// Starts in the garage with the other scenes and the overlays off; ShowScene relies on
		// currentScene matching the active root.
		currentScene = garageScene;
		garageScene.SetActive(true);
		bossScene.SetActive(false);
		mapScene.SetActive(false);
		panelDialogWindow.SetActive(false);
		fadePanel.SetActive(false);
		disableTouchPanel.gameObject.SetActive(false);		
	}

	/// <summary>
	/// Runs after Awake. The screen bounds must be set here before any state's Init reads them.
	/// </summary>
	private void Start()
	{
		// Lets timed tasks run again; MapState.GoToRace freezes them before loading a race.
		Blackboard.Instance.TasksFreezeToggle(false);
		
		// SCREEN BOUNDS SIZE TO PUT THE BARS OUT OF SCREEN!
		Vector2 ROOT_SIZE = NGUITools.GetRootSize(NGUITools.GetRoot(gameObject).GetComponent<UIRoot>());
		// Example: a 1280 x 720 root gives SCREEN_RIGHT 641, SCREEN_LEFT -641, SCREEN_TOP 361 and
		// SCREEN_BOTTOM -361, one unit beyond each edge.
		SCREEN_RIGHT = ROOT_SIZE.x * 0.5f + 1.0f;
		SCREEN_LEFT = -SCREEN_RIGHT;
		SCREEN_TOP = ROOT_SIZE.y * 0.5f + 1.0f;
		SCREEN_BOTTOM = -SCREEN_TOP;

		// Put the window Position and the window hidding position.
		upperBar.gameObject.AddComponent<HOTweenPosition>().Setup(
			new Vector3(0.0f, SCREEN_TOP - (upperBar.height * 0.5f), 0.0f),
			new Vector3(0.0f, SCREEN_TOP + (upperBar.height * 0.6f), 0.0f), EaseType.EaseOutBounce, ANIMATION_TIME);
		// Both bars get a HOTweenPosition with a resting position and a hidden position, which
		// PlayPositionTween drives later. With SCREEN_BOTTOM -361 and a 100-unit bar, the lower
		// bar rests at -311, flush with the bottom edge, and hides at -441. The upper bar above
		// uses 0.6 of its height, so with SCREEN_TOP 361 it rests at 311 and hides at 421.
		lowerBar.gameObject.AddComponent<HOTweenPosition>().Setup(
			new Vector3(0.0f, SCREEN_BOTTOM + (lowerBar.height * 0.5f), 0.0f),
			new Vector3(0.0f, SCREEN_BOTTOM - (lowerBar.height * 0.8f), 0.0f), EaseType.EaseOutBounce, ANIMATION_TIME);
		
		// Create the FSM.
		Fsm = FSM.CreateFSM(this);
		// Each transition stores the new state's name in Blackboard.applicationPlace through
		// HandleOnStateChange.
		Fsm.OnStateChange += HandleOnStateChange;
		// Eleven states are registered, including ProfileState, which adds nothing to the base
		// class.
		Fsm.AddFSMState(	homeState, photoState, profileState, selectCarState, upgradeCarState, 
							customizeCarState, selectCopilotState, mapState, bossState, carBoughtState, 
							loadLevelState);
		
		// Attach touch listener.
		UIEventListener.Get(backBtn.gameObject).onClick += OnBackTouch;
		// Each button and save-game subscription made here is removed in OnDestroy, so every +=
		// must keep a matching -= there.
		UIEventListener.Get(optsBtn.gameObject).onClick += OnOptionsTouch;
		UIEventListener.Get(fuelBtn.gameObject).onClick += OnFuelTouch;
		UIEventListener.Get(shopBtn.gameObject).onClick += ShowShopPopupButton;
		Blackboard.saveGame.onLevelUp += HandleOnLevelUp;
		saveGame.onCopilotContractEnded += OnCopilotContractEnded;
		(fuelPopup as FuelPopup).showShopSinceMoneyIsntEnough += ShowShopPopupButtonFromFuel;
		
		// Initialized before CheckDailyReward and the post-mission check, both of which read the
		// tutorial stage.
		TutorialManager.Instance.Initialize();
		//Enter Menu
		CheckDailyReward();
		// A post-mission dialog plays only when the last played race is a season mission and is
		// the same object as the last won race. A mission with an empty postMissionDialog shows
		// nothing.
		if (CampaignManager.LatestPlayedRace != null)
			if (CampaignManager.LatestPlayedRace.raceType == RaceType.SeasonMission
				&& CampaignManager.LatestPlayedRace == CampaignManager.LatestWonRace)
		{
			SeasonMissionRace _mission = (CampaignManager.LatestPlayedRace as SeasonMissionRace);
			if (!string.IsNullOrEmpty(_mission.missionInfo.postMissionDialog))
			{
				panelDialogWindow.SetActive(true);
				// Dialog boxes from an earlier dialog are removed before a new dialog starts, so
				// they don't stay on screen.
				panelDialogWindow.transform.FindChild("DialogWindow").GetComponent<ManagerDialogWindow>().RemoveInstantiatedBoxDialogs();
				// Subscribed before StartDialog so the completion cannot be missed;
				// HandleOnDialogCompletes unsubscribes itself.
				DialogManager.Instance.OnDialogCompleted += HandleOnDialogCompletes;
				DialogManager.Instance.StartDialog(_mission.missionInfo.postMissionDialog);
			}
		}
	}

	void HandleOnVideoWatched(double _coinsDelta)
	{
		
	}

	/// <summary>
	/// Keeps Blackboard.applicationPlace naming the active menu state.
	/// </summary>
	void HandleOnStateChange(FSM.FSMState _oldState, FSM.FSMState _newState)
	{
		Blackboard.applicationPlace = _newState.ToString();
	}
	
	/// <summary>
	/// Opens the daily reward popup if available.
	/// </summary>
	public void CheckDailyReward()
	{
		// Stages are compared by their int values, so enum order defines "after the tutorial
		// step". The daily reward waits until CHECKRACE6 is passed.
		if((dailyRewardPopup as DailyRewardPopup).CheckAvailability() &&
           (int)TutorialManager.Instance.activeStage > (int)TutorialManager.Stages.CHECKRACE6) 
			ShowPopup(dailyRewardPopup);
	}

	/// <summary>
	/// Shows the Facebook reminder once the tutorial is past CHECKRACE6 and enough seconds have
	/// passed since the last reminder. The timestamp is saved before the popup opens. With a
	/// threshold of 86400, for instance, the reminder appears at most once a day, however often
	/// HomeState calls this.
	/// </summary>
	public void CheckFacebookReminder()
	{
		double _time = 0.0;
		_time = (System.DateTime.Now - saveGame.timeLastFacebookReminder).TotalSeconds;
		if ((int)TutorialManager.Instance.activeStage > (int)TutorialManager.Stages.CHECKRACE6 &&
		   _time >=GameInitializer.Instance.GetGVD().secondsToRemindFacebook)
		{
			saveGame.timeLastFacebookReminder = System.DateTime.Now;
			ShowPopup(facebookReminder);
		}
	}
	#endregion
	

	
	#region Private Enter Menu Functions

	/// <summary>
	/// Get initial state from Blackboard value
	/// </summary>
	private FSM.FSMState GetInitialState()
	{
		// Maps the menu state requested through the Blackboard to its state object.
		// HomeState.Enter calls this on the first entry and redirects when the answer isn't
		// HomeState. Unknown values log an error and fall back to home.
		switch (Blackboard.Instance.menuInitialState)
		{
			case MenuStates.HOME: 			return homeState; 
			case MenuStates.SELECT_CAR: 	return selectCarState; 
			case MenuStates.UPGRADE_CAR: 	return upgradeCarState; 
			case MenuStates.CUSTOMIZE_CAR: 	return customizeCarState; 
			case MenuStates.SELECT_COPILOT: return selectCopilotState; 
			case MenuStates.MAP: 			return mapState; 
			default: Debug.LogError("Menu State '" + Blackboard.Instance.menuInitialState + "' doesn't exist! Return HomeState"); return homeState;
		}
	}
	#endregion
	
	#region Mono Functions
	/// <summary>
	/// While loadLevelState is current, running tweens are left alone.
	/// </summary>
	private void OnDisable()
	{
		// Exitting from scene, dotween objects are unavailable then kill all tweens to avoid further bugs on load back, avoid loadingstate
		if(Fsm.GetCurrentState() != loadLevelState) {
			HOTween.Kill();
		}
	}
	
	/// <summary>
	/// Undoes the subscriptions made in Start, so the buttons, save game and fuel popup stop
	/// calling into this destroyed menu.
	/// </summary>
	private void OnDestroy()
	{
		UIEventListener.Get(backBtn.gameObject).onClick -= OnBackTouch;
		UIEventListener.Get(optsBtn.gameObject).onClick -= OnOptionsTouch;
		UIEventListener.Get(fuelBtn.gameObject).onClick -= OnFuelTouch;
		UIEventListener.Get(shopBtn.gameObject).onClick -= ShowShopPopupButton;
		Blackboard.saveGame.onLevelUp -= HandleOnLevelUp;
		saveGame.onCopilotContractEnded -= OnCopilotContractEnded;
		(fuelPopup as FuelPopup).showShopSinceMoneyIsntEnough -= ShowShopPopupButtonFromFuel;
	}
	
	/// <summary>
	/// Handles the Escape key once per frame. Three tutorial windows suppress back navigation, each
	/// a half-open range of stages compared by enum declaration order. The range ends are
	/// exclusive, so reaching LOADMISSION_1, WAITFORMISSION5 or WAITFORRACE8 enables it again.
	/// </summary>
	private void Update()
	{
		bool _isStageRangeOk = (TutorialManager.Instance.activeStage >= TutorialManager.Stages.START_DIALOG &&
								TutorialManager.Instance.activeStage < TutorialManager.Stages.LOADMISSION_1);
		bool _isStageOk2 = (TutorialManager.Instance.activeStage >= TutorialManager.Stages.PREBUY_DIALOG &&
						    TutorialManager.Instance.activeStage < TutorialManager.Stages.WAITFORMISSION5);
		bool _isStageOk3 = (TutorialManager.Instance.activeStage >= TutorialManager.Stages.BLOCK_UI_CUSTOMIZE &&
						    TutorialManager.Instance.activeStage < TutorialManager.Stages.WAITFORRACE8);
		
		bool _isTutorial = _isStageRangeOk || _isStageOk2 || _isStageOk3;
		
		//en el ventanal de compra no debe cambiar de estado al apretar boton atras
		
		if(BravoShop.Instance.IsOpen && Input.GetKeyDown(KeyCode.Escape))
		{
			// An open shop takes priority: Escape closes it whatever the tutorial stage.
			BravoShop.Instance.Close(null);
		}
		else if(!_isTutorial && backBtn.gameObject.activeInHierarchy && !disableTouchPanel.gameObject.activeSelf && DRWindow.GetOpenedWindows() == 0)
		{
			// Back navigation needs the back button visible, input not blocked and no DRWindow
			// open.
			if(Input.GetKeyDown(KeyCode.Escape))
            {
			    OnBackTouch(gameObject);
            }
		}
		else if(DRWindow.GetOpenedWindows() == 0 && !_isTutorial && Input.GetKeyDown(KeyCode.Escape))
		{
			//TIENE QUE HABER ALGUN ESTADO
			//HASTA MIENTRAS ESTA HARDCODEADO PARA EL ESTADO DE ESCENA
			//Y CAMBIAR AL ESTADO HOME SINO SACAR LA APP
			if(Fsm.GetCurrentState() == photoState){
				// Reached when the back button is hidden, as HomeState and PhotoState leave it:
				// from photo, Escape returns home; from home, it asks to exit.
				Fsm.ChangeState(homeState);
			}
			else if(Fsm.GetCurrentState() == homeState){
				ShowExitPopUp();
			}
		}
	}
	#endregion
	
	#region Public Functions
	
	/// <summary>
	/// Spawns the copilot stored in the save game; Awake triggers this through BuildCar once the
	/// player car exists.
	/// </summary>
	public void SpawnCopilot() {
		SpawnCopilot(saveGame.copilotIndex);
	}
	
	public void SpawnCopilot(int _copilotIndex) {
		// A negative index means no copilot: the method returns and leaves any current copilot
		// model in place.
		if(_copilotIndex < 0) {
			return;
		}
		
		// If the copilot manager returns null, the old copilot stays.
		GameObject _copilot = copilotMngr.SpawnCopilot(0, _copilotIndex);
		if(_copilot != null) {
			
			if(copilotObj != null) {
				// DestroyImmediate removes the old model at once, so copilotObj and
				// GetCopilotController never see it again in this frame.
				DestroyImmediate(copilotObj);
			}
			
			copilotObj = _copilot;
			
			// Every skinned mesh goes to the Reflections layer, as the car's meshes do.
			SkinnedMeshRenderer[] _renders = copilotObj.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach(SkinnedMeshRenderer _rend in _renders) {
				_rend.gameObject.layer = LayerMask.NameToLayer("Reflections");
			}
			
			copilotObj.transform.parent = copilotParent;
			copilotObj.transform.localPosition = Vector3.zero;
			copilotObj.transform.localRotation = Quaternion.identity;
			
			// The spawned copilot carries a race CopilotController; it is toggled off and removed
			// so only MenuCopilotController drives the model here. Destroy takes effect at the end
			// of the frame, which is why Toggle(false) runs first.
			CopilotController _cc = copilotObj.GetComponent<CopilotController>();
			_cc.Toggle(false);
			Destroy(_cc);
			
			// Activated only after the parenting and the controller swap.
			copilotObj.SetActive(true);
			
			MenuCopilotController _menuCC = copilotObj.GetComponent<MenuCopilotController>();
			_menuCC.Toggle(true);
		}
	}
	
	/// <summary>
	/// Null when no copilot model exists.
	/// </summary>
	public MenuCopilotController GetCopilotController() {
		if(copilotObj != null) {
			return copilotObj.GetComponent<MenuCopilotController>();
		}
		return null;
	}
	
	// When the saving is changed, check the level up callback.
	private void HandleOnLevelUp(int _previousLevel, int _newLevel)
	{
		// Put the grey screen when to see the window all the time.
		EnableTouches(false);
		// Works like ShowPopup, but fades the panel to full alpha over ANIMATION_TIME with its own
		// tween and hands both levels to the popup. EnableTouches(false) uses the default 0.505 s
		// recovery, so input returns while the popup is still open.
		fadePanel.gameObject.SetActive(true);
		
		// Let the screen grey with alpha.
		HOTween.Kill(fadePanel.GetComponent<UIRect>());
		// Earlier tweens on the panel are killed first, so an unfinished fade-out cannot fight
		// this fade-in.
		HOTween.To(fadePanel.GetComponent<UIRect>(), ANIMATION_TIME, new TweenParms().Prop("alpha", 1.0f));

		// Events to close the window.
		UIEventListener.Get(fadePanel.gameObject).onClick += levelUpPopup.Close;
		// ClosePopup fades the panel out and clears every fadePanel click handler, including the
		// Close added just above.
		levelUpPopup.OnClose += ClosePopup;
		
		// Send the level information and open it. Save the last level, the savegame only contains the new level.
		(levelUpPopup as LevelUpPopup).Setup(_previousLevel, _newLevel);
		// Setup runs before Open so the popup opens with both levels already in place.
		levelUpPopup.Open();
	}

	/// <summary>
	/// Runs once per dialog started in Start: it removes itself and hides the dialog panel.
	/// </summary>
	private void HandleOnDialogCompletes(DialogManager.Dialog _dialog)
	{
		DialogManager.Instance.OnDialogCompleted -= HandleOnDialogCompletes;
		panelDialogWindow.SetActive(false);
	}

	/// <summary>
	/// While SelectCopilotState is current it handles contract ends itself; otherwise the saved
	/// copilot is respawned.
	/// </summary>
	private void OnCopilotContractEnded(string _copilotName, Task<TaskTypes> _task) {
		if(Fsm.GetCurrentState() != selectCopilotState) {
			SpawnCopilot(saveGame.copilotIndex);
		}
	}
	
	public GameObject GetCar() {
		return playerCarObj;
	}
	
	/// <summary>
	/// Builds a car model and puts it in the player slot or the boss slot. The nested CreateCar
	/// coroutine reports its object through the delegate, and the yield waits for it to finish. A
	/// null result leaves both slots untouched and skips _actionIfCar. A null _carName and skin and
	/// color indices of -1 are passed on to CarBuilder unchanged.
	/// </summary>
	public IEnumerator BuildCar(System.Action _actionIfCar, bool _isPlayerCar = true, string _carName = null, int _skinIndex = -1, int _colorIndex = -1) {
		GameObject _go = null;
		yield return StartCoroutine(carBuilder.CreateCar(delegate(GameObject value) {
			_go = value;
		}, playerCarParent, _carName, true, _skinIndex, _colorIndex));
		if(_go != null) {
			if(_isPlayerCar) {
				// The old model goes first, and at once: GetMenuCarConfiguration reads child 0 of
				// playerCarParent, so a leftover car would answer for the new one.
				if(playerCarObj != null) {
					DestroyImmediate(playerCarObj);
				}
				playerCarObj = _go;
				playerCarObj.transform.parent = playerCarParent;
			}
			else {
				// Boss cars are also created under playerCarParent and moved to bossCarParent
				// here.
				if(bossCarObj != null) {
					DestroyImmediate(bossCarObj);
				}
				bossCarObj = _go;
				bossCarObj.transform.parent = bossCarParent;
			}
			// Only the first renderer found in the hierarchy gets the garage cubemap.
			_go.GetComponentInChildren<Renderer>().material.SetTexture("_Cube", garageCube);
			
			// Put the player car in the reflection layer to be reflected!
			SkinnedMeshRenderer[] _renders = playerCarObj.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach(SkinnedMeshRenderer _rend in _renders) {
				_rend.gameObject.layer = LayerMask.NameToLayer("Reflections");
			}
			
			// Runs only after a car was built and placed.
			if(_actionIfCar != null) {
				_actionIfCar();
			}
		}
	}
	
	/// <summary>
	/// Returns the MenuCarConfiguration of the car under playerCarParent, or null when no car is
	/// there or the car lacks the component; the second case also logs an error.
	/// </summary>
	public MenuCarConfiguration GetMenuCarConfiguration() {
		if(playerCarParent.childCount == 0) {
			return null;
		}
		
		MenuCarConfiguration _carConfig = playerCarParent.GetChild(0).GetComponent<MenuCarConfiguration>();
		if(_carConfig == null) {
			Debug.LogError(saveGame.currentCar + " doesn't have the script 'MenuCarConfiguration'!");
			return null;
		}
		return _carConfig;
	}
	
	/// <summary>
	/// Coroutine that swaps the active scene behind a fade, about one second in all. The camera
	/// starts toward _prevSceneTarget, input is blocked with no timed recovery, and lastFadePanel
	/// fades in for 0.5 s. The scenes then swap, the camera jumps to _newSceneTarget and _onHidden
	/// runs while the screen is covered. Finally the fade goes out over HALF_ANIM_TIME, input
	/// returns and _onComplete runs. When _scene is already current, nothing happens and neither
	/// callback runs.
	/// </summary>
	public IEnumerator ShowScene(GameObject _scene, Transform _prevSceneTarget = null, System.Action _onHidden = null, Transform _newSceneTarget = null, System.Action _onComplete = null) {
		if(currentScene != _scene) {
			// The rotation offset is the camera's angles minus the target's, or zero without a
			// target. Example: camera yaw 30 and target yaw 10 give (0, 20, 0).
			Vector3 _rot = (_prevSceneTarget == null) ? Vector3.zero : camController.cam.transform.eulerAngles - _prevSceneTarget.eulerAngles;
			float _time = 0.5f;
			camController.FocusOn(null, null, _prevSceneTarget, Vector3.zero, _rot, 0.0f, _time);
			// 0.0 turns off auto-recovery, so input stays blocked for the whole swap until the
			// EnableTouches(true) below.
			EnableTouches(false, 0.0f);
			PlayAlphaTween(lastFadePanel, true, _time);
			yield return new WaitForSeconds(_time);
			if(currentScene != null) {
				currentScene.SetActive(false);
			}
			currentScene = _scene;
			currentScene.SetActive(true);
			// The jump happens while lastFadePanel covers the screen, so the cut is not seen.
			camController.InstantFocusOn(_newSceneTarget, Vector3.zero, Vector3.zero, 0.0f);
			if(_onHidden != null) {
				_onHidden();
			}
			PlayAlphaTween(lastFadePanel, false, HALF_ANIM_TIME);
			yield return new WaitForSeconds(HALF_ANIM_TIME);
			// When enabling, the second argument has no effect.
			EnableTouches(true, HALF_ANIM_TIME + 0.005f);
			if(_onComplete != null) {
				_onComplete();
			}
		}
	}



	// We need to use this function if we want to work with UPGUI. UPGUI have the same world position and it changes the perspective
	public Vector3 WorldToHudposition(Vector3 _worldPosition) {
		// Projects a world point seen by the main camera onto the HUD camera: world to viewport
		// through Camera.main, then viewport back to world through hudCamera. Setting z to 0 asks
		// for the point at zero distance from the HUD camera, so only x and y carry the main
		// camera's projection. MapState places its mission buttons with this.
		Vector3 _viewportPosition = Camera.main.WorldToViewportPoint(_worldPosition);
		_viewportPosition.z = 0.0f;
		Vector3 _nGUIWorldPos = hudCamera.ViewportToWorldPoint(_viewportPosition);
		return _nGUIWorldPos;
	}
	
	// Event listener when the buttons need to be touched or not.
	public void EnableTouches(bool _enable, float _autoRecoveryTime = 0.5f + 0.005f) {
		// Shows disableTouchPanel to block input, or hides it to allow input. When blocking with a
		// positive _autoRecoveryTime, a coroutine enables input again after that many seconds; 0
		// keeps input blocked until an explicit EnableTouches(true). Recovery coroutines from
		// earlier calls keep running. So EnableTouches(false) at t = 0 followed by
		// EnableTouches(false, 0) at t = 0.3 still gives input back at t = 0.505.
		disableTouchPanel.gameObject.SetActive(!_enable);
		if(!_enable && _autoRecoveryTime > 0.0f) {
			StartCoroutine(DelayedEnableTouches(_autoRecoveryTime));
		}
	}
	
	private IEnumerator DelayedEnableTouches(float _time) {
		yield return new WaitForSeconds(_time);
		EnableTouches(true);
	}
	
	/// <summary>
	/// Steps back along the FSM's history; Update also calls this for Escape.
	/// </summary>
	private void OnBackTouch(GameObject _target) {
		Fsm.ChangeToPreviousStateInRecord();
	}
	
	private void OnOptionsTouch(GameObject _target) {
		ShowPopup(optionsPopup);
	}
	
	private void OnProfileTouch(GameObject _target) {
		ShowPopup(workInProgressPopup);
	}
	
	private void OnFuelTouch(GameObject _target) {
		ShowPopup(fuelPopup);
	}

	/// <summary>
	/// Called through FuelPopup.showShopSinceMoneyIsntEnough, subscribed in Start.
	/// </summary>
	private void ShowShopPopupButtonFromFuel()
	{
		ShowShopPopup("Fuel",true);
	}

	private void ShowShopPopupButton(GameObject _target)
	{
		ShowShopPopup("Shop Button",false);
	}

	/// <summary>
	/// Fills the other-currency popup and shows it; _callback is what completes the purchase if the
	/// player accepts.
	/// </summary>
	public void ShowBuyUsingOtherMoneyPopup(bool _isCash, int _price, int _oldPrice, float _discount, string _titleKey, System.Action _callback) {
		(buyUsingOtherMoneyPopup as BuyUsingOtherMoneyPopup).Setup(_isCash, _price, _oldPrice, _discount, _titleKey, _callback);
		ShowPopup(buyUsingOtherMoneyPopup);
	}

	/// <summary>
	/// Opens the shop the way a popup opens: input is blocked with the default recovery and
	/// fadePanel fades in. A tap on fadePanel closes the shop, and the shop's close event leads to
	/// CloseShop.
	/// </summary>
	public void ShowShopPopup(string _context,bool _auto)
	{
		EnableTouches(false);
		PlayAlphaTween(fadePanel, true, HALF_ANIM_TIME);

		// BravoShop.Close receives the tapped GameObject here; Update calls it with null.
		UIEventListener.Get(fadePanel).onClick += BravoShop.Instance.Close;
		BravoShop.Instance.OnShopCloseEvent += CloseShop;

		BravoShop.Instance.Open(_context, _auto , true);
	}

	/// <summary>
	/// Removes itself before ClosePopup, so repeated shop openings don't pile up handlers.
	/// </summary>
	private void CloseShop()
	{
		BravoShop.Instance.OnShopCloseEvent -= CloseShop;
		ClosePopup();
	}

	private void ShowExitPopUp() {
		ShowPopup(exitApp);
	}
	
	/// <summary>
	/// Standard popup opening. Input is blocked with the default 0.505 s recovery, fadePanel fades
	/// in over HALF_ANIM_TIME and the popup opens. Both a fadePanel tap and the popup's OnClose are
	/// routed to closing. OnInfoTouch configures its popup right after this call.
	/// </summary>
	public void ShowPopup(DRWindow _popup) {
		EnableTouches(false);
		PlayAlphaTween(fadePanel, true, HALF_ANIM_TIME);

		_popup.Open();
		UIEventListener.Get(fadePanel).onClick += _popup.Close;
		_popup.OnClose += ClosePopup;
	}
	
	/// <summary>
	/// Fades fadePanel out over HALF_ANIM_TIME, blocking input briefly. It also assigns null to
	/// onClick, which drops every handler that ShowPopup or ShowShopPopup added.
	/// </summary>
	private void ClosePopup() {
		EnableTouches(false);
		PlayAlphaTween(fadePanel, false, HALF_ANIM_TIME);
		UIEventListener.Get(fadePanel).onClick = null;
	}
	
	/// <summary>
	/// Plays the position tween.
	/// </summary>
	/// <param name="_target">Target.</param>
	/// <param name="_show">If set to <c>true</c> show.</param>
	/// <param name="_animate">If set to <c>true</c> animate.</param>
	public float PlayPositionTween(GameObject _target, bool _show, bool _animate = true) {
		// The target must carry a HOTweenPosition, added in Start or in a state's Init; the
		// returned float comes from PlayAnimation.
		return _target.GetComponent<HOTweenPosition>().PlayAnimation(_show, _animate);
	}
	
	/// <summary>
	/// Plays the alpha tween.
	/// </summary>
	/// <returns>The alpha tween.</returns>
	/// <param name="_target">Target.</param>
	/// <param name="_show">If set to <c>true</c> show.</param>
	/// <param name="_time">Duration of the tween.</param>
	public float PlayAlphaTween(UIRect _target, bool _show, float _time) {
		// Fades a widget in or out and returns the duration used. It returns 0 without tweening
		// when the widget is already where asked: active at alpha 1 for show, or inactive at alpha
		// 0 for hide. Otherwise it activates the widget and tweens alpha, and a fade-out
		// deactivates it on completion. Killing first stops a pending fade-out from deactivating a
		// widget that is now being shown. Example: hiding an inactive widget that is still at
		// alpha 1 activates it, fades it to 0 and deactivates it again.
		HOTween.Kill(_target);
		if(_show == _target.gameObject.activeSelf) {
			if(_target.alpha == (_show ? 1.0f : 0.0f))
				return 0.0f;
		}
		
		_target.gameObject.SetActive(true);
		
		if(_show) {
			// Shown widgets stay active; this completion does nothing.
			HOTween.To(_target, _time, new TweenParms().Prop("alpha", 1.0f).OnComplete(delegate() {
				
			}));
		}
		else {
			HOTween.To(_target, _time, new TweenParms().Prop("alpha", 0.0f).OnComplete(delegate() {
				_target.gameObject.SetActive(false);
			}));
		}
		// Returns _time even when it is 0; ShowCarDetails uses the value to time the stats panel.
		return _time;
	}
	
	/// <summary>
	/// Plays the alpha tween.
	/// </summary>
	/// <returns>The alpha tween.</returns>
	/// <param name="_target">Target.</param>
	/// <param name="_show">If set to <c>true</c> show.</param>
	/// <param name="_animated">If set to <c>true</c> animated.</param>
	public float PlayAlphaTween(UIRect _target, bool _show, bool _animated = true) {
		// Animated fades use HALF_ANIM_TIME, non-animated ones 0.
		return PlayAlphaTween(_target, _show, _animated ? HALF_ANIM_TIME : 0.0f);
	}
	
	/// <summary>
	/// Plays the alpha tween.
	/// </summary>
	/// <returns>The alpha tween.</returns>
	/// <param name="_target">Target.</param>
	/// <param name="_show">If set to <c>true</c> show.</param>
	/// <param name="_animated">If set to <c>true</c> animated.</param>
	public float PlayAlphaTween(GameObject _target, bool _show, bool _animated = true) {
		// The GameObject overloads require a UIRect (an NGUI widget or panel) on the target.
		return PlayAlphaTween(_target.GetComponent<UIRect>(), _show, _animated);
	}
	
	/// <summary>
	/// Plays the alpha tween.
	/// </summary>
	public float PlayAlphaTween(GameObject _target, bool _show, float _time) {
		return PlayAlphaTween(_target.GetComponent<UIRect>(), _show, _time);
	}
	
	/// <summary>
	/// LoadLevelState.Enter reads the scene name from the "scene" key.
	/// </summary>
	public void LoadScene(string _sceneName)
	{
		Fsm.ChangeState(loadLevelState, new Hashtable { { "scene", _sceneName } });
	}
	#endregion
	
	#region HomeState
	/// <summary>
	/// Home screen. Enter fades in the home buttons and keeps the lower bar, or on the first entry
	/// may jump straight to the state named by Blackboard.menuInitialState. Its buttons switch to
	/// the car, upgrade, customize, copilot and map states, and a tap on lastTouchPanel opens the
	/// photo state. The Facebook widgets switch between a login button and a logged-in panel.
	/// </summary>
	[System.Serializable]
	public class HomeState : FSM.FSMState 
	{
		// Owner of the state
		private MainMenu myOwner;
		
		// Object of the graphics.
		public GameObject 	raceBtn,
							copilotBtn,
							customizeBtn;
		[SerializeField] private GameObject btnsGrp,
					   fbLoginRewardGrp,
					   fbLoginRewardPremium,
						   freeCash,
						   freeFuel,
							selectBtn,
							upgradeBtn,
							tapToZoom;
		[SerializeField] private UIWidget fbLoggedWindow, fbLoginBtn;
		[SerializeField] private UITexture fbPhoto;
		[SerializeField] private UILabel fbName, fbScore, fbRewardLbl, fbRewardPremiumLbl;
		
		/// <summary>
		/// Set by Enter when it redirects, so the Exit that follows skips the hide animations.
		/// </summary>
		private bool forceChangeState = false;	//When this is true, the change of state avoids animations
		
		#region Public functions
		
		// Overrided function of the FSMState, is called one time.
		public override void Init()
		{
			myOwner = owner as MainMenu;
			// Formats the Facebook reward once. Example: a reward of 5000 reads "+5,000" in normal
			// mode, with the group separator taken from the culture, and "+5k" in premium mode.
			if (!Blackboard.Instance.premiumMode)
				fbRewardLbl.text = "+" + GameInitializer.Instance.GetActiveData().facebookReward.ToString("n0");
			else
				fbRewardPremiumLbl.text = "+" + (GameInitializer.Instance.GetActiveData().facebookReward /1000).ToString("n0") + "k";
			base.Init();
		}
		
		// Overrided function of the FSMState, is called when entering the state.
		public override void Enter(Hashtable _parameters)
		{
			forceChangeState = false;
			myOwner.lastTouchPanel.SetActive(true);
			myOwner.ShowBackBtn = false;
			// If there is no parameter send, then it's need to animate in.
			if(_parameters == null || !_parameters.ContainsKey("isFirstTime")) {
				// A missing "isFirstTime" key means a normal return to home: the graphics animate
				// in.
				ShowGraphics(true, true, true);
			}
			else {
				// First entry: the requested initial state wins unless it is HomeState itself.
				FSM.FSMState _state = myOwner.GetInitialState();
				if(_state.GetType() != typeof(HomeState)) {
					// Reset to HOME so later first entries come home instead of redirecting again.
					Blackboard.Instance.menuInitialState = MenuStates.HOME;
					forceChangeState = true;
					ChangeState(_state, _parameters);
					// Returning here skips listener registration and base.Enter. The Exit that
					// follows removes listeners that were never added, which does nothing, since
					// removing an absent delegate is a no-op.
					return;
				}
				else {
					// First entry into home itself: only the Facebook widgets are shown, without
					// animation.
					ShowFbGraphics(true, false);
				}
			}
			EventListenersToggle(true);
			
			// Logged-in players see their name, score and picture; others may get the Facebook
			// reminder.
			if(FB.IsLoggedIn) {
				ShowFbGraphics(true, false);
				ShowDataUser();
			}
			else {
				myOwner.CheckFacebookReminder();
			}

			base.Enter(_parameters);
		}
		
		// Overrided function of the FSMState, called when exitting.
		public override void Exit(FSM.FSMState _nextState)
		{
			// Disable touches to avoid changing states after exitting
			bool _exittingToMapState = (_nextState == myOwner.mapState);	//This state doesn't need to animate the lowerbar
			// Touches are blocked here only for exits to states other than the map; MapState.Enter
			// starts ShowScene, which blocks them itself.
			if(!_exittingToMapState) {
				myOwner.EnableTouches(false);
			}
			// The lower bar stays on screen unless the next state is the map, where it slides out.
			ShowGraphics(false, !_exittingToMapState, !forceChangeState);
			EventListenersToggle(false);
			// Every next state except photo gets the back button, which in turn hides the profile
			// buttons.
			if(_nextState != myOwner.photoState)
				myOwner.ShowBackBtn = true;
			base.Exit(_nextState);
		}
		#endregion
		
		#region Button touchs
		/// <summary>
		/// Event listener for selecting a car.
		/// </summary>
		private void OnSelectCarTouch(GameObject _target) {
			fsm.ChangeState(myOwner.selectCarState);
		}
		/// <summary>
		/// Event listener for upgrading a car.
		/// </summary>
		private void OnUpgradeCarTouch(GameObject _target) {
			fsm.ChangeState(myOwner.upgradeCarState);
		}
		/// <summary>
		/// Event listener for customizing a car.
		/// </summary>
		private void OnCustomizeCarTouch(GameObject _target) {
			fsm.ChangeState(myOwner.customizeCarState);
		}
		/// <summary>
		/// Event listener for customizing/changing a copilot.
		/// </summary>
		private void OnCopilotTouch(GameObject _target) {
			fsm.ChangeState(myOwner.selectCopilotState);
		}
		/// <summary>
		/// Event listener for entering the race.
		/// </summary>
		private void OnRaceTouch(GameObject _target) {
			fsm.ChangeState(myOwner.mapState, new Hashtable {{"isFromGarage", true}});
		}
		/// <summary>
		/// Event listener for entering the photo state.
		/// </summary>
		private void OnSceneTouch(GameObject _target) {
			fsm.ChangeState(myOwner.photoState);
		}
		
		/// <summary>
		/// Process the FB Login.
		/// </summary>
		/// <param name="_target">Target.</param>
		private void OnFbLoginTouch(GameObject _target) {
			// 0.0 means no timed recovery: input stays blocked until something calls
			// EnableTouches(true), which HomeState does not do itself.
			myOwner.EnableTouches(false, 0.0f);
			
			Blackboard.Instance.FbLogin("Home Facebook Login", null);
		}
		#endregion
		
		#region Private functions
		
		/// <summary>
		/// Shows the graphics.
		/// </summary>
		public void ShowFbGraphics(bool _show, bool _animated = true) {
			// At most one of the logged-in panel and the login button is shown, chosen by
			// FB.IsLoggedIn. The reward badge, normal or premium, shows only until the player has
			// logged in once.
			bool _showLogged = _show && FB.IsLoggedIn;
			bool _animateLogged = _animated && FB.IsLoggedIn;
			bool _showLogin = _show && !FB.IsLoggedIn;
			bool _animateLogin = _animated && !FB.IsLoggedIn;

			myOwner.PlayAlphaTween(fbLoggedWindow, _showLogged, _animateLogged);
			myOwner.PlayAlphaTween(fbLoginBtn, _showLogin, _animateLogin);
			
            fbLoginRewardGrp.SetActive(!Blackboard.Instance.premiumMode && _show && !myOwner.saveGame.hasLoggedInFb);
            fbLoginRewardPremium.SetActive(Blackboard.Instance.premiumMode && _show && !myOwner.saveGame.hasLoggedInFb);
			
			if (_showLogin)
				UIEventListener.Get(fbLoginBtn.gameObject).onClick += OnFbLoginTouch;
			else
				UIEventListener.Get(fbLoginBtn.gameObject).onClick -= OnFbLoginTouch;
		}
		
		/// <summary>
		/// Fills the logged-in panel from FacebookManager and removes itself from OnGetUserData, so
		/// a subscription made in OnFbRequest fires once. When called directly, the removal does
		/// nothing.
		/// </summary>
		public void ShowDataUser()
		{
			fbName.text = FacebookManager.instance.GetMyName();
			fbScore.text = FacebookManager.instance.GetMyScore().ToString();
			fbPhoto.mainTexture = FacebookManager.instance.GetMyPicture();
			
			FacebookManager.instance.OnGetUserData -= ShowDataUser;
		}
		
		/// <summary>
		/// Shows the graphics.
		/// </summary>
		private void ShowGraphics(bool _show, bool _showLowerBar, bool _animated = false) {
			// The lower bar has its own flag so Exit can hide the home widgets while leaving the
			// bar up.
			myOwner.PlayPositionTween(myOwner.lowerBar.gameObject, _showLowerBar, _animated);
			myOwner.PlayAlphaTween(btnsGrp, _show, _animated);
			myOwner.PlayAlphaTween(raceBtn, _show, _animated);
			myOwner.PlayAlphaTween(tapToZoom, _show, _animated);
			// Free cash and free fuel widgets are touched only outside premium mode.
			if (!Blackboard.Instance.premiumMode)
			{
				myOwner.PlayAlphaTween(freeCash, _show, _animated);
				myOwner.PlayAlphaTween(freeFuel, _show, _animated);
			}
			
			ShowFbGraphics(_show, _animated);
		}
		
		/// <summary>
		/// After a login request the widgets refresh and the state waits for user data;
		/// ShowDataUser runs when it arrives.
		/// </summary>
		private void OnFbRequest(bool _isLogged) {
			ShowFbGraphics(true);
			FacebookManager.instance.OnGetUserData += ShowDataUser;
		}
		
		#endregion
		
		#region EventListeners
		/// <summary>
		/// Adds Remove a touchlistener.
		/// </summary>
		private void EventListenersToggle(bool _add) {
			// Enter adds and Exit removes the same handlers. UIEventListener delegates are
			// multicast, so a second add without a remove would fire each handler twice.
			if(_add) {
				// Click event to enter into the race.
				UIEventListener.Get(raceBtn).onClick 		+= OnRaceTouch;
				// Click event to enter into select car state.
				UIEventListener.Get(selectBtn).onClick		+= OnSelectCarTouch;
				// Click event to enter into upgrade car state.
				UIEventListener.Get(upgradeBtn).onClick		+= OnUpgradeCarTouch;
				// Click event to enter into customize car state.
				UIEventListener.Get(customizeBtn).onClick 	+= OnCustomizeCarTouch;
				// Click event to enter into select copilot state.
				UIEventListener.Get(copilotBtn).onClick 	+= OnCopilotTouch;
				// Click event to enter the photo state!
				UIEventListener.Get(myOwner.lastTouchPanel).onClick += OnSceneTouch;
				Blackboard.Instance.onFbRequest 			+= OnFbRequest;
			}
			else {
				// Remove Click event to enter into the race.
				UIEventListener.Get(raceBtn).onClick 		-= OnRaceTouch;
				// Remove Click event to enter into select car state.
				UIEventListener.Get(selectBtn).onClick		-= OnSelectCarTouch;
				// Remove Click event to enter into upgrade car state.
				UIEventListener.Get(upgradeBtn).onClick		-= OnUpgradeCarTouch;
				// Remove Click event to enter into customize car state.
				UIEventListener.Get(customizeBtn).onClick 	-= OnCustomizeCarTouch;
				// Remove Click event to enter into select copilot state.
				UIEventListener.Get(copilotBtn).onClick 	-= OnCopilotTouch;
				// Remove the Click event to enter the photo state!
				UIEventListener.Get(myOwner.lastTouchPanel).onClick -= OnSceneTouch;
				Blackboard.Instance.onFbRequest 			-= OnFbRequest;
			}
		}
		
		#endregion
	}
	#endregion
	
	#region PhotoState
	/// <summary>
	/// Photo mode: both bars slide out and a tap-to-back hint fades in, and a tap on the scene
	/// returns home. The photo button handler plays a sound, opens the share popup, puts a
	/// screenshot into the popup's TV image and arms the Facebook share button for one tap.
	/// </summary>
	[System.Serializable]
	public class PhotoState : FSM.FSMState 
	{
		// Owner of the state
		private MainMenu myOwner;

		[SerializeField] private AudioClip photoClip;
		// Object of the graphics.
		[SerializeField] private GameObject photoBtn, tapToBack, shareFbBtn;
		[SerializeField] private DRWindow sharePopup;
		
		[SerializeField] private UITexture tvImage;
		[SerializeField] private UILabel shareLabel;
		
		/// <summary>
		/// Last screenshot taken; OnFacebookShare shares it, including after a login.
		/// </summary>
		private Texture2D screenshot;
		
		#region Public functions
		
		// Overrided function of the FSMState, is called one time.
		public override void Init()
		{
			// The ShowGraphics call below, with _show false, hides the tap hint and tells both
			// bars to show, all without animation.
			myOwner = owner as MainMenu;
			
			// Hide the photo state for nothing
			ShowGraphics(false, true, false);

			base.Init();
		}
		
		// Overrided function of the FSMState, is called when entering the state.
		public override void Enter(Hashtable _parameters)
		{
			// Entering hides both bars and fades in the hint, animated; the handlers added here
			// are removed in Exit.
			myOwner.lastTouchPanel.SetActive(true);
			// Show the graphics!
			ShowGraphics(true, true, true);

			UIEventListener.Get(photoBtn).onClick += OnPhotoTouch;
			UIEventListener.Get(myOwner.lastTouchPanel).onClick += OnSceneTouch;
			EventTracker.Instance.SimpleLog("Tap Zoom", null);
			base.Enter(_parameters);
		}
		
		// Overrided function of the FSMState, called when exitting.
		public override void Exit(FSM.FSMState _nextState)
		{
			// Input is blocked briefly while the bars slide back in.
			myOwner.EnableTouches(false);

			UIEventListener.Get(photoBtn).onClick -= OnPhotoTouch;
			UIEventListener.Get(myOwner.lastTouchPanel).onClick -= OnSceneTouch;
			// Hide the graphics!
			ShowGraphics(false, true, true);

			base.Exit(_nextState);
		}
		#endregion
		
		#region Private functions
		
		/// <summary>
		/// Shows the share button.
		/// </summary>
		/// <param name="_show">If set to <c>true</c> show.</param>
		/// <param name="_animated">If set to <c>true</c> animated.</param>
		private void ShowShareButtons(bool _show, bool _animated) {
			myOwner.PlayAlphaTween(shareFbBtn, _show, _animated);
		}
		
		/// <summary>
		/// Shows the graphics.
		/// </summary>
		/// <param name="_show">If set to <c>true</c> show.</param>
		/// <param name="_animateBars">If set to <c>true</c> animate bars.</param>
		/// <param name="_animated">If set to <c>true</c> animated.</param>
		private void ShowGraphics(bool _show, bool _animateBars = true, bool _animated = false) {
			// The share button is reset hidden on every call, and the bars move opposite to _show:
			// showing photo mode hides them.
			photoBtn.SetActive(false);
			myOwner.PlayAlphaTween(tapToBack, _show, _animated);
			ShowShareButtons(false, false);
			
			if(_animateBars) {
				myOwner.PlayPositionTween(myOwner.upperBar.gameObject, !_show, _animated);
				myOwner.PlayPositionTween(myOwner.lowerBar.gameObject, !_show, _animated);
			}
		}
		#endregion
		
		
		#region EvenListeners
		/// <summary>
		/// Event to back to the last state. In this game will return to the home state.
		/// </summary>
		private void OnSceneTouch(GameObject _target) {
			ChangeState(myOwner.homeState);
		}
		
		/// <summary>
		/// Event for the Photo button/Take photo.
		/// </summary>
		private void OnPhotoTouch(GameObject _target) {
			SoundManager.Instance.PlaySound(photoClip);
			myOwner.ShowPopup(sharePopup);
			ShowShareButtons(true, true);
			sharePopup.OnClose += CloseSharePopup;
			screenshot = Camera.main.GetComponent<Screenshot>().TakeScreenShot();
			// Example: a 1920 x 1080 capture gives a ratio of about 1.778, which the UITexture
			// keeps.
			float ratio = (float)screenshot.width / (float)screenshot.height;
			tvImage.aspectRatio = ratio;
			tvImage.height += 2;
			tvImage.mainTexture = screenshot;
			// The share handler is added for each photo and removed after one share attempt in
			// OnFacebookShare.
			UIEventListener.Get(shareFbBtn).onClick += OnFacebookShare;
		}
		
		/// <summary>
		/// Parameterless form, subscribed to FacebookManager.OnGetUserData after a login so the
		/// share continues once user data arrives.
		/// </summary>
		private void OnFacebookShare()
		{
			OnFacebookShare(null);
		} 
		
		private void OnFacebookShare(GameObject _target)
		{
			string message = Localization.Get("FACEBOOK_SHARE_TEXT");
			Debug.Log("SHARING PHOTO: " + message + " PHOTO: " + screenshot + " LOGGED?: " + FB.IsLoggedIn);

			// Logged in: share the stored screenshot. Otherwise start a login, whose callback
			// resumes the share.
			if (FB.IsLoggedIn)
			{
				if (screenshot != null)
				{
					FacebookManager.instance.ShareScreenShot(screenshot,message);
					shareLabel.text = Localization.Get("IMAGE_SHARED");
				}
				else
				{
					Debug.LogError("Screenshot is null");
				}
			}
			else
			{
				Blackboard.Instance.FbLogin("PHOTO",FbLoginCallback);
			}
			// The button is disarmed after every attempt, so another share needs another photo.
			UIEventListener.Get(shareFbBtn).onClick -= OnFacebookShare;
		}
		
		private void FbLoginCallback(FBResult _result)
		{
			// Restores input; the 0.0 recovery argument has no effect when enabling.
			myOwner.EnableTouches(true, 0.0f);
			
			if (FB.IsLoggedIn)
			{
				FacebookManager.instance.OnLoggedIn();
				FacebookManager.instance.OnGetUserData += OnFacebookShare;
			}
		}
		
		private void CloseSharePopup() {
			ShowShareButtons(false, true);
		}
		#endregion
	}
	#endregion
	
	#region ProfileState
	/// <summary>
	/// Registered with the FSM but adds nothing to FSMState.
	/// </summary>
	[System.Serializable]
	public class ProfileState : FSM.FSMState 
	{
	}
	#endregion
	
	#region SelectCarState
	/// <summary>
	/// Car picker. Init builds one button per car, once; Enter previews the equipped car. Tapping a
	/// button builds that car and, through CarSelected, fills its labels and its buy, select,
	/// customize and upgrade options. Detail tabs move the camera to the car or a weapon and show
	/// stats in a 3D panel. Buying saves the car, equips it and plays CarBoughtState.
	/// </summary>
	[System.Serializable]
	public class SelectCarState : FSM.FSMState 
	{
		/// <summary>
		/// OnCarSelected is raised at the end of CarSelected, and OnCarBought at the start of
		/// ForceBuyCar, before the save game changes.
		/// </summary>
		public delegate void OnCarSelect();
		public event OnCarSelect OnCarSelected;
		public delegate void OnCarBuy();
		public event OnCarBuy OnCarBought;
		// Owner of the state
		private MainMenu myOwner;

		public GameObject labelSelect;
		[SerializeField] private AudioClip tabClip;
		
		// Object of the graphics.
		public UIScrollView scrollView;
		[SerializeField] private GameObject carNameGrp,
						   cashGrp,
						   goldGrp,
						   offerGrp;
		[SerializeField] public GameObject carBtnPrefab, 
						   carTabBtn, weapon1TabBtn, weapon2TabBtn,
						   leftBtn, rightBtn, upgradeTierButton;
		/// <summary>
		/// One button per car, named with the car's unique code; index 0 is the scene's prefab
		/// object itself.
		/// </summary>
		public List<GameObject> carBtns;
		
		[SerializeField] private UILabel carNameLbl, carTierLbl, leftLbl, rightLbl, cashLbl, goldLbl, carLvlLbl,
						   touchToBackLbl, carNotAvailableLbl, offerLbl, prevCashLbl, prevGoldLbl;
		
		[SerializeField] private CarSkillsDetailController detailSkills;
		
		// Information to show.
		private string currentCarName;
		private CarBuilder carBuilder;
		
		/// <summary>
		/// prevTab is the open detail tab, null when none; prevCarBtn is the highlighted car
		/// button, reset on each Enter.
		/// </summary>
		private GameObject prevTab, prevCarBtn;
		private string armorStr, handlingStr, stabilityStr,
					damageStr, ammoStr, precisionStr,
					aimingTimeStr, tierStr;
		/// <summary>
		/// selectedCar is the CarBuilder entry for currentCarName, refreshed in CarSelected.
		/// currentCarName is the previewed car, which may differ from saveGame.currentCar, the
		/// equipped one, until SelectOwnedCar equips it.
		/// </summary>
		private CarBuilder.GarageCar selectedCar;
		/// <summary>
		/// Prices shown for the previewed car after any discount; BuyCar charges these.
		/// </summary>
		private int cashPrice, goldPrice;
		private float discount;
		
		/// <summary>
		/// Absolute anchor offsets (x = left, y = right) of the left and right buttons. They are
		/// captured in Init so ShowOwnedOptions can move the left button into the right one's slot
		/// and back.
		/// </summary>
		private Vector2 leftPos, rightPos;
		/// <summary>
		/// Set in ShowOwnedOptions; taps on a button that is fading out are ignored.
		/// </summary>
		private bool btnRightHiding = false, btnLeftHiding = false;
		
		#region Public functions
		
		/// <summary>
		/// True while the save game holds free car tickets.
		/// </summary>
		private bool hasFreeTicket { get { return myOwner.saveGame.freeCars > 0; } }
		
		// Overrided function of the FSMState, is called one time.
		public override void Init()
		{
			// Runs once: records the button anchors, sets up the HUD followers and builds the car
			// list.
			myOwner = owner as MainMenu;
			UIWidget _leftBtnWidget = leftBtn.GetComponent<UIWidget>();
			UIWidget _rightBtnWidget = rightBtn.GetComponent<UIWidget>();
			leftPos = new Vector2(_leftBtnWidget.leftAnchor.absolute, _leftBtnWidget.rightAnchor.absolute);
			rightPos = new Vector2(_rightBtnWidget.leftAnchor.absolute, _rightBtnWidget.rightAnchor.absolute);
			// Static setup of UITransformFollower with the world and HUD cameras; the detail tab
			// buttons follow the car through it.
			UITransformFollower.Setup(Camera.main, myOwner.hudCamera);

			// That's only the first time.
			currentCarName = myOwner.saveGame.currentCar;
			// With _showAllCars true the skip below never fires, so blocked cars are listed too,
			// marked with a red light.
			bool _showAllCars = true;
			carBuilder = myOwner.carBuilder;
			string[] _carNames = carBuilder.GetSortedCarDisplayNames();
			string[] _carCodes = carBuilder.GetSortedCarUniqueNames();
			carBtns = new List<GameObject>();
			GameObject _wrapContent = scrollView.transform.GetChild(0).gameObject;
			OffersManager _offersManager = Blackboard.offersManager;
			for(int i = 0; i < _carNames.Length; i++) {
				if(IsCarBlocked(_carCodes[i]) && !_showAllCars) {
					continue;
				}
				// The first button reuses the prefab in place; the rest are clones added under the
				// wrap content.
				GameObject _carBtn = carBtnPrefab;
				if(i != 0) {
					_carBtn = NGUITools.AddChild(_wrapContent, carBtnPrefab);
				}
				_carBtn.name = _carCodes[i];
				_carBtn.transform.FindChild("Car Name Lbl").GetComponent<UILabel>().text = _carNames[i];

				// Only cars the player doesn't own get an offer attached.
				if(!Blackboard.saveGame.IsCarOwned(_carCodes[i]))
				{
					_carBtn.GetComponent<OfferButton>().SetOffer(OfferType.CAR, _carCodes[i], "NONE");
				}
				LowerButton _lowerBtn = _carBtn.GetComponent<LowerButton>();
				// Thumbnails arrive asynchronously through a coroutine run on the menu; the
				// button's logo is set whenever the bundle answers.
				myOwner.StartCoroutine(BundleManager.Instance.GetCarThumbnail(carBuilder.FindCar(_carCodes[i]), delegate(Texture icon) {
					_lowerBtn.logoTex = icon;
				}));
				SetLowerButtonLightColor(_carBtn);
				carBtns.Add(_carBtn);
			}
			// Sorted and reset after all buttons exist, so the wrap content lays them all out.
			_wrapContent.GetComponent<UIWrapContent>().SortBasedOnScrollMovement(false);
			scrollView.ResetPosition();
			
			// Let everything in the place of the scroll.
			detailSkills.transform.parent = null;
			
			// Unless initialState is set, everything starts hidden without animation.
			if(!initialState) {
				ShowGraphics(false, false);
				ShowOwnedOptions(false, false);
				ShowCarDetails(false, false);
			}
			
			base.Init();
		}
		
		// Overrided function of the FSMState, is called when entering the state.
		public override void Enter(Hashtable _parameters)
		{
			// Each entry starts from the equipped car, clears the open tab and the highlighted
			// button, and marks the equipped car's button.
			myOwner.lastTouchPanel.SetActive(true);
			// If the car in the previous state is different than the select before it, then select another car for the preview.
			currentCarName = myOwner.saveGame.currentCar;
			// Localized on each entry, so a language change shows up the next time.
			LocalizeStrings();
			discount = 0.0f;
			prevTab = null;
			prevCarBtn = null;
			UIEventListener.Get(carTabBtn).onClick += OnDetailTouch;
			UIEventListener.Get(weapon1TabBtn).onClick += OnDetailTouch;
			UIEventListener.Get(weapon2TabBtn).onClick += OnDetailTouch;
			UIEventListener.Get(leftBtn).onClick += OnLeftBtnTouch;
			UIEventListener.Get(rightBtn).onClick += OnRightBtnTouch;
			UIEventListener.Get(upgradeTierButton).onClick += OnUpgradeTierButton;
			UIEventListener.Get(rightLbl.gameObject).onClick += OnFloatingButtonTouch;
			for(int i = 0; i < carBtns.Count; i++) {
				UIEventListener.Get(carBtns[i]).onClick += OnSelectCarTouch;
				carBtns[i].GetComponent<LowerButton>().SelectBtn(IsCarSelected(carBtns[i].name), true);
			}
			
			ShowGraphics(true, true);
			
			// An empty name means no car is equipped; nothing is built or selected.
			if(currentCarName != string.Empty) {
				if(myOwner.playerCarObj == null) {
					// No car model yet, so the equipped car is built. CarBuilt converts here to
					// the parameterless overload, which also enables input again.
					myOwner.StartCoroutine(myOwner.BuildCar(CarBuilt, true, currentCarName, 0, 0));
				}
				else {
					// A model already exists: it is selected at once without touching input.
					CarBuilt(true);
				}
			}

			base.Enter(_parameters);
		}
		
		// Overrided function of the FSMState, called when exitting.
		public override void Exit(FSM.FSMState _nextState)
		{
			// The camera returns to its default focus, then every widget of this state fades out.
			myOwner.camController.FocusOn(null, null, null, Vector3.zero, Vector3.zero, -1.0f, 1.0f);
			ShowGraphics(false, true);
			ShowOwnedOptions(false, true);
			ShowCarDetails(false, true);
			myOwner.EnableTouches(false);
			
			// The lastTouchPanel handler exists only while a detail tab is open.
			if(prevTab != null) {
				UIEventListener.Get(myOwner.lastTouchPanel).onClick -= OnDetailTouch;
			}
			UIEventListener.Get(carTabBtn).onClick -= OnDetailTouch;
			UIEventListener.Get(weapon1TabBtn).onClick -= OnDetailTouch;
			UIEventListener.Get(weapon2TabBtn).onClick -= OnDetailTouch;
			UIEventListener.Get(leftBtn).onClick -= OnLeftBtnTouch;
			UIEventListener.Get(rightBtn).onClick -= OnRightBtnTouch;
			UIEventListener.Get(upgradeTierButton).onClick -= OnUpgradeTierButton;
			UIEventListener.Get(rightLbl.gameObject).onClick -= OnFloatingButtonTouch;
			
			for(int i = 0; i < carBtns.Count; i++) {
				UIEventListener.Get(carBtns[i]).onClick -= OnSelectCarTouch;
			}
			
			// If the previewed car isn't the equipped one, the tab buttons stop following it and
			// BuildCar(null) rebuilds; the null car name leaves the choice of car to
			// CarBuilder.CreateCar.
			if(currentCarName != myOwner.saveGame.currentCar) {
				carTabBtn.GetComponent<UITransformFollower>().SetTarget(null, Vector3.zero);
				weapon1TabBtn.GetComponent<UITransformFollower>().SetTarget(null, Vector3.zero);
				weapon2TabBtn.GetComponent<UITransformFollower>().SetTarget(null, Vector3.zero);
				myOwner.StartCoroutine(myOwner.BuildCar(null));
			}
			base.Exit(_nextState);
		}
		#endregion
		
		#region Private functions
		
		/// <summary>
		/// Shows the graphics.
		/// </summary>
		private void ShowGraphics(bool _show, bool _animated = false) {
			myOwner.PlayAlphaTween(scrollView.gameObject, _show, _animated);
		}
		
		/// <summary>
		/// Shows the owned options.
		/// </summary>
		private void ShowOwnedOptions(bool _show, bool _animated = true) {
			// Chooses which buttons appear from ownership, equip state, tier lock, free tickets
			// and discount. leftBtn buys with cash or opens upgrades, rightBtn buys with gold,
			// rightLbl is the floating select/customize/free button, and leftLbl carries the
			// upgrade text.
			discount = 0.0f;
			// The discount comes from the highlighted button's offer, 0 when there is none.
			if(prevCarBtn != null) {
				discount = prevCarBtn.GetComponent<OfferButton>().discount;
			}
			bool _showCarGrp = !string.IsNullOrEmpty(currentCarName);
			bool _isCarBlocked = IsCarBlocked();
			bool _isCarOwned = IsCarOwned();
			bool _showGoldGrp = IsCarSelected();
			bool _showOfferLbl = discount > 0;
			
			int _car_tier = 0;
			
			if(!string.IsNullOrEmpty(currentCarName))
				_car_tier = myOwner.saveGame.GetCarTier(currentCarName,true);
			int _latestSeason = myOwner.campaignManager.GetLastSeasonAvailable();
			
			// True when the car's tier already equals the last available season; the tier upgrade
			// button shows only when this is false for an owned, equipped car.
			bool _showUpgradeButton = _car_tier == _latestSeason;
			// The left button is offered for an owned, equipped car at the last tier (upgrade) and
			// for an unowned car without a free ticket (cash buy).
			bool _hasEnoughOptionsForLeft =
				!_isCarBlocked &&
				// if the car is not owned, left button showed with right button, both at one oreder depending on if the player has enough money (left button) or has free ticket (right button)
				// if the car is owned controlled by right button
				((_isCarOwned && _showGoldGrp && _showUpgradeButton)
				 ||
				 (!_isCarOwned && !hasFreeTicket));
			// Right-hand actions through rightLbl: owned cars (select or customize) and free
			// tickets.
			bool _hasEnoughOptionsForRight =
				!_isCarBlocked && (_isCarOwned || hasFreeTicket);
			bool _canBeUpgradedWithDiscount =
				!_isCarBlocked &&
					(!_isCarOwned) &&
					_showOfferLbl;
			
			// Cases with _show true. An unowned car without a ticket shows both buy buttons and
			// prices. An unowned car with a ticket shows rightLbl. An owned, equipped car below
			// the last tier shows the labels and the tier button. The same car at the last tier
			// adds leftBtn in the right-hand slot. An owned, unequipped car shows the labels. A
			// blocked car shows only the not-available label.
			bool _showRightBtn = false;
			if(!_isCarBlocked && (!_showGoldGrp || (_showGoldGrp && _showUpgradeButton))) {
				_showRightBtn = !(_show && _hasEnoughOptionsForRight);
			}
			
			
			// Kept for the touch handlers, which ignore taps on a button that is hiding.
			btnLeftHiding = !_hasEnoughOptionsForLeft;
			btnRightHiding = !_showRightBtn;
			myOwner.PlayAlphaTween(leftBtn, _show && _hasEnoughOptionsForLeft, _animated);
			myOwner.PlayAlphaTween(rightBtn, _show && _showRightBtn, _animated);
			myOwner.PlayAlphaTween(upgradeTierButton, _show && !_showUpgradeButton && _isCarOwned && _showGoldGrp, _animated);
			myOwner.PlayAlphaTween(leftLbl, _show && _hasEnoughOptionsForRight, _animated);
			myOwner.PlayAlphaTween(cashGrp, _show && !_hasEnoughOptionsForRight, _animated);
			
			//IF LEFT BUTTON IS HIDING AND RIGHT BUTTON IS NOT HIDING
			//THE RIGHT BUTTON STAYS IN THE LEFT BUTTON POSITION
			//IN THAT CASE THE RIGHT BUTTON USES THE RIGHT POSITION OF THE LEFT BUTTON
			if(_hasEnoughOptionsForLeft && _showRightBtn == false){
				// Example: an owned, equipped car at the last tier has a left button and no
				// rightBtn, so the left button takes rightPos.
				leftBtn.GetComponent<UIWidget>().leftAnchor.absolute =  (int)rightPos.x;
				leftBtn.GetComponent<UIWidget>().rightAnchor.absolute =  (int)rightPos.y;
			}
			else{
				leftBtn.GetComponent<UIWidget>().leftAnchor.absolute =  (int)leftPos.x;
				leftBtn.GetComponent<UIWidget>().rightAnchor.absolute =  (int)leftPos.y;
			}
			leftBtn.GetComponent<UIWidget>().UpdateAnchors();
			myOwner.PlayAlphaTween(rightLbl, _show && _hasEnoughOptionsForRight, _animated);
			myOwner.PlayAlphaTween(goldGrp, _show && !_hasEnoughOptionsForRight, _animated);
			myOwner.PlayAlphaTween(offerGrp, _show && _canBeUpgradedWithDiscount, _animated);
			myOwner.PlayAlphaTween(carNotAvailableLbl, _show && _isCarBlocked, _animated);
			myOwner.PlayAlphaTween(carNameGrp, _show && _showCarGrp, _animated);
			ShowDetailButtons(_show, _animated);
			
			// Prices and texts are only written when showing.
			if(!_show) {
				return;
			}
			
			cashPrice = selectedCar.cashPrice;
			goldPrice = selectedCar.goldPrice;
			// Example: a discount of 25 on 10,000 cash and 80 gold shows "-25%", the old prices
			// 10,000 and 80, and the new prices 7,500 and 60. Mathf.RoundToInt rounds halves to
			// even.
			if (_show && _canBeUpgradedWithDiscount)
            {
                float _percent = discount;
				offerLbl.text = "-" + _percent + "%";
				prevCashLbl.text = cashPrice.ToString("n0");
				prevGoldLbl.text = goldPrice.ToString("n0");
				_percent = (100.0f - _percent) * 0.01f;
				cashPrice = Mathf.RoundToInt(cashPrice * _percent);
				goldPrice = Mathf.RoundToInt(goldPrice * _percent);
            }
			// For an unowned car with a ticket, the floating label offers a free car; without a
			// ticket, the buy prices are shown and a view event is tracked.
			if(!_isCarOwned) {
				if(hasFreeTicket) {
					rightLbl.text = Localization.Get("_FREE_CAR");
				}
				else if (selectedCar != null) {
					cashLbl.text = cashPrice.ToString("n0");
					goldLbl.text = goldPrice.ToString("n0");

					new EventTracker.ViewCarTrackingInfo(currentCarName, cashPrice, goldPrice, discount);
				}
			}
			if(_isCarBlocked) {
				// Blocked cars name the season that unlocks them, 1-based: tier group 2 reads as
				// season 3.
				carNotAvailableLbl.text = Localization.Get("_carAvailableInSeason") + " " + (selectedCar.GetTierGroup() + 1);
			}
			// Owned cars: the equipped one offers customize and upgrade, the others offer select.
			if(_show && _isCarOwned) {
				if(IsCarSelected()) {
					rightLbl.text = Localization.Get("_CUSTOMIZE_CAR");
					leftLbl.text = Localization.Get("_UPGRADE_CAR");
				}
				else {
					rightLbl.text = Localization.Get("_SELECT");
				}
			}
		}
		
		/// <summary>
		/// Shows the detail buttons.
		/// </summary>
		private void ShowDetailButtons(bool _show, bool _animated = true) {
			// Tab buttons are hidden for blocked cars.
			bool __show = _show && !IsCarBlocked(currentCarName);
			myOwner.PlayAlphaTween(carTabBtn, __show, _animated);
			myOwner.PlayAlphaTween(weapon1TabBtn, __show, _animated);
			myOwner.PlayAlphaTween(weapon2TabBtn, __show, _animated);
		}
		
		/// <summary>
		/// Fades the tap-to-back label, then shows or hides the 3D stats panel for the open tab
		/// using the label's fade time. With no open tab the panel stays hidden even when _show is
		/// true. The panel is placed at the tab's anchor on the car model, then shifted, turned and
		/// scaled by that anchor's offsets for normal or special cars.
		/// </summary>
		private void ShowCarDetails(bool _show = true, bool _animated = true) {
			float _time = myOwner.PlayAlphaTween(touchToBackLbl, _show, _animated);
			_show = _show && prevTab != null;
			
			detailSkills.Toggle(_show, _time);
			if(!_show) {
				return;
			}
			
			CarSpecs _specs = selectedCar.specs;
			MenuCarConfiguration _carConfig = myOwner.GetMenuCarConfiguration();
			MenuCarConfiguration.Detail.Offsets _s;
			bool _isSpecial = selectedCar.isSpecial;
			// Stats are read at the car's tier and special flag.
			int tier = myOwner.saveGame.GetCarTier(currentCarName, true); // Get the overall level of the car.
			if(prevTab == carTabBtn) {
				_s = _carConfig.carInfo.GetOffsets(selectedCar.isSpecial);
				detailSkills.transform.position = _carConfig.carInfo.transform.position;
				detailSkills.transform.eulerAngles = _carConfig.carInfo.transform.eulerAngles;
				myOwner.StartCoroutine(detailSkills.Show(carNameLbl.text.ToUpper(),
													  	 armorStr, 		_specs.GetCarArmorValue(tier,_isSpecial),
													  	 handlingStr,	_specs.GetCarHandlingValue(tier,_isSpecial),
													  	 stabilityStr, 	_specs.GetCarStabilityValue(tier,_isSpecial),
													  	 _time));
			}
			else if(prevTab == weapon1TabBtn) {
				_s = _carConfig.weapon1Info.GetOffsets(selectedCar.isSpecial);
				detailSkills.transform.position = _carConfig.weapon1Info.transform.position;
				detailSkills.transform.eulerAngles = _carConfig.weapon1Info.transform.eulerAngles;
				myOwner.StartCoroutine(detailSkills.Show(selectedCar.primaryWeaponName,
													  	 damageStr, 	_specs.GetPrimaryDamageValue(tier,_isSpecial),
													  	 ammoStr, 		_specs.GetPrimaryAmmoValue(tier,_isSpecial),
													  	 precisionStr,	_specs.GetPrimaryPrecisionValue(tier,_isSpecial),
													  	 _time));
			}
			else {
				_s = _carConfig.weapon2Info.GetOffsets(selectedCar.isSpecial);
				detailSkills.transform.position = _carConfig.weapon2Info.transform.position;
				detailSkills.transform.eulerAngles = _carConfig.weapon2Info.transform.eulerAngles;
				myOwner.StartCoroutine(detailSkills.Show(selectedCar.secondaryWeaponName, 
													  	 damageStr, 	_specs.GetSecondaryDamageValue(tier,_isSpecial),
													  	 aimingTimeStr, _specs.GetSecondaryAmmoValue(tier,_isSpecial),
													  	 precisionStr,	_specs.GetSecondaryPrecisionValue(tier,_isSpecial),
													  	 _time));
			}
			// Offsets are added after the panel is placed at the anchor, so they are relative to
			// the anchor's world position and angles; the scale is set outright.
			detailSkills.transform.position += _s.infoPositionOffset;
			detailSkills.transform.eulerAngles += _s.infoRotationOffset;
			detailSkills.transform.localScale = _s.infoScale;
		}
		
		/// <summary>
		/// Event listener for select a car tab.
		/// </summary>
		private void OnDetailTouch(GameObject _target) {
			SelectCarTab(_target);
		}
		
		/// <summary>
		/// Event listener for select or owning the selected car.
		/// </summary>
		private void OnFloatingButtonTouch(GameObject _target) {
			// Floating button (rightLbl): spends a free ticket to get an unowned car, opens
			// customize for the equipped car, or equips an owned one.
			if(!IsCarOwned()) {
				if(hasFreeTicket) {
					// The ticket is taken before ForceBuyCar saves the purchase.
					myOwner.saveGame.freeCars--;
					ForceBuyCar();
				}
				else {
					Debug.LogError("Touched the Select/Buy Car floating button with a not owned car without tickets: that's not possible!");
				}
			}
			else if(IsCarSelected()) {
				ChangeState(myOwner.customizeCarState);
			}
			else {
				SelectOwnedCar();
			}
		}
		
		/// <summary>
		/// Buys an unowned car with cash or opens the upgrade screen for the equipped one; an
		/// owned, unequipped car does nothing here.
		/// </summary>
		private void OnLeftBtnTouch(GameObject _target) {
			//SI EL BOTON ESTA HIDEANDOSE NO HACER NADA
			if(btnLeftHiding == true)
				return;
			
			
			if(!IsCarOwned()) {
				BuyCar(true);
			}
			else if (IsCarSelected())
			{
				ChangeState(myOwner.upgradeCarState);
			}
		}
		
		/// <summary>
		/// Buys an unowned car with a ticket or with gold; otherwise acts like the floating button.
		/// </summary>
		private void OnRightBtnTouch(GameObject _target) {
			//SI EL BOTON ESTA HIDEANDOSE NO HACER NADA
			if(btnRightHiding == true)
				return;
			
			if(!IsCarOwned()) {
				if(hasFreeTicket) {
					myOwner.saveGame.freeCars--;
					ForceBuyCar();
				}
				else {
					BuyCar(false);
				}
			}
			else if(IsCarSelected()) {
				ChangeState(myOwner.customizeCarState);
			}
			else {
				SelectOwnedCar();
			}
		}
		
		/// <summary>
		/// Opens the tier upgrade popup for the equipped car; the handlers added here are removed
		/// together when it closes.
		/// </summary>
		private void OnUpgradeTierButton(GameObject _target) {
			UpgradeTierPopup popup = myOwner.upgradeTierPopup as UpgradeTierPopup;
			popup.Setup( myOwner.saveGame.currentCar, myOwner );
			myOwner.ShowPopup( myOwner.upgradeTierPopup );
			popup.OnTierUpgraded += HandleOnTierUpgraded;
			popup.OnClose += TierUpgradePopUpClosed;
		}
		
		private void TierUpgradePopUpClosed()
		{
			UpgradeTierPopup popup = myOwner.upgradeTierPopup as UpgradeTierPopup;
			popup.OnClose -= TierUpgradePopUpClosed;
			popup.OnTierUpgraded -= HandleOnTierUpgraded;
		}
		
		private void HandleOnTierUpgraded()
		{
			// Refreshes the labels and options after a tier upgrade.
			CarSelected();
		}
		
		private void OnCashTouch(GameObject _target) {
			BuyCar(true);
		}
		
		private void OnGoldTouch(GameObject _target) {
			BuyCar(false);
		}
		
		private void OnSelectCarTouch(GameObject _target) {
			SelectCar(_target);
		}
		
		/// <summary>
		/// Callback after BuildCar finishes; also enables input again.
		/// </summary>
		private void CarBuilt() {
			CarBuilt(false);
		}
		
		/// <summary>
		/// Centers the list on the previewed car's button and selects it, which highlights it and
		/// fills the car data.
		/// </summary>
		private void CarBuilt(bool _isForced) {
			if(!_isForced) {
				myOwner.EnableTouches(true);
			}
			scrollView.transform.GetChild(0).GetComponent<UICenterOnChild>().CenterOn(GetCarButtonFromName(currentCarName).transform);

			// We need this, if not the demo doesn't load the selected car.
			SelectCar(GetCarButtonFromName(currentCarName));

		}
		#endregion
		
		#region Pr, Fu Functions
		
		private void SetLowerButtonLightColor(GameObject _btn) {
			// Precedence: a blocked car is red even if owned; otherwise the equipped car is green,
			// other owned cars blue and the rest white.
			LowerButton.LowerLight _lightColor = LowerButton.LowerLight.WHITE; // Red = Locked, Green = Current, Blue = Owned;
			if(IsCarBlocked(_btn.name)) {
				_lightColor = LowerButton.LowerLight.RED;
			}
			else if(IsCarOwned(_btn.name)) {
				if(IsCarSelected(_btn.name)) {
					_lightColor = LowerButton.LowerLight.GREEN;
				}
				else {
					_lightColor = LowerButton.LowerLight.BLUE;
				}
			}
			_btn.GetComponent<LowerButton>().ChangeOnOffColor(_lightColor, _lightColor);
		}
		
		private bool IsCarOwned(string _carName = null) {
			if(_carName == null) {
				_carName = currentCarName;
			}
			return myOwner.saveGame.IsCarOwned(_carName);
		}
		
		/// <summary>
		/// "Selected" here means equipped in the save game.
		/// </summary>
		private bool IsCarSelected(string _carName = null) {
			if(_carName == null) {
				_carName = currentCarName;
			}
			return (_carName == myOwner.saveGame.currentCar);
		}
		
		/// <summary>
		/// A car is blocked when its tier is above the latest season unlocked in the selected
		/// campaign, unless Blackboard.unlockAllCars is set. Example: with season 1 unlocked, a
		/// tier 2 car is blocked and a tier 1 car is not. An empty name falls back to
		/// currentCarName, and if that is empty too the car counts as blocked.
		/// </summary>
		private bool IsCarBlocked(string _carName = null) {
			// If the car can be unlocked from the beginning then return false.
			if(Blackboard.Instance.unlockAllCars) {
				return false;
			}
			
			if(string.IsNullOrEmpty(_carName)) {	// If car name is null, is because the currentcar name is an empty string!
				_carName = currentCarName;
				if(string.IsNullOrEmpty(_carName)) {
					return true;
				}
			}
			
			int _curSeason = myOwner.saveGame.GetLatestSeasonUnlocked(myOwner.campaignManager.SelectedCampaign.id);
			return (myOwner.saveGame.GetCarTier(_carName, true) > _curSeason);
		}
		private void LocalizeStrings()
		{
			armorStr = Localization.Get("_armor");			handlingStr = Localization.Get("_handling");
			stabilityStr = Localization.Get("_stability");	damageStr = Localization.Get("_damagePerSecond");
			ammoStr = Localization.Get("_ammo");			precisionStr = Localization.Get("_precision");
			aimingTimeStr = Localization.Get("_aimingTime");	tierStr = Localization.Get("_TIER");
		}
		
		/// <summary>
		/// Highlights _carBtn and previews its car. A different car name starts a rebuild whose
		/// callback is CarSelected; the same name goes to CarSelected at once. Tapping the
		/// highlighted button again does nothing.
		/// </summary>
		private void SelectCar(GameObject _carBtn) {
			if(prevCarBtn == _carBtn) {
				return;
			}
			
			if(prevCarBtn != null) {
				prevCarBtn.GetComponent<LowerButton>().SelectBtn(false, false);
			}
			prevCarBtn = _carBtn;
			prevCarBtn.GetComponent<LowerButton>().SelectBtn(true, false);

			// If the currenst selected option is different than the last selected option then build the car.
			if(currentCarName != _carBtn.name) {
				currentCarName = _carBtn.name;
				myOwner.StartCoroutine(myOwner.BuildCar(CarSelected, true, currentCarName));
			}
			else {
				CarSelected();
			}
		}

		/// <summary>
		/// During BUY_UI_BLOCK the tap-here hint is shown on each update only while a tier 0 car is
		/// previewed.
		/// </summary>
		public override void Update()
		{
			//AD HOC CODE BEGIN
			if (TutorialManager.Instance.activeStage == TutorialManager.Stages.BUY_UI_BLOCK)
			{

				if (myOwner.saveGame.GetCarTier(currentCarName, true) != 0)
				{
					myOwner.tutorialTapHere.SetActive(false);
				}
				//ENABLE THE HIGHLIGHT ONLY IF AN AFFORDABLE CAR IS SELECTED
				else
				{
					myOwner.tutorialTapHere.SetActive(true);
				}
			}
			//AD HOC CODE END

			base.Update();
		}

		/// <summary>
		/// Fills the labels for currentCarName, points the three tab buttons at the model's
		/// anchors, closes any open tab and refreshes the options. The model must already be built,
		/// since GetMenuCarConfiguration reads it.
		/// </summary>
		private void CarSelected() {
			selectedCar = carBuilder.GetCar(currentCarName);
			carNameLbl.text = selectedCar.displayName;
			// Shows the car's value from the save game; special cars get " SP+" appended.
			carLvlLbl.text = myOwner.saveGame.GetCarValue(currentCarName).ToString();
			if(selectedCar.isSpecial) {
				carLvlLbl.text += " SP+";
			}
			// Tiers are stored 0-based, so tier 0 is shown with the number 1.
			carTierLbl.text = tierStr +" "+ (myOwner.saveGame.GetCarTier(currentCarName, true) + 1).ToString();
			MenuCarConfiguration _carConfiguration = myOwner.GetMenuCarConfiguration();
			carTabBtn.GetComponent <UITransformFollower>().SetTarget(_carConfiguration.carInfo .transform, _carConfiguration.carInfo .buttonPositionOffset);
			weapon1TabBtn.GetComponent<UITransformFollower>().SetTarget(_carConfiguration.weapon1Info.transform, _carConfiguration.weapon1Info.buttonPositionOffset);
			weapon2TabBtn.GetComponent<UITransformFollower>().SetTarget(_carConfiguration.weapon2Info.transform, _carConfiguration.weapon2Info.buttonPositionOffset);
			SelectCarTab(null);
			ShowOwnedOptions(true, true);
			
			if(OnCarSelected != null) {
				OnCarSelected();
			}
		}
		
		/// <summary>
		/// Opens or closes a detail tab; passing the open tab, lastTouchPanel or null closes it.
		/// Opening hooks lastTouchPanel so a tap on the scene closes the tab, hides the tab buttons
		/// and moves the camera to the anchor; the stats panel appears when the camera arrives.
		/// Closing unhooks lastTouchPanel and returns the camera. Example: tapping the car tab
		/// opens it and hooks the panel; tapping the scene then passes lastTouchPanel, which
		/// becomes null and unhooks it.
		/// </summary>
		private void SelectCarTab(GameObject _tab) {
			if(prevTab == _tab || _tab == myOwner.lastTouchPanel) {
				_tab = null;
			}
			
			bool _hadPrevTab = prevTab != null;
			prevTab = _tab;
			bool _hasPrevTab = prevTab != null;
			
			if(_hasPrevTab) {
				UIEventListener.Get(myOwner.lastTouchPanel).onClick += OnDetailTouch;
				EventTracker.Instance.SimpleLog("Show detail car or weapon", null);
			}
			else if(_hadPrevTab) {
				UIEventListener.Get(myOwner.lastTouchPanel).onClick -= OnDetailTouch;
			}
			
			ShowDetailButtons(!_hasPrevTab, true);
			ShowCarDetails(false, true);
			
			if(prevTab == null) {
				myOwner.camController.FocusOn(null, null, null, Vector3.zero, Vector3.zero, -1.0f, 1.0f);
			}
			else {
				SoundManager.Instance.PlaySound(tabClip);
				MenuCarConfiguration _carConfiguration = myOwner.GetMenuCarConfiguration();
				// Passed as FocusOn's first argument, the slot BossShowState uses to show its
				// labels once the camera stops.
				System.Action _actionIfCar = delegate() {
					ShowCarDetails(true, true);
				};
				
				if(prevTab == carTabBtn) {
					MenuCarConfiguration.Detail.Offsets _s = _carConfiguration.carInfo.GetOffsets(selectedCar.isSpecial);
					myOwner.camController.FocusOn(_actionIfCar, null, _carConfiguration.carInfo.transform, _s.camPositionOffset, _s.camRotationOffset, _s.camDistance, 1.0f);
				}
				else if(prevTab == weapon1TabBtn) {
					MenuCarConfiguration.Detail.Offsets _s = _carConfiguration.weapon1Info.GetOffsets(selectedCar.isSpecial);
					myOwner.camController.FocusOn(_actionIfCar, null, _carConfiguration.weapon1Info.transform, _s.camPositionOffset, _s.camRotationOffset, _s.camDistance, 1.0f);
				}
				else {
					MenuCarConfiguration.Detail.Offsets _s = _carConfiguration.weapon2Info.GetOffsets(selectedCar.isSpecial);
					myOwner.camController.FocusOn(_actionIfCar, null, _carConfiguration.weapon2Info.transform, _s.camPositionOffset, _s.camRotationOffset, _s.camDistance, 1.0f);
				}
			}
		}
		
		/// <summary>
		/// Buys the previewed car with the chosen currency; amounts are passed negative as debits.
		/// A successful direct buy uses up the button's discount. If the player can't pay, the
		/// other currency is tried: if affordable, a popup offers it with ForceBuyCar as the
		/// action; otherwise the shop opens.
		/// </summary>
		private void BuyCar(bool _isCash) {
			int _price = (_isCash) ? cashPrice : goldPrice;
			if(Blackboard.Instance.BuyIfMoneyIsEnough(-_price, _isCash, discount)) {
				if(discount > 0)
				{
					prevCarBtn.GetComponent<OfferButton>().RemoveDiscount();
				}
				discount = 0;
				ForceBuyCar();
			}
			else {
				int _otherPrice = (_isCash) ? goldPrice : cashPrice;
				if(myOwner.saveGame.HasMoneyEnough(-_otherPrice, !_isCash)) {
					myOwner.ShowBuyUsingOtherMoneyPopup(!_isCash, _otherPrice, _price, discount, "_BUY_CAR", ForceBuyCar);
				}
				else {
					myOwner.ShowShopPopup("Buy Car",true);	
				}
			}
		}
		
		/// <summary>
		/// Raises OnCarBought, saves the purchase, equips the car and plays the purchase cinematic,
		/// which reads the equipped car's name and tier from the save game. Callers spend any
		/// ticket first.
		/// </summary>
		private void ForceBuyCar() {
			if(OnCarBought != null) {
				OnCarBought();
			}
			
			myOwner.saveGame.BuyCar(currentCarName);
			SelectOwnedCar();
			
			ChangeState(myOwner.carBoughtState);
		}
		
		/// <summary>
		/// Equips currentCarName, recolours the buttons of the old and new equipped car, refreshes
		/// the options and tells the customize and upgrade states about the new car.
		/// </summary>
		private void SelectOwnedCar() {
			string prevCarName = myOwner.saveGame.currentCar;
			myOwner.saveGame.EquipCar(currentCarName);
			// An empty previous name means no car was equipped, so there is no old button to
			// recolour.
			if(prevCarName != string.Empty) {
				GameObject _g = GetCarButtonFromName(prevCarName);
				SetLowerButtonLightColor(_g);
			}
			GameObject _button = prevCarBtn;
			SetLowerButtonLightColor(_button);
			
			ShowOwnedOptions(true, true);
			
			myOwner.customizeCarState.UpdateSkins(currentCarName);
			myOwner.upgradeCarState.UpdateCar(currentCarName);
		}
		#endregion
		
		/// <summary>
		/// Returns the car button from the name provided.
		/// </summary>
		private GameObject GetCarButtonFromName(string _name) {
			// Linear search by unique code; a miss logs an error and returns null.
			for(int i = 0; i < carBtns.Count; i++) {
				if(carBtns[i].name == _name) {
					return carBtns[i];
				}
			}
			Debug.LogError("Button '" + _name + "' doesn't exist!");
			return null;
		}
	}
	#endregion
	
	#region UpgradeCarState
	/// <summary>
	/// Upgrade screen for the equipped car. The spec buttons come from
	/// UpgradeCarController.specObjs, followed by a copilot button that jumps to
	/// SelectCopilotState. Paying starts a timed upgrade task; a rush price in gold completes it at
	/// once, and a rewarded video can shorten it. UpdateSpecTasks marks each spec available,
	/// unavailable or disabled.
	/// </summary>
	[System.Serializable]
	public class UpgradeCarState : FSM.FSMState 
	{
		public delegate void OnUpgradeSelect();
		public event OnUpgradeSelect OnUpgradeSelected;
		public delegate void OnUpgradeBuy();
		public event OnUpgradeBuy OnUpgradeBought;
		// Owner of the state
		private MainMenu myOwner;
		
		[SerializeField] private AudioClip startUpgradeClip;
		
		// Object of the graphics.
		[SerializeField] private GameObject leftWindowGrp, rightWindowGrp;
		[SerializeField] private UIScrollView scrollView;
		[SerializeField] public UpgradeCarController upgradeCarController;
		[SerializeField] private GameObject illWaitBtn, upgradeNowBtn;
		[SerializeField] private UILabel upgradeNowBtnPriceLbl;
		[SerializeField] private DRWindow upgradeNowPopup;
		
		private GameObject prevBtn;
		private CarSpecs.SpecType specType;
		/// <summary>
		/// Spec buttons in specObjs order, then upgradeCopilotBtn as the last entry; rebuilt on
		/// each Enter.
		/// </summary>
		public GameObject[] btns;
		public GameObject upgradeCopilotBtn;
		
		/// <summary>
		/// Gold price to finish the current upgrade now, set by ForceUpgrade.
		/// </summary>
		private int upgradeNowGoldPrice;
		private bool isUpgradeAvailable;
		private CarBuilder.GarageCar upgradingCar;
		
		#region Public functions
		
		// Overrided function of the FSMState, is called one time.
		public override void Init()
		{
			// Only hidden positions are given here: the left window 0.6 of its width past the left
			// edge and the right window past the right edge. Example: a 400-wide right window with
			// SCREEN_RIGHT 641 hides at x 881.
			myOwner = owner as MainMenu;
			
			// Put the window Position and the window hidding position.
			leftWindowGrp.AddComponent<HOTweenPosition>().Setup(
				new Vector3(myOwner.SCREEN_LEFT - (leftWindowGrp.GetComponent<UIWidget>().width  * 0.6f), leftWindowGrp.transform.localPosition.y, 0.0f),
				EaseType.EaseOutCubic, 0.5f);
			rightWindowGrp.AddComponent<HOTweenPosition>().Setup(
				new Vector3(myOwner.SCREEN_RIGHT + (rightWindowGrp.GetComponent<UIWidget>().width * 0.6f), rightWindowGrp.transform.localPosition.y, 0.0f),
				EaseType.EaseOutCubic, 0.5f);
			
			ShowGraphics(false, false);
			
			upgradeCarController.Initialize();
			// Offers for the equipped car's specs are set here once, and again from SelectOwnedCar
			// when the car changes.
			UpdateCar(myOwner.saveGame.currentCar);
			
			base.Init();
		}
		
		// Overrided function of the FSMState, is called when entering the state.
		public override void Enter(Hashtable _parameters)
		{
			// lastTouchPanel is off here, so scene taps don't reach the handlers other states
			// attach to it.
			myOwner.lastTouchPanel.SetActive(false);
			prevBtn = null;
			upgradingCar = myOwner.carBuilder.GetCar(myOwner.saveGame.currentCar);
			
			ShowLowerBar(true);
			ShowGraphics(true, true);
			scrollView.ResetPosition();
			upgradeCarController.Enter(upgradingCar);
			
			UIEventListener.Get(upgradeCarController.cashBtn).onClick += OnCashTouch;
			UIEventListener.Get(upgradeCarController.goldBtn).onClick += OnGoldTouch;
			UIEventListener.Get(upgradeCarController.upgradeNowBtn).onClick += OnForceUpgradeNowTouch;
			UIEventListener.Get(upgradeCarController.reduceTimeBtn).onClick += OnReduceTimePressed;
			UIEventListener.Get(upgradeCarController.freeUpgradeBtn).onClick += OnFreeUpgradeTouch;
			UIEventListener.Get(upgradeCarController.upgradeTierBtn).onClick += OnUpgradeTierTouch;
			UIEventListener.Get(illWaitBtn).onClick += OnIllWaitTouch;
			UIEventListener.Get(upgradeNowBtn).onClick += OnPopupUpgradeNowTouch;
			myOwner.saveGame.onCarUpgradeFinished += OnCarUpgraded;
			
			// Save the specs and the btns in a list to look and control the status of them!
			btns = new GameObject[upgradeCarController.specObjs.Length + 1];
			CarSpecs.SpecType _initialSpec = Blackboard.Instance.upgradeInitialSpec;
			// MapState.OnRaceTouch writes a required spec here before switching, so that spec
			// opens first.
			Blackboard.Instance.upgradeInitialSpec = CarSpecs.SpecType.PRIMARY_WEAPON; // This is only for the first time!
			int _initialIndex = 0;
			for(int i = 0; i < upgradeCarController.specObjs.Length; i++) {
				GameObject _specBtn = upgradeCarController.specObjs[i].button;
				CarSpecs.SpecType _curSpecType = _specBtn.GetComponent<SpecButton>().specType;
				// Levels are keyed by the spec enum's name.
				int _curSpecLevel = myOwner.saveGame.GetSpecsLevels()[_curSpecType.ToString()];
				// Level 5 is the maximum throughout this state: such buttons get a red off colour
				// and are disabled.
				LowerButton.LowerLight _colorOffState = (_curSpecLevel == 5) ? LowerButton.LowerLight.RED : LowerButton.LowerLight.WHITE;
				bool _isOnSate = _initialSpec == _curSpecType;
				if(_isOnSate) {
					// If no spec matches the requested one, the first button opens.
					_initialIndex = i;
				}
				LowerButton _lowerBtn = _specBtn.GetComponent<LowerButton>();
				_lowerBtn.ChangeOnOffColor(LowerButton.LowerLight.GREEN, _colorOffState);
				_lowerBtn.SelectBtn(_isOnSate, true);
				UIEventListener.Get(_specBtn).onClick += OnLowerBtnTouch;
				btns[i] = _specBtn;
			}
			btns[btns.Length - 1] = upgradeCopilotBtn;
			
			UIEventListener.Get(upgradeCopilotBtn).onClick += OnLowerBtnTouch;
			upgradeCopilotBtn.GetComponent<LowerButton>().ChangeOnOffColor(LowerButton.LowerLight.GREEN, LowerButton.LowerLight.WHITE);
			upgradeCopilotBtn.GetComponent<LowerButton>().SelectBtn(false, true);
			
			// Availability is computed before the first selection.
			UpdateSpecTasks();
			GameObject _prevBtn = upgradeCarController.specObjs[_initialIndex].button;
			// prevBtn is null after the reset above, so this call always selects the button.
			OnLowerBtnTouch(_prevBtn);

			base.Enter(_parameters);
		}
		
		// Overrided function of the FSMState, called when exitting.
		public override void Exit(FSM.FSMState _nextState)
		{
			// The handlers added in Enter are removed here.
			upgradeCarController.Exit();
			myOwner.EnableTouches(false);
			UIEventListener.Get(upgradeCarController.cashBtn).onClick -= OnCashTouch;
			UIEventListener.Get(upgradeCarController.goldBtn).onClick -= OnGoldTouch;
			UIEventListener.Get(upgradeCarController.upgradeNowBtn).onClick -= OnForceUpgradeNowTouch;
			UIEventListener.Get(upgradeCarController.reduceTimeBtn).onClick -= OnReduceTimePressed;
			UIEventListener.Get(upgradeCarController.freeUpgradeBtn).onClick -= OnFreeUpgradeTouch;
			UIEventListener.Get(upgradeCarController.upgradeTierBtn).onClick -= OnUpgradeTierTouch;
			UIEventListener.Get(illWaitBtn).onClick -= OnIllWaitTouch;
			UIEventListener.Get(upgradeNowBtn).onClick -= OnPopupUpgradeNowTouch;
			myOwner.saveGame.onCarUpgradeFinished -= OnCarUpgraded;
			
			for(int i = 0; i < btns.Length; i++) {
				UIEventListener.Get(btns[i]).onClick -= OnLowerBtnTouch;
			}
			
			ShowGraphics(false, true);
			// The lower bar stays on screen except when heading to the map.
			ShowLowerBar(_nextState != myOwner.mapState);

			base.Exit(_nextState);
		}
		#endregion
		
		#region Private functions
		
		private void ShowUpgradeNowButtons(bool _show, bool _animated) {
			myOwner.PlayAlphaTween(illWaitBtn, _show, _animated);
			myOwner.PlayAlphaTween(upgradeNowBtn, _show, _animated);
		}
		/// <summary>
		/// Shows the graphics.
		/// </summary>
		private void ShowGraphics(bool _show, bool _animated = false) {
			myOwner.PlayPositionTween(leftWindowGrp, _show, _animated);
			myOwner.PlayPositionTween(rightWindowGrp, _show, _animated);
			myOwner.PlayAlphaTween(scrollView.gameObject, _show, _animated);
			// The upgrade-now buttons are reset hidden on every call.
			ShowUpgradeNowButtons(false, false);
		}
		
		private void ShowLowerBar(bool _show, bool _animated = true) {
			myOwner.PlayPositionTween(myOwner.lowerBar.gameObject, _show, _animated);
		}
		#endregion
		
		#region EventListeners

		/// <summary>
		/// Event listener for select a spec button tab.
		/// </summary>
		private void OnLowerBtnTouch(GameObject _target) {
			// Re-tapping the open button does nothing. A spec button selects that spec with its
			// own offer discount. The copilot button, which has no SpecButton, switches to
			// SelectCopilotState. OnUpgradeSelected fires either way.
			if(_target == prevBtn) {
				return;
			}
			
			if(prevBtn != null) {
				prevBtn.GetComponent<LowerButton>().SelectBtn(false, false);
			}
			prevBtn = _target;
			prevBtn.GetComponent<LowerButton>().SelectBtn(true, false);
			
			SpecButton _specBtn = prevBtn.GetComponent<SpecButton>();
			if(_specBtn != null) {
				specType = prevBtn.GetComponent<SpecButton>().specType;
				upgradeCarController.SelectUpgradingObj(specType, _target.GetComponent<OfferButton>().discount);
			}
			else {
				myOwner.Fsm.ChangeState(myOwner.selectCopilotState);
			}

			if(OnUpgradeSelected != null) {
				OnUpgradeSelected();
			}
		}
		
		/// <summary>
		/// Event listener for upgrade using money (cash or gold).
		/// </summary>
		private void OnCashTouch(GameObject _target) {
			Upgrade(true);
		}
		
		/// <summary>
		/// Event listener for upgrade using money (cash or gold).
		/// </summary>
		private void OnGoldTouch(GameObject _target) {
			Upgrade(false);
		}
		
		/// <summary>
		/// Event listener for closing the upgrade now popup.
		/// </summary>
		private void OnIllWaitTouch(GameObject _target) {
			ForceClosePopup();
		}
		
		/// <summary>
		/// Event listener for force upgrade now button.
		/// </summary>
		private void OnForceUpgradeNowTouch(GameObject _target) {
			UpgradeNow(false);
		}
		
		private void OnReduceTimePressed(GameObject _target)
		{
			// Sends an analytics design event, shows a loading popup and asks for a rewarded
			// video. Success shortens the wait through VideoOk and closes the popup; failure just
			// closes it.
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("VideoClicked:UpgradeWaitTime");
			myOwner.ShowPopup(myOwner.infoPopup);
			(myOwner.infoPopup as InfoPopup).SetupWithoutLocalization("INFO", "Loading", true);
			
			FyberManager.Instance.LoadVideoReward(
				() =>
				{
					upgradeCarController.VideoOk();
					myOwner.infoPopup.Close();
				},
				myOwner.infoPopup.Close);
		}
		
		/// <summary>
		/// Event listener for using the free upgrade offered by facebook.
		/// </summary>
		private void OnFreeUpgradeTouch(GameObject _target) {
			// A free upgrade has no waiting time.
			myOwner.saveGame.freeUpgrades--;
			ForceUpgrade(0);
		}
		
		/// <summary>
		/// Event listener for overall upgrading the car.
		/// </summary>
		private void OnUpgradeTierTouch(GameObject _target) {
			UpgradeTierPopup popup = myOwner.upgradeTierPopup as UpgradeTierPopup;
			// isUpgradeAvailable records what Setup returns.
			isUpgradeAvailable = popup.Setup(myOwner.saveGame.currentCar, myOwner);
			myOwner.ShowPopup(myOwner.upgradeTierPopup);
			popup.OnTierUpgraded += HandleOnTierUpgraded;
			popup.OnClose += HandleTierUpgradeClosed;
		}
		
		private void HandleOnTierUpgraded()
		{
			// After a tier upgrade, the availability, car level and the open spec's prices are
			// refreshed.
			UpdateSpecTasks();
			upgradeCarController.UpdateCarLevelAndSpec(myOwner.saveGame.GetCarValue(null));
			upgradeCarController.SelectUpgradingObj(specType, prevBtn.GetComponent<OfferButton>().discount);
		}
		
		private void HandleTierUpgradeClosed()
		{
			UpgradeTierPopup popup = myOwner.upgradeTierPopup as UpgradeTierPopup;
			popup.OnTierUpgraded -= HandleOnTierUpgraded;
			popup.OnClose -= HandleTierUpgradeClosed;
		}
		
		/// <summary>
		/// Event listener for the upgrade now button of the popup.
		/// </summary>
		private void OnPopupUpgradeNowTouch(GameObject _target) {
			UpgradeNow(true);
			ForceClosePopup();
		}
		#endregion
		
		/// <summary>
		/// Updates all spec tasks.
		/// </summary>
		private void UpdateSpecTasks() {
			// Sets each button's availability. Level 5 is DISABLED, and an active upgrade task for
			// that spec makes it UNAVAILABLE. Otherwise it is AVAILABLE, unless there are no free
			// upgrades and neither currency covers the next level's price, which makes it
			// DISABLED.
			DRSaveGame sg = myOwner.saveGame;
			CarSpecs _carSpecs = upgradingCar.specs;
			Dictionary<string, int> _specsLevels = sg.GetSpecsLevels();
			for(int i = 0; i < btns.Length; i++) {
				UpgradeAvailability _upgradeAvailability = btns[i].GetComponent<UpgradeAvailability>();
				if(_upgradeAvailability == null) {
					// The loop uses return, not continue: the first button without
					// UpgradeAvailability ends the whole pass.
					return;
				}
				CarSpecs.SpecType _specType = _upgradeAvailability.GetComponent<SpecButton>().specType;
				CarSpecs.UpgradingSpec _upgradingSpec = _carSpecs.GetSpec(_specType);
				int _nextLevel = _specsLevels[_specType.ToString()];
				if(_nextLevel == 5) {
					_upgradeAvailability.SetAvailable(UpgradeAvailability.UPGRADE_AVAILABILITY.DISABLED);
				}
				else {
					Task<TaskTypes> _task = Blackboard.taskManager.GetFirstActiveTask(upgradingCar, upgradeCarController.GetTaskType(_specType));
					if(_task == null) {
						// Prices are looked up for the next level, so a spec at level 2 is priced
						// at level 3.
						_nextLevel++;
						if(sg.freeUpgrades == 0 &&
							!sg.HasMoneyEnough(_upgradingSpec.GetSpecPrice(true, _nextLevel), true) &&
							!sg.HasMoneyEnough(_upgradingSpec.GetSpecPrice(false, _nextLevel),false) ) {
							_upgradeAvailability.SetAvailable(UpgradeAvailability.UPGRADE_AVAILABILITY.DISABLED);
						}
						else {
							_upgradeAvailability.SetAvailable(UpgradeAvailability.UPGRADE_AVAILABILITY.AVAILABLE);
						}
					}
					else {
						_upgradeAvailability.SetAvailable(UpgradeAvailability.UPGRADE_AVAILABILITY.UNAVAILABLE);
					}
				}
			}
		}
		
		public void UpdateCar(string _carName) {
			// An empty name means no car, so there is nothing to set.
			if(_carName == string.Empty) {
				return;
			}
			OffersManager _offersManager = Blackboard.offersManager;
			for(int i = 0; i < upgradeCarController.specObjs.Length; i++) {
				UpgradeCarController.SpecObj _specObj = upgradeCarController.specObjs[i];
				_specObj.button.GetComponent<OfferButton>().SetOffer(OfferType.CAR_UPGRADE, _carName, _specObj.type.ToString());
			}
		}
		
		private void OnCarUpgraded(string _carName, CarSpecs.SpecType _specType, int _specLevel, int _carLevel) {
			// Only upgrades of the equipped car matter; finishing the spec shown now closes the
			// upgrade-now popup.
			if(_carName == myOwner.saveGame.currentCar) {
				if(specType == _specType) {
					ForceClosePopup();
				}
				UpdateSpecTasks();
			}
		}
		
		/// <summary>
		/// Same payment flow as buying a car: pay directly, then offer the other currency through a
		/// popup, then open the shop. Prices and discount come from the controller.
		/// </summary>
		private void Upgrade(bool _isCash) {
			int _price = upgradeCarController.GetPrice(_isCash);
			if(Blackboard.Instance.BuyIfMoneyIsEnough(-_price, _isCash, upgradeCarController.discount)) {
				ForcePaidUpgrade(_isCash);
			}
			else {
				int _otherPrice = upgradeCarController.GetPrice(!_isCash);
				if(myOwner.saveGame.HasMoneyEnough(-_otherPrice, !_isCash)) {
					myOwner.ShowBuyUsingOtherMoneyPopup(!_isCash, _otherPrice, _price, upgradeCarController.discount, "UPGRADE", delegate() {
						ForcePaidUpgrade(!_isCash);
					});
				}
				else {
					myOwner.ShowShopPopup("Buy Upgrade",true);
				}
			}
		}
		
		private void ForcePaidUpgrade(bool _isCash) {
			// A paid upgrade uses up the spec button's offer.
			if(upgradeCarController.discount > 0)
			{
				prevBtn.GetComponent<OfferButton>().RemoveDiscount();
			}
			upgradeCarController.discount = 0;
			// The waiting time depends on the currency used.
			int _waitingTime = upgradeCarController.GetWaitingTimeInSeconds(_isCash);
			ForceUpgrade(_waitingTime);
		}
		
		/// <summary>
		/// Starts an upgrade task of _waitingTime seconds for the open spec, unless it is already
		/// at level 5. A positive wait prices the rush at max(2, ceil(whole minutes x 0.25)) gold,
		/// with the minutes from integer division. Examples: 3600 s is 60 minutes and 15 gold, 1800
		/// s gives 8, 300 s gives ceil(1.25) = 2, and 30 s is 0 minutes, so the floor of 2 applies.
		/// The popup offering the rush then opens.
		/// </summary>
		private void ForceUpgrade(int _waitingTime) {
			if(myOwner.saveGame.GetSpecsLevels()[specType.ToString()] >= 5) {
				return;
			}
			
			if(OnUpgradeBought != null) {
				OnUpgradeBought();
			}
			
			TaskManager<TaskTypes>.Instance.CreateTask(upgradingCar, _waitingTime, upgradeCarController.GetTaskType(specType), null, false);
			UpdateSpecTasks();
			if(_waitingTime > 0) {
				upgradeNowGoldPrice = Mathf.Max(2, Mathf.CeilToInt((_waitingTime/60) * 0.25f));
				upgradeCarController.upgradeNowPriceLbl.text = upgradeNowGoldPrice.ToString("n0");
				upgradeNowBtnPriceLbl.text = upgradeCarController.upgradeNowPriceLbl.text;
				SoundManager.Instance.PlaySound(startUpgradeClip);
				ShowDeliveryNowPopup();
			}
		}
		
		private void UpgradeNow(bool _isFromPopup) {
			// Pays the rush price in gold and marks the spec's first active task as
			// quick-completed.
			if(Blackboard.Instance.BuyIfMoneyIsEnough(-upgradeNowGoldPrice, false, 0)) { // Gold = false
				Task<TaskTypes> _task = TaskManager<TaskTypes>.Instance.GetFirstActiveTask(upgradingCar, upgradeCarController.GetTaskType(specType));
				if(_task != null) {
					_task.ChangeStatus(Status.QUICK_COMPLETED);
				}
			}
			else {
				// Without enough gold, the popup closes first when the request came from it, then
				// the shop opens.
				if(_isFromPopup) {
					ForceClosePopup();
				}
				myOwner.ShowShopPopup("Upgrade QuickComplete",true);
				
			}
		}
		
		private void ShowDeliveryNowPopup() {
			ShowUpgradeNowButtons(true, true);
			// The upgrade-now buttons show with the popup and hide again when it closes.
			myOwner.ShowPopup(upgradeNowPopup);
			upgradeNowPopup.OnClose += OnDeliveryNowPopupClose;
		}
		
		private void ForceClosePopup() {
			upgradeNowPopup.Close();
		}
		
		private void OnDeliveryNowPopupClose() {
			ShowUpgradeNowButtons(false, true);
		}
	}
	#endregion
	
	#region CustomizeCarState
	/// <summary>
	/// Skin and colour picker for the equipped car. UpdateSkins sizes the skin list to the car and
	/// loads thumbnails, and tapping skins and colours repaints the model at once as a preview. The
	/// buy group, colour group and floating button follow ownership, equip state and free tickets.
	/// Exit repaints the model with the equipped skin and colour when the preview was left
	/// different.
	/// </summary>
	[System.Serializable]
	public class CustomizeCarState : FSM.FSMState 
	{
		public delegate void OnColorSelect();
		public event OnColorSelect OnColorSelected;
		// Owner of the state
		private MainMenu myOwner;
		private DRSaveGame saveGame;
		CarBuilder carBuilder;
		
		[SerializeField] private AudioClip repaintClip;
		
		[SerializeField] private UIScrollView scrollView;
		[SerializeField] private GameObject bottomGrp;
		[SerializeField] private GameObject colorsGrp, buyButtonsGrp, offerGrp;
		
		
		// Add the btns to disable them easly!
		public GameObject cashBtn, goldBtn, floatingBtn;
		[SerializeField] private UILabel floatingButtonLbl, cashLbl, goldLbl, prevCashLbl, prevGoldLbl, buyLbl, offerLbl;
		
		private bool hasFreeSkinTicket { get { return (saveGame.freeSkins > 0); } }
		private bool hasFreeColorTicket { get { return (saveGame.freeColors > 0); } }
		
		/// <summary>
		/// Grows and shrinks with the car's skin count; new buttons are clones of the one before.
		/// </summary>
		public List<LowerButton> skinBtns;
		/// <summary>
		/// The highlighted skin button; OnSkinTouch ignores taps until Enter has set it.
		/// </summary>
		private LowerButton prevSkinBtn;
		public SkinColorButton[] colorBtns;
		private SkinColorButton prevColorBtn;
		
		private string carName;
		/// <summary>
		/// Previewed skin and colour indices, plus the prices after discount that BuySkinColor
		/// charges.
		/// </summary>
		private int skinIndex, colorIndex, cashPrice, goldPrice;
		private float discount;
		/// <summary>
		/// Written by ShowGraphics and read by the buy and floating-button handlers.
		/// </summary>
		private bool isSkinOwned;
		private bool isColorOwned;
		#region Public functions
		
		// Overrided function of the FSMState, is called one time.
		public override void Init()
		{
			// Runs once. The buy group's HOTweenPosition spot is half its width past the right
			// edge; the colour group's is y 0 in its parent.
			myOwner = owner as MainMenu;
			saveGame = myOwner.saveGame;
			carBuilder = myOwner.carBuilder;
			
			// When this state end, it has moved to the lower part of the screen.
			buyButtonsGrp.AddComponent<HOTweenPosition>().Setup(
				new Vector3(myOwner.SCREEN_RIGHT + (buyButtonsGrp.GetComponent<UIWidget>().width * 0.5f), buyButtonsGrp.transform.localPosition.y, 0.0f),
				EaseType.EaseOutCubic, 0.5f);
			colorsGrp.AddComponent<HOTweenPosition>().Setup(
				new Vector3(colorsGrp.transform.localPosition.x, 0.0f, 0.0f),
				EaseType.EaseOutBack, 0.5f);
			
			UpdateSkins(saveGame.currentCar);
			
			if(!initialState) {
				ShowGraphics(false, false);
			}
			
			base.Init();
		}
		
		// Overrided function of the FSMState, is called when entering the state.
		public override void Enter(Hashtable _parameters)
		{
			// The preview starts from the equipped skin and colour each time.
			myOwner.lastTouchPanel.SetActive(true);
			skinIndex = saveGame.GetEquippedSkin();
			colorIndex = saveGame.GetEquippedColor();
			
			for(int i = 0; i < skinBtns.Count; i++) {
				bool _isOn = skinIndex == i;
				if (_isOn) {
					prevSkinBtn = skinBtns[i];
				}
				skinBtns[i].SelectBtn(_isOn, true);
				UIEventListener.Get(skinBtns[i].gameObject).onClick += OnSkinTouch;
			}
			
			// The colour button matching the equipped colour becomes prevColorBtn; UpdateColors
			// sets it again.
			for(int i = 0; i < colorBtns.Length; i++) {
				if(colorIndex == i) {
					prevColorBtn = colorBtns[i];
				}
				UIEventListener.Get(colorBtns[i].gameObject).onClick += OnColorTouch;
			}
			
			UpdateColors();
			
			ShowGraphics(true, true);
			
			UIEventListener.Get(floatingBtn).onClick += OnFloatingBtnTouch;
			UIEventListener.Get(cashBtn).onClick += OnCashTouch;
			UIEventListener.Get(goldBtn).onClick += OnGoldTouch;
			
			base.Enter(_parameters);
		}
		
		// Overrided function of the FSMState, called when exitting.
		public override void Exit(FSM.FSMState _nextState)
		{
			myOwner.EnableTouches(false);
			for(int i = 0; i < skinBtns.Count; i++) {
				UIEventListener.Get(skinBtns[i].gameObject).onClick -= OnSkinTouch;
			}
			for(int i = 0; i < colorBtns.Length; i++) {
				UIEventListener.Get(colorBtns[i].gameObject).onClick -= OnColorTouch;
			}
			UIEventListener.Get(floatingBtn).onClick -= OnFloatingBtnTouch;
			UIEventListener.Get(cashBtn).onClick -= OnCashTouch;
			UIEventListener.Get(goldBtn).onClick -= OnGoldTouch;
			
			ShowGraphics(false, true);
			
			// If the preview isn't what is equipped, the model is repainted with the saved skin
			// and colour.
			if(!saveGame.IsCustomizationEquipped(skinIndex, colorIndex, carName)) {
				myOwner.StartCoroutine(carBuilder.ChangeCarSkin(myOwner.GetCar(), false, myOwner.saveGame.GetEquippedSkin(), myOwner.saveGame.GetEquippedColor()));
			}
			
			base.Exit(_nextState);
		}
		
		/// <summary>
		/// Rebuilds the skin list for _carName. When the previous car shares the prefab, the
		/// buttons and thumbnails are kept. Otherwise surplus buttons are destroyed, missing ones
		/// are cloned from the button before, and each thumbnail is unloaded and reloaded. The list
		/// then centres on the equipped skin and the colours refresh. Example: 5 buttons and a car
		/// with 3 skins destroys buttons 3 and 4, while a car with 7 adds "Skin 5 Btn" and "Skin 6
		/// Btn".
		/// </summary>
		public void UpdateSkins(string _carName) {
			string _prevCarName = carName;
			carName = _carName;
			// An empty name means no car; carName still becomes empty.
			if(carName == string.Empty) {
				return;
			}
			skinIndex = saveGame.GetEquippedSkin(carName);
			colorIndex = saveGame.GetEquippedColor(carName);
			CarBuilder.GarageCar _car = carBuilder.GetCar(carName);
			bool _hasSameCar = false;
			if(!string.IsNullOrEmpty(_prevCarName)) {
				CarBuilder.GarageCar _prevCar = carBuilder.GetCar(_prevCarName);
				if(_prevCar != null && _prevCar.carPrefab == _car.carPrefab) {
					_hasSameCar = true;
				}
			}
			
			// Trimming happens only when the prefab differs.
			if(!_hasSameCar && skinBtns.Count > _car.skinsCount) {
				int _currentCount = _car.skinsCount;
				int _skinBtnsCount = skinBtns.Count;
				for (int i = _currentCount; i < _skinBtnsCount; i++) {
					DestroyImmediate(skinBtns[i].gameObject);
				}
				skinBtns.RemoveRange(_currentCount, _skinBtnsCount - _currentCount);
			}
			OffersManager _offersManager = Blackboard.offersManager;
			for(int i = 0; i < _car.skinsCount; i++) {
				// Cloning needs the button before, so the list must hold at least one button.
				if(skinBtns.Count <= i) {
					GameObject _prevBtn = skinBtns[i - 1].gameObject;
					GameObject _newBtn = NGUITools.AddChild(_prevBtn.transform.parent.gameObject, _prevBtn);
					_newBtn.name = "Skin " + i + " Btn";
					skinBtns.Add(_newBtn.GetComponent<LowerButton>());
				}
				LowerButton _lower = skinBtns[i];
				SetLowerButtonLightColor(skinBtns[i], i);
				skinBtns[i].SelectBtn(skinIndex == i,true);
				_lower.GetComponent<OfferButton>().SetOffer(OfferType.CAR_SKIN, _carName,"SKIN_" + i );
				if(!_hasSameCar) {
					// The old thumbnail is cleared from the button before Resources.UnloadAsset
					// frees it, then the new one loads asynchronously.
					Texture _curTexture = _lower.logoTex;
					if(_curTexture != null) {
						_lower.logoTex = null;
						Resources.UnloadAsset(_curTexture);
					}
					myOwner.StartCoroutine(BundleManager.Instance.GetSkinThumbnail(_car, i, delegate(Texture icon) {
						_lower.logoTex = icon;
					}));
				}
			}
			
			Transform _wrapContent = scrollView.transform.GetChild(0);
			_wrapContent.GetComponent<UIWrapContent>().SortBasedOnScrollMovement(false);
			scrollView.ResetPosition();
			// skinIndex must be below the button count.
			_wrapContent.GetComponent<UICenterOnChild>().CenterOn(skinBtns[skinIndex].transform);
			
			UpdateColors();
		}
		
		/// <summary>
		/// Sets every colour button from the skin's colour table with its owned, previewed and
		/// equipped flags. The table needs at least as many entries as colorBtns.
		/// </summary>
		private void UpdateColors() {
			Color[] _colors = carBuilder.GetSkinColors(carName, skinIndex);
			for(int i = 0; i < colorBtns.Length; i++) {
				bool _isColorOwned = saveGame.IsColorOwned(carName, skinIndex, i);
				bool _isOn = colorIndex == i;
				bool _isEquipped = saveGame.IsCustomizationEquipped(skinIndex, i, carName);
				if(_isOn) {
					prevColorBtn = colorBtns[i];
				}
				colorBtns[i].Setup(_colors[i], _isColorOwned, _isOn, _isEquipped);
			}
		}
		#endregion
		
		#region Private functions
		
		/// <summary>
		/// Shows the graphics.
		/// </summary>
		private void ShowGraphics(bool _show, bool _animated = false) {
			// Recomputes ownership and the discount, then the visibility described below. The
			// discount comes from the skin button, so it applies to colour prices too.
			myOwner.PlayAlphaTween(bottomGrp, _show, _animated);
			isSkinOwned = saveGame.IsSkinOwned(carName, skinIndex);
			isColorOwned = saveGame.IsColorOwned(carName, skinIndex, colorIndex);
			discount = 0.0f;
			if(prevSkinBtn != null)
			{
				discount = prevSkinBtn.GetComponent<OfferButton>().discount;
			}
			bool _showOffer = discount > 0;
			
			//THE BUY GROUP IS SHOWED ONLY IF
			//- NO SKIN OWNED AND NO FREE SKINS
			//- SKIN OWNED AND NO COLOR OWNED,  AND NO FREE COLOR
			bool _showBuyGrp = _show && ((!isSkinOwned && !hasFreeSkinTicket) ||
			                        (isSkinOwned && !isColorOwned && !hasFreeColorTicket));
			//THE COLORS ARE SHOWED IF THE SKIN IS OWNED
			bool _showColorGrp = _show && isSkinOwned;
			//EQUIPED SKIN AND COLOR
			bool _isEquipped = saveGame.IsCustomizationEquipped(skinIndex, colorIndex, carName);
			//SHOW THE FLOATING BUTTON IF
			//- NO SKIN OWNED, AND HAS A FREE SKIN
			//- SKIN OWNED, NO COLOR OWNED, AND HAS A FREE COLOR
			//- SKIN AND COLOR OWNED, BUT NOT EQUIPPED
			bool _showOwnedTitle = (_show && 
			((!isSkinOwned && hasFreeSkinTicket) ||
			(isSkinOwned && !isColorOwned && hasFreeColorTicket) ||
			(isSkinOwned && isColorOwned && !_isEquipped)));
			
			// The offer label shows only together with the buy group.
			bool _showOfferLabel = _showBuyGrp && _showOffer;
			myOwner.PlayPositionTween(buyButtonsGrp, _showBuyGrp, _animated);
			myOwner.PlayPositionTween(colorsGrp, _showColorGrp, _animated);
			myOwner.PlayAlphaTween(floatingBtn, _showOwnedTitle, _animated);
			myOwner.PlayAlphaTween(offerGrp,_showOfferLabel, _animated);
			
			if(!_show) {
				return;
			}
			
			//TITLE OF THE FOATING BUTTON
			if (_showOwnedTitle)
			{
				if(!isSkinOwned) {
					floatingButtonLbl.text = Localization.Get("_FREE_SKIN");
				}
				else if(!isColorOwned) {
					floatingButtonLbl.text = Localization.Get("_FREE_COLOR");
				}
				else {
					floatingButtonLbl.text = Localization.Get("_SELECT");
				}
			}
			
			//COLOR OR SKIN TITLE
			if(_showBuyGrp) {
				// Unowned skins are priced as skins, owned ones by the previewed colour. Example:
				// a discount of 20 on a 3000-cash colour shows the old price 3,000 and the new
				// price 2,400.
				buyLbl.text = Localization.Get(isSkinOwned ? "_COLOR" : "_SKIN");
				cashPrice = !isSkinOwned ? carBuilder.GetSkinPrice(true, carName, skinIndex) : carBuilder.GetColorPrice(true, carName, colorIndex);
				goldPrice = !isSkinOwned ? carBuilder.GetSkinPrice(false, carName, skinIndex) : carBuilder.GetColorPrice(false, carName, colorIndex);
				// A tracking event is created every time prices are shown.
				new EventTracker.ViewSkinTrackingInfo(skinIndex, cashPrice, goldPrice, discount);
				if (_showOfferLabel)
				{
					float _percent = discount;

					offerLbl.text = "-" + _percent + "%";
					prevCashLbl.text = cashPrice.ToString("n0");
					prevGoldLbl.text = goldPrice.ToString("n0");
					_percent = (100.0f - _percent)*0.01f;
					cashPrice = Mathf.RoundToInt(cashPrice*_percent);
					goldPrice = Mathf.RoundToInt(goldPrice*_percent);
				}
				cashLbl.text = cashPrice.ToString("n0");
				goldLbl.text = goldPrice.ToString("n0");
			}
		}
		#endregion
		
		#region EventListeners
		/// <summary>
		/// Event to select a new skin and change the preview.
		/// </summary>
		private void OnSkinTouch(GameObject _target) {
			// Ignores taps before Enter has set prevSkinBtn, and re-taps of the current skin.
			if(prevSkinBtn == null || prevSkinBtn.gameObject == _target) {
				return;
			}
			if(prevSkinBtn != null) {
				prevSkinBtn.SelectBtn(false, false);
			}
			prevSkinBtn = _target.GetComponent<LowerButton>();
			prevSkinBtn.SelectBtn(true, false);
			
			skinIndex = GetSkinIndex(_target);
			// Returning to the equipped skin keeps the equipped colour; any other skin previews
			// colour 0.
			colorIndex = (saveGame.GetEquippedSkin() == skinIndex) ? saveGame.GetEquippedColor() : 0;
			
			myOwner.StartCoroutine(UpdateSkin());
		}
		
		/// <summary>
		/// Waits for the repaint before refreshing the colours and buttons, so they match the new
		/// skin.
		/// </summary>
		private IEnumerator UpdateSkin() {
			yield return myOwner.StartCoroutine(carBuilder.ChangeCarSkin(myOwner.GetCar(), false, skinIndex, colorIndex));
			UpdateColors();
			ShowGraphics(true, true);
		}
		
		/// <summary>
		/// Event to select a new color and change the preview.
		/// </summary>
		private void OnColorTouch(GameObject _target) {
			// Same guards as for skin taps.
			if(prevColorBtn == null || prevColorBtn.gameObject == _target) {
				return;
			}
			
			bool _isColorOwned = saveGame.IsColorOwned(carName, skinIndex, GetColorIndex(_target));
			// OnColorSelected fires only for colours not yet owned.
			if (OnColorSelected != null && !_isColorOwned)
			{
				OnColorSelected();
			}
			
			// In the BUY_COLOR tutorial stage the hint shows only on unowned colours.
			if (TutorialManager.Instance.activeStage == TutorialManager.Stages.BUY_COLOR)
			{
				myOwner.tutorialTapHere.SetActive(!_isColorOwned);
			}
			
			
			bool _isFirst = prevColorBtn == null;
			if(!_isFirst) {
				prevColorBtn.SelectButton(false,true);
			}
			prevColorBtn = _target.GetComponent<SkinColorButton>();
			prevColorBtn.SelectButton(true,!_isFirst);
			
			colorIndex = GetColorIndex(_target);
			SoundManager.Instance.PlaySound(repaintClip);
			ShowGraphics(true, true);
			// The repaint is started, not awaited.
			myOwner.StartCoroutine(carBuilder.ChangeCarSkin(myOwner.GetCar(), false, skinIndex, colorIndex));
		}
		
		private void OnFloatingBtnTouch(GameObject _target) {
			// The floating button appears only in the three cases listed in ShowGraphics. Here a
			// free skin ticket is spent for an unowned skin, otherwise a free colour ticket, and
			// if neither applies the previewed pair is equipped.
			bool _noSkinOwnedAndHasFreeSkin = (!isSkinOwned && hasFreeSkinTicket);
			bool _skinOwnedNoColorAndHasFreeColor = (!isColorOwned && hasFreeColorTicket);
			if(_noSkinOwnedAndHasFreeSkin || _skinOwnedNoColorAndHasFreeColor) {
				if(_noSkinOwnedAndHasFreeSkin) {
					saveGame.freeSkins--;
				}
				else {
					saveGame.freeColors--;
				}
				
				
				ForceBuySkinColor();
			}
			else
			{
				EquipCustomization();
			}
		}
		
		private void OnCashTouch(GameObject _target) {
			BuySkinColor(true);
		}
		
		private void OnGoldTouch(GameObject _target) {
			BuySkinColor(false);
		}
		#endregion
		
		#region Buy Functions

		private void SetColorButtonState(SkinColorButton _btn, int _colorIndex = -1) {
			// -1 asks for the index to be found from the button.
			if(_colorIndex == -1) {
				_colorIndex = GetColorIndex(_btn.gameObject);
			}
			bool _isOwned = saveGame.IsColorOwned(carName, skinIndex, _colorIndex);
			bool _isOn = _colorIndex == colorIndex;
			bool _isisEquipped = saveGame.IsCustomizationEquipped(skinIndex, _colorIndex, carName);
			_btn.Setup(_isOwned, _isOn, _isisEquipped);
		}
		
		private void SetLowerButtonLightColor(LowerButton _btn, int _skinIndex = -1) {
			// Skin lights: green for the equipped skin, blue for other owned skins, white
			// otherwise.
			LowerButton.LowerLight _lightColor = LowerButton.LowerLight.WHITE; // Red = Locked, Green = Current, Blue = Owned;
			if(_skinIndex == -1) {
				_skinIndex = GetSkinIndex(_btn.gameObject);
			}
			// If the car is owned, then check the skins/colors owned.
			if(saveGame.IsSkinOwned(carName, _skinIndex)) {
				if(saveGame.GetEquippedSkin(carName) == _skinIndex) {
					_lightColor = LowerButton.LowerLight.GREEN;
				}
				else {
					_lightColor = LowerButton.LowerLight.BLUE;
				}
			}
			_btn.ChangeOnOffColor(_lightColor, _lightColor);
		}
		
		private void EquipCustomization() {
			// Saves the pair, then repaints every skin light and colour button and refreshes the
			// widgets; the floating button hides because the pair is now equipped.
			saveGame.EquipSkin(skinIndex, colorIndex);
			for(int i = 0; i < skinBtns.Count; i++) {
				SetLowerButtonLightColor(skinBtns[i], i);
			}
			for(int i = 0; i < colorBtns.Length; i++) {
				SetColorButtonState(colorBtns[i], i);
			}
			ShowGraphics(true, true);
		}
		
		private int GetSkinIndex(GameObject _btn) {
			// A button outside the list logs an error and maps to 0.
			for(int i = 0; i < skinBtns.Count; i++) {
				if(skinBtns[i].gameObject == _btn) {
					return i;
				}
			}
			
			Debug.LogError("Button '" + _btn.name + "' doesn't belong to any skin");
			return 0;
		}
		private int GetColorIndex(GameObject _btn) {
			for(int i = 0; i < colorBtns.Length; i++) {
				if(colorBtns[i].gameObject == _btn) {
					return i;
				}
			}
			
			Debug.LogError("Button '" + _btn.name + "' doesn't belong to any color");
			return 0;
		}
		private void BuySkinColor(bool _isCash) {
			// Same flow as buying a car; the popup path also ends in CompleteBuySkinColor.
			int _price = (_isCash) ? cashPrice : goldPrice;
			if(Blackboard.Instance.BuyIfMoneyIsEnough(-_price, _isCash, discount)) {
				CompleteBuySkinColor();
			}
			else {
				int _otherPrice = (_isCash) ? goldPrice : cashPrice;
				if(saveGame.HasMoneyEnough(-_otherPrice ,!_isCash)) {
					myOwner.ShowBuyUsingOtherMoneyPopup(!_isCash, _otherPrice, _price, discount, "_CUSTOMIZE", delegate() {
						CompleteBuySkinColor();
					});
				}
				else {
					myOwner.ShowShopPopup("Buy Skin",true);
				}
			}
		}
		
		private void CompleteBuySkinColor()
		{
			// Buying uses up the skin button's offer.
			if(discount > 0)
			{
				prevSkinBtn.GetComponent<OfferButton>().RemoveDiscount();
			}
			discount = 0;
			
			ForceBuySkinColor();
		}
		
		private void ForceBuySkinColor() {
			// An unowned skin is bought first; the colour is always bought, with isSkinOwned
			// passed through. The pair is then equipped and CarBoughtState plays.
			if(!isSkinOwned) {
				saveGame.BuyCarSkin(carName, skinIndex);
			}
			saveGame.BuyCarColor(carName, skinIndex, colorIndex, isSkinOwned);
			EquipCustomization();
			UpdateColors();			
			ChangeState(myOwner.carBoughtState);
		}
		#endregion
	}
	#endregion

	#region SelectCopilotState
	/// <summary>
	/// Copilot picker. Each button previews a copilot model. The copilot tab offers hiring (a
	/// COPILOT_CONTRACT task) or selecting a hired copilot, and the weapon tabs upgrade its two
	/// weapons up to level 5. Labels count down the contract and default-copilot timers through
	/// tweens. Exit respawns the saved copilot if another one was previewed.
	/// </summary>
	[System.Serializable]
	public class SelectCopilotState : FSM.FSMState 
	{
		public delegate void OnCopilotSelect();
		public event OnCopilotSelect OnCopilotSelected;
		public delegate void OnCopilotPurchase();
		public event OnCopilotPurchase OnCopilotPurchased;
		
		private MainMenu myOwner;

		[SerializeField] private AudioClip upgradeWeaponClip;
		
		[SerializeField] private UIScrollView scrollView;
		[SerializeField] private GameObject leftWindow, 
											affinityGrp,
											hiredTimeGrp;
		// Add the btns to disable them easly!
		public GameObject labelSelect,
						  copilotTab,
						  weapon1Tab,
						  weapon2Tab,
						  weapon1Glow,
						  weapon2Glow,
						  freeCopilotBtn,
						  selectHiredCopilotBtn,
						  cashBtn,
						  goldBtn,
						  infoBtn;
		[SerializeField] private UILabel upperInfoLbl, lowerInfoLbl, lowerLbl,
						  affinityLbl, hiredTimeLbl, cashPriceLbl, goldPriceLbl;
		[SerializeField] private UIBar firstBar, secondBar, thirdBar;
		[SerializeField] private GameObject copilotBtnPrefab;
		
		/// <summary>
		/// Button i stands for copilot index i, so the sorted name order must match the copilot
		/// manager's indexing.
		/// </summary>
		public GameObject[] copilotBtns;
		
		private int cashPrice, goldPrice;
		private GameObject prevTab, prevBtn;
		/// <summary>
		/// Previewed copilot; isSelected compares it with the saved one.
		/// </summary>
		public int copilotIndex;
		public CopilotManager.Copilot currentCopilot;
		
		/// <summary>
		/// copilotTask is the previewed copilot's active contract, and non-null means hired;
		/// copilotSpinTask is the active default-copilot spin, if any.
		/// </summary>
		private Task<TaskTypes> copilotTask, copilotSpinTask;
		private string availableInStr, availableUntilStr;
		
		private bool isCopilotTab { get { return prevTab == copilotTab; } }
		private bool isWeapon1Tab { get { return prevTab == weapon1Tab; } }
		private bool isHired { get { return copilotTask != null; } }
		private bool isSelected { get { return (myOwner.saveGame.copilotIndex == copilotIndex); } }
		/// <summary>
		/// False on the copilot tab; on a weapon tab, true when that weapon is at level 5.
		/// </summary>
		private bool isWeaponMaxLevelReached { get {
				if(isCopilotTab) {
					return false;
				}
				if(isWeapon1Tab) {
					return (myOwner.saveGame.GetCopilotWeaponLevels(copilotIndex)[0] == 5);
				}
				else {
					return (myOwner.saveGame.GetCopilotWeaponLevels(copilotIndex)[1] == 5);
				}
			}
		}
		private bool hasFreeTicket { get { return (myOwner.saveGame.freeCopilots > 0); } }
		#region Public functions
		
		// Overrided function of the FSMState, is called one time.
		public override void Init()
		{
			// Runs once. It builds a button per copilot, like the car list, with icons loaded from
			// Resources by name. It also gives the left window a hidden spot half its width past
			// the left edge.
			myOwner = owner as MainMenu;
			currentCopilot = myOwner.copilotMngr.GetCopilot(myOwner.saveGame.copilotIndex);
			
			string[] _copilotNames = myOwner.copilotMngr.GetSortedCopilotNames();
			string[] _copilotNicks = myOwner.copilotMngr.GetSortedCopilotNicks();
			GameObject _wrapContent = copilotBtnPrefab.transform.parent.gameObject;
			copilotBtns = new GameObject[_copilotNames.Length];
			
			for(int i = 0; i < _copilotNames.Length; i++) {
				GameObject _curBtn = copilotBtnPrefab;
				if(i != 0) {
					_curBtn = NGUITools.AddChild(_wrapContent, copilotBtnPrefab);
				}
				_curBtn.name = _copilotNames[i];
				_curBtn.transform.FindChild("Copilot Name Lbl").GetComponent<UILabel>().text = _copilotNicks[i];
				LowerButton _lowerButton = _curBtn.GetComponent<LowerButton>();
				_lowerButton.SelectBtn(false, true);
				// A missing icon yields null.
				_lowerButton.logoTex = (Texture2D) Resources.Load(_copilotNames[i] + "/icon_" + _copilotNames[i]);
				copilotBtns[i] = _curBtn;
			}
			
			_wrapContent.GetComponent<UIWrapContent>().SortBasedOnScrollMovement(false);
			scrollView.ResetPosition();
			
			// Put the window Position and the window hidding position.
			leftWindow.AddComponent<HOTweenPosition>().Setup(
				new Vector3(myOwner.SCREEN_LEFT - (leftWindow.GetComponent<UIWidget>().width * 0.5f), leftWindow.transform.localPosition.y, 0.0f),
				EaseType.EaseOutBack, 0.5f);
			
			if(!initialState) {
				ShowGraphics(false, false);
				ShowCopilotGraphics(false, false);
			}

			base.Init();
		}
		
		// Overrided function of the FSMState, is called when entering the state.
		public override void Enter(Hashtable _parameters)
		{
			myOwner.lastTouchPanel.SetActive(false);

			// Reset on each entry: no button or tab, no contract, and the current default-copilot
			// spin task is looked up.
			prevBtn = null;
			prevTab = null;
			copilotTask = null;
			copilotSpinTask = Blackboard.taskManager.GetFirstActiveTask(Blackboard.Instance.defaultCopilotEntity, TaskTypes.DEFAULT_COPILOT_SPIN);
			// Localized prefixes for the availability countdown.
			availableInStr = Localization.Get("_availableIn") + " ";
			availableUntilStr = Localization.Get("_availableUntil") + " "; 
			
			Blackboard.Instance.onDefaultCopilotSpin += OnDefaultCopilotSpin;
			myOwner.saveGame.onCopilotContractEnded += OnCopilotContractEnded;
			copilotIndex = myOwner.saveGame.copilotIndex;
			
			myOwner.camController.FocusOn(null, null, myOwner.copilotParent, new Vector3(0.0f, 1.2f, 0.0f), new Vector3(0.0f, 160.0f, 0.0f), -3.0f, 1.0f);
			
			ShowGraphics(true, true);
			UIEventListener.Get(copilotTab).onClick += OnTabTouch;
			UIEventListener.Get(weapon1Tab).onClick += OnTabTouch;
			UIEventListener.Get(weapon2Tab).onClick += OnTabTouch;
			UIEventListener.Get(cashBtn).onClick += OnCashTouch;
			UIEventListener.Get(goldBtn).onClick += OnGoldTouch;
			UIEventListener.Get(infoBtn).onClick += OnInfoTouch;
			UIEventListener.Get(freeCopilotBtn).onClick += OnFreeCopilotBtnTouch;
			UIEventListener.Get(selectHiredCopilotBtn).onClick += OnSelectHiredCopilotBtnTouch;
			
			for(int i = 0; i < copilotBtns.Length; i++) {
				GameObject _g = copilotBtns[i];
				UIEventListener.Get(_g).onClick += OnCopilotTouch;
				SetLowerButtonLightColor(_g.GetComponent<LowerButton>(), i);
			}
			
			// A negative saved index means no copilot: nothing is selected, and
			// ShowCopilotGraphics keeps the left window hidden.
			if(copilotIndex >= 0) {
				SelectCopilot(copilotBtns[copilotIndex]);
			}

			base.Enter(_parameters);
		}
		
		// Overrided function of the FSMState, called when exitting.
		public override void Exit(FSM.FSMState _nextState)
		{
			// Stops the countdown tweens that keep rewriting these labels.
			HOTween.Kill(hiredTimeLbl);
			HOTween.Kill(lowerInfoLbl);
			
			myOwner.camController.FocusOn(null, null, null, Vector3.zero, Vector3.zero, -1.0f, 1.0f);
			myOwner.EnableTouches(false);
			
			// With no copilot hired and none tapped, no button was selected.
			if(prevBtn != null) {
				prevBtn.GetComponent<LowerButton>().SelectBtn(false, false);
			}
			
			ShowGraphics(false, true);
			ShowCopilotGraphics(false, true);
			
			UIEventListener.Get(copilotTab).onClick -= OnTabTouch;
			UIEventListener.Get(weapon1Tab).onClick -= OnTabTouch;
			UIEventListener.Get(weapon2Tab).onClick -= OnTabTouch;
			UIEventListener.Get(cashBtn).onClick -= OnCashTouch;
			UIEventListener.Get(goldBtn).onClick -= OnGoldTouch;
			UIEventListener.Get(infoBtn).onClick -= OnInfoTouch;
			UIEventListener.Get(freeCopilotBtn).onClick -= OnFreeCopilotBtnTouch;
			UIEventListener.Get(selectHiredCopilotBtn).onClick -= OnSelectHiredCopilotBtnTouch;
			
			for(int i = 0; i < copilotBtns.Length; i++) {
				UIEventListener.Get(copilotBtns[i]).onClick -= OnCopilotTouch;
			}
			
			Blackboard.Instance.onDefaultCopilotSpin -= OnDefaultCopilotSpin;
			myOwner.saveGame.onCopilotContractEnded -= OnCopilotContractEnded;
			
			// Previewing another copilot replaced the model, so the saved one is spawned back.
			if(!isSelected) {
				myOwner.SpawnCopilot(); // Respawn the saved Copilot!
			}
			
			if(myOwner.GetCopilotController() != null) {
				myOwner.GetCopilotController().ToggleSecondary(false);
			}
			
			base.Exit(_nextState);
		}
		#endregion
		
		#region Private functions
		
		/// <summary>
		/// Shows the graphics.
		/// </summary>
		private void ShowCopilotGraphics(bool _show, bool _animated = false) {
			
			// Without a copilot, only hiding the window runs.
			bool _hasCopilot = copilotIndex >= 0;
			
			myOwner.PlayPositionTween(leftWindow, _show && _hasCopilot, _animated);
			
			if(!_hasCopilot)
			{
				return;
			}
			
			// The countdown tweens are restarted below, so the old ones are killed first.
			HOTween.Kill(hiredTimeLbl);
			HOTween.Kill(lowerInfoLbl);
			
			// The default-copilot timer shows while a spin task exists, except on the copilot tab
			// of the saved copilot.
			bool _showDefCopilotLbl = copilotSpinTask != null && (!isCopilotTab || !isSelected);
			
			myOwner.PlayAlphaTween(lowerInfoLbl, 		_show && _showDefCopilotLbl, 	_animated);
			myOwner.PlayAlphaTween(affinityGrp, 		_show && isCopilotTab, _animated);
			myOwner.PlayAlphaTween(secondBar.gameObject, 	_show && !isCopilotTab, _animated);
			myOwner.PlayAlphaTween(thirdBar.gameObject, 	_show && !isCopilotTab, _animated);
			bool _showFreeCopilotBtn = !isHired && hasFreeTicket;
			bool _showSelectHiredBtn = isCopilotTab && isHired && !isSelected;
			
			myOwner.PlayAlphaTween(freeCopilotBtn,		_show && _showFreeCopilotBtn, 	_animated);
			myOwner.PlayAlphaTween(selectHiredCopilotBtn,	_show && _showSelectHiredBtn, 	_animated);
			
			bool _showHireTime = _show && isSelected && isCopilotTab && copilotTask != null;
			// Lower label: always for unhired copilots; on the copilot tab only for the saved
			// copilot; on weapon tabs until the weapon reaches max level.
			bool _showLowerLbl = _show && (!isHired || (isCopilotTab ? isSelected : !isWeaponMaxLevelReached));
			// Buy buttons are shown for hiring when the copilot is not hired and no free ticket
			// exists, or for upgrading a hired copilot's weapon below level 5. The gold button is
			// not touched in premium mode.
			bool _showCashGoldBtns = _show && (!isHired && !hasFreeTicket || isHired && !isCopilotTab && !isWeaponMaxLevelReached);
			
			myOwner.PlayAlphaTween(lowerLbl, _showLowerLbl, _animated);
			myOwner.PlayAlphaTween(hiredTimeGrp, _showHireTime, _animated);
			myOwner.PlayAlphaTween(cashBtn, _showCashGoldBtns, _animated);
			
			if (!Blackboard.Instance.premiumMode)
			{
				myOwner.PlayAlphaTween(goldBtn, _showCashGoldBtns, _animated);
			}
			
			if(!_show) {
				return;
			}
			
			MenuCopilotController _copilotController = myOwner.GetCopilotController();
			
			if(_copilotController != null) {
				_copilotController.ToggleSecondary(prevTab == weapon2Tab);
			}
			
			if(prevTab == copilotTab) {
				
				// Affinity is truncated to whole percent: 0.456 gives 45.
				int affinityPercent = (int)(myOwner.saveGame.GetCopilotAffinityPercent(copilotIndex) * 100);

				upperInfoLbl.text = currentCopilot.nick;
				
				if(_showDefCopilotLbl) {
					string availableStr = availableUntilStr;
					float addedTime = 0.0f;
					
					// When the copilot is not hired, the text counts toward availability and adds
					// the remaining whole cycles. Example: 3 cycles to go adds 2 x
					// COPILOT_DEFAULT_REFRESH_DAYS days, in seconds.
					if(copilotTask == null) {
						availableStr = availableInStr;
						int cyclesToGetCopilot = Blackboard.Instance.GetCyclesToGetDefaultCopilot(copilotIndex) - 1;
						addedTime = cyclesToGetCopilot * Blackboard.COPILOT_DEFAULT_REFRESH_DAYS * Blackboard.SECONDS_IN_A_DAY;						
					}
					
					// The width tween goes to the label's current width, so nothing visibly
					// changes. It only drives OnUpdate, which rewrites the text every frame for
					// the spin's remaining seconds.
					HOTween.To(lowerInfoLbl, copilotSpinTask.GetRemainingSeconds(), new TweenParms().Prop("width", this.lowerInfoLbl.width).OnUpdate(delegate() {
						lowerInfoLbl.text = availableStr + copilotSpinTask.GetAutoFormatedDate(addedTime);
					}));
				}
				
				affinityLbl.text = affinityPercent + "%";
				firstBar.SetupBar(currentCopilot.GetCopilotSpecPercent(CopilotManager.Copilot.SpecType.AIMING, affinityPercent), Localization.Get("_aiming"));
				cashPrice = currentCopilot.cashPrice;
				goldPrice = currentCopilot.goldPrice;
				
				if(_showHireTime) {
					// Same countdown technique for the contract time.
					HOTween.To(hiredTimeLbl, copilotTask.GetRemainingSeconds(), new TweenParms().Prop("width", hiredTimeLbl.width).OnUpdate(delegate() {
						hiredTimeLbl.text = copilotTask.GetSpecialAutoFormatedTime(0.0f);
					}));
				}
				// On the copilot tab both weapon-tab glows restart; on a weapon tab only the other
				// tab glows.
				weapon1Glow.SetActive(true);
				weapon2Glow.SetActive(true);
				weapon1Glow.GetComponent<TweenAlpha>().ResetToBeginning();
				weapon2Glow.GetComponent<TweenAlpha>().ResetToBeginning();
			}
			else if(prevTab == weapon1Tab) {
				int level = myOwner.saveGame.GetCopilotWeaponLevels(copilotIndex)[0];
				upperInfoLbl.text = currentCopilot.weapon1.name;
				lowerInfoLbl.text = Localization.Get("_LEVEL") + "  " + level.ToString();
				firstBar.SetupBar(currentCopilot.GetWeaponSpecPercent(1, CopilotWeaponSpecs.SpecType.DAMAGE_PER_SECOND, level), Localization.Get("_damagePerSecond"));
				secondBar.SetupBar(currentCopilot.GetWeaponSpecPercent(1, CopilotWeaponSpecs.SpecType.CHARGER, level), Localization.Get("_charger"));
				thirdBar.SetupBar(currentCopilot.GetWeaponSpecPercent(1, CopilotWeaponSpecs.SpecType.PRECISION, level), Localization.Get("_precision"));
				if(isHired && !isWeaponMaxLevelReached) {
					level++;
					// Prices move to the next level only for a hired copilot below level 5;
					// otherwise the fields keep their earlier values.
					cashPrice = currentCopilot.weapon1.GetUpgradePrice(true, level);
					goldPrice = currentCopilot.weapon1.GetUpgradePrice(false, level);
				}
				weapon1Glow.SetActive(false);
				weapon2Glow.SetActive(true);
			}
			else {
				int level = myOwner.saveGame.GetCopilotWeaponLevels(copilotIndex)[1];
				upperInfoLbl.text = currentCopilot.weapon2.name;
				lowerInfoLbl.text = Localization.Get("_LEVEL") + "  " + level.ToString();
				firstBar.SetupBar(currentCopilot.GetWeaponSpecPercent(2, CopilotWeaponSpecs.SpecType.DAMAGE_PER_SECOND, level), Localization.Get("_damagePerSecond"));
				secondBar.SetupBar(currentCopilot.GetWeaponSpecPercent(2, CopilotWeaponSpecs.SpecType.CHARGER, level), Localization.Get("_charger"));
				thirdBar.SetupBar(currentCopilot.GetWeaponSpecPercent(2, CopilotWeaponSpecs.SpecType.PRECISION, level), Localization.Get("_precision"));
				if(isHired && !isWeaponMaxLevelReached) {
					level++;
					cashPrice = currentCopilot.weapon2.GetUpgradePrice(true, level);
					goldPrice = currentCopilot.weapon2.GetUpgradePrice(false, level);
				}
				weapon1Glow.SetActive(true);
				weapon2Glow.SetActive(false);
			}
			
			cashPriceLbl.text = cashPrice.ToString("n0");
			goldPriceLbl.text = goldPrice.ToString("n0");
			
			// Copilot tab text: remaining time when hired, the hire prompt otherwise.
			if(isCopilotTab) {
				if(isHired) {
					lowerLbl.text = Localization.Get("_REMAINING_TIME");
				}
				else if(copilotTask != null) {
					lowerLbl.text = Localization.Get("_SELECT_COPILOT");
				}
				else {
					lowerLbl.text = Localization.Get("_HIRE_COPILOT");
				}
			}
			else if(isHired) {
				lowerLbl.text = Localization.Get("_UPGRADE_WEAPON");
			}
		}
		
		/// <summary>
		/// Shows the graphics.
		/// </summary>
		private void ShowGraphics(bool _show, bool _animated = false) {
			myOwner.PlayAlphaTween(scrollView.gameObject, _show, _animated);
		}

		private void OnCopilotTouch(GameObject _target) {
			SelectCopilot(_target);
			
			if(OnCopilotSelected != null) {
				OnCopilotSelected();
			}
		}
		
		/// <summary>
		/// Event listener for select a category
		/// </summary>
		private void OnTabTouch(GameObject _target) {
			SelectTab(_target);
		}
		
		/// <summary>
		/// Purchases the copilot or upgrade the weapon.
		/// </summary>
		private void OnCashTouch(GameObject _target) {
			if(!isHired) {
				HireCopilot(true);
			}
			else if(!isCopilotTab) {
				UpgradeWeapon(true);
			}
		}
		
		/// <summary>
		/// Purchases the copilot or upgrade the weapon.
		/// </summary>
		private void OnGoldTouch(GameObject _target) {
			if(!isHired) {
				HireCopilot(false);
			}
			else if(!isCopilotTab) {
				UpgradeWeapon(false);
			}
		}
		
		/// <summary>
		/// Shows the popup that explain the affinity term.
		/// </summary>
		private void OnInfoTouch(GameObject _target) {
			myOwner.ShowPopup(myOwner.infoPopup);
			(myOwner.infoPopup as InfoPopup).Setup("_AFFINITY", "_affinityDesc", true);
		}
		
		private void OnFreeCopilotBtnTouch(GameObject _target) {
			myOwner.saveGame.freeCopilots--;
			ForceHireCopilot();
		}
		
		private void OnSelectHiredCopilotBtnTouch(GameObject _target) {
			ForceHireCopilot();
		}
		
		private void OnDefaultCopilotSpin(Task<TaskTypes> _task) {
			copilotSpinTask = _task;
			ShowCopilotGraphics(true, true);
		}
		
		private void OnCopilotContractEnded(string _copilotName, Task<TaskTypes> _task) {
			int _indexOfCopilot = myOwner.copilotMngr.GetCopilotIndex(_copilotName);
			int _indexOfCopilotSaved = myOwner.saveGame.copilotIndex;
			if(_indexOfCopilot == copilotIndex || _indexOfCopilotSaved == copilotIndex) {
				if(copilotIndex == _indexOfCopilotSaved) {
					copilotTask = _task;
				}
				ShowCopilotGraphics(true, true);
			}
			SetLowerButtonLightColor(copilotBtns[_indexOfCopilot].GetComponent<LowerButton>(), _indexOfCopilot);
			SetLowerButtonLightColor(copilotBtns[_indexOfCopilotSaved].GetComponent<LowerButton>(), _indexOfCopilotSaved);
		}
		
		/// <summary>
		/// Upgrades the weapon of the selected copilot if able.
		/// </summary>
		private void UpgradeWeapon(bool _isCash) {
			
			int _curWeaponIndex = isWeapon1Tab ? 0 : 1;
			int _level = myOwner.saveGame.GetCopilotWeaponLevels(copilotIndex)[_curWeaponIndex];
			if(_level >= 5) {
				return;
			}
			
			int _price = (_isCash) ? cashPrice : goldPrice;
			if(Blackboard.Instance.BuyIfMoneyIsEnough(-_price, _isCash,0)) {
				ForceUpgradeWeapon();
			}
			else {
				int _otherPrice = (_isCash) ? goldPrice : cashPrice;
				if(myOwner.saveGame.HasMoneyEnough(-_otherPrice,!_isCash)) {
					myOwner.ShowBuyUsingOtherMoneyPopup(!_isCash, _otherPrice, _price, 0, "_UPGRADE_WEAPON", delegate() {
						ForceUpgradeWeapon();
					});
				}
				else {
					myOwner.ShowShopPopup("Upgrade Copilot Weapon",true);

				}
			}
		}
		
		/// <summary>
		/// Force to purchase the selected upgrade.
		/// </summary>
		private void ForceUpgradeWeapon() {
			int _curWeaponIndex = isWeapon1Tab ? 0 : 1;
			int _level = myOwner.saveGame.GetCopilotWeaponLevels(copilotIndex)[_curWeaponIndex];
			if(_level >= 5) {
				return;
			}
			
			myOwner.GetCopilotController().PurchaseCopilot();
			SoundManager.Instance.PlaySound(upgradeWeaponClip);
			myOwner.saveGame.UpgradeCopilotWeapon(_curWeaponIndex, copilotIndex);
			
			ShowCopilotGraphics(true, true);
		}
		
		/// <summary>
		/// Purchases the copilot if able.
		/// </summary>
		private void HireCopilot(bool _isCash) {
			if(copilotTask != null) {
				return;
			}
			
			int _price = (_isCash) ? cashPrice : goldPrice;
			if(Blackboard.Instance.BuyIfMoneyIsEnough(-_price, _isCash,0)) {
				ForceHireCopilot();
			}
			else {
				int _otherPrice = (_isCash) ? goldPrice : cashPrice;
				if(myOwner.saveGame.HasMoneyEnough(-_otherPrice,!_isCash)) {
					myOwner.ShowBuyUsingOtherMoneyPopup(!_isCash, _otherPrice, _price, 0, "_HIRE_COPILOT", delegate() {
						ForceHireCopilot();
					});
				}
				else {
					myOwner.ShowShopPopup("Hire Weapon",true);
				}
			}
		}
		
		/// <summary>
		/// Force the hiring of the copilot.
		/// </summary>
		private void ForceHireCopilot() {
			if((int)TutorialManager.Instance.activeStage <= (int)TutorialManager.Stages.COPILOT_BUY_BLOCK && copilotIndex != 0) {
				for(int i = 0; i < Blackboard.saveGame.copilotsArray.Length; i++) {
					if(Blackboard.saveGame.copilotsArray[i] == copilotIndex) {
						Blackboard.saveGame.copilotsArray[i] = 0;
					}
				}
				Blackboard.saveGame.copilotsArray[0] = copilotIndex;
			}
			
			int _prevCopilotIndex = myOwner.saveGame.copilotIndex;
			Blackboard.Instance.SelectCopilot(copilotIndex);
			copilotTask = TaskManager<TaskTypes>.Instance.GetFirstActiveTask(currentCopilot, TaskTypes.COPILOT_CONTRACT);
			myOwner.GetCopilotController().PurchaseCopilot();
			ShowCopilotGraphics(true, true);
			if(_prevCopilotIndex != -1) {
				SetLowerButtonLightColor(copilotBtns[_prevCopilotIndex].GetComponent<LowerButton>(), _prevCopilotIndex);
			}
			SetLowerButtonLightColor(copilotBtns[copilotIndex].GetComponent<LowerButton>(), copilotIndex);
			
			if(OnCopilotPurchased != null) {
				OnCopilotPurchased();
			}
		}
		
		/// <summary>
		/// Sets the light color of the provided btn.
		/// </summary>
		private void SetLowerButtonLightColor(LowerButton _btn, int _copilotIndex = -1) {
			if(_copilotIndex == -1) {
				_copilotIndex = GetCopilotIndex(_btn.gameObject);
			}
			LowerButton.LowerLight _lightColor = LowerButton.LowerLight.WHITE; // Red = Locked, Green = Current, Blue = Owned;
			if(Blackboard.taskManager.GetFirstActiveTask(Blackboard.copilotManager.GetCopilot(_copilotIndex), TaskTypes.COPILOT_CONTRACT) != null) { // If the copilot is active
				_lightColor = (_copilotIndex == myOwner.saveGame.copilotIndex) ? LowerButton.LowerLight.GREEN : LowerButton.LowerLight.BLUE;
			}
			_btn.ChangeOnOffColor(_lightColor, _lightColor);
		}
		
		/// <summary>
		/// Updates the copilot selection
		/// </summary>
		private void SelectCopilot(GameObject _btn) {
			if(prevBtn == _btn) {
				return;
			}
			if(prevBtn != null) {
				prevBtn.GetComponent<LowerButton>().SelectBtn(false, false);
			}
			prevBtn = _btn;
			prevBtn.GetComponent<LowerButton>().SelectBtn(true, false);
			
			int _savedCopilot = GetCopilotIndex(prevBtn);
			if(copilotIndex != _savedCopilot || (int)TutorialManager.Instance.activeStage <= (int)TutorialManager.Stages.BLOCK_BUY_COP_IMPROVE) {
				copilotIndex = _savedCopilot;
				myOwner.SpawnCopilot(copilotIndex);
			}

			currentCopilot = myOwner.copilotMngr.GetCopilot(copilotIndex);
			copilotTask = TaskManager<TaskTypes>.Instance.GetFirstActiveTask(currentCopilot, TaskTypes.COPILOT_CONTRACT);
			
			if(!isSelected) {
				SelectTab(copilotTab, true);
			}
			else {
				SelectTab(weapon1Tab, true);
			}
		}
		
		private void SelectTab(GameObject _tab, bool _hasChangedCopilot = false) {
			if(prevTab == _tab && !_hasChangedCopilot) {
				return;
			}
			if(prevTab != _tab) {
				
				bool _isFirst = prevTab == null;
				if(!_isFirst) {
					prevTab.GetComponent<DoubleSpriteButton>().SelectBtn(false, false);
				}
				prevTab = _tab;
				prevTab.GetComponent<DoubleSpriteButton>().SelectBtn(true, _isFirst);
			}
			
			ShowCopilotGraphics(true, true);
		}
		
		/// <summary>
		/// Returns the index of the copilot by button.
		/// </summary>
		private int GetCopilotIndex(GameObject _btn) {
			for(int i = 0; i < copilotBtns.Length; i++) {
				if(copilotBtns[i] == _btn) {
					return i;
				}
			}
			Debug.LogError("Button '" + _btn.name + "' doesn't belong to any copilot");
			return 0;
		}
		#endregion
	}
	#endregion
	
	#region MapState
	[System.Serializable]
	public class MapState : FSM.FSMState 
	{
		// Owner of the state
		private MainMenu myOwner;
		
		[SerializeField] private AudioClip showButtonClip,
										   goRaceClip,
							  			   moveCamClip;
		
		[SerializeField] private GameObject lowerGrp, upperGrp, 
											oneRewardGrp, twoRewardsGrp, singleRewardCashGrp, singleRewardGoldGrp,
											raceBtnGrp, challengeGrp, raceRequirementGrp, requiredLvlGrp, 
											notAvailableSeasonGrp;
		public GameObject raceBtn;
		[SerializeField] private GameObject prevSeasonBtn, nextSeasonBtn;
		[SerializeField] public MapButton raceMissionBtn, ladderMissionBtn, challengeMissionBtn, dailyMissionBtn;
		[SerializeField] private UISprite missionSp, skullSp;
		[SerializeField] private UILabel missionNameLbl, missionDescLbl, raceRequiredSpecLbl, raceRequiredLvlLbl, singleCashRewardLbl, singleGoldRewardLbl,
										bothCashRewardLbl, bothGoldRewardLbl, seasonNameLbl, nonRaceBtnLbl, notAvailableSeasonLbl;
		
		[SerializeField] private DoubleSpriteButton easyBtn, mediumBtn, hardBtn;
		
		[SerializeField] private Color greenColor, orangeColor, redColor;
		
		private string greenHex, orangeHex, redHex;
		
		private DRSaveGame saveGame;
		private Difficulty challengeDifficulty;
		private RaceType currentMissionType;
		private int season, requiredLvlForRace, requiredUpgradeForRace, currentDailyIndex, maxSeason;
		private DoubleSpriteButton prevDifficultyBtn;
		private MapButton prevMissionBtn;
		private bool isSeasonAvailable;
		
		private bool isMissionChallenge { get { return currentMissionType == RaceType.Challenge; } }
		private bool isMissionStory { get { return currentMissionType == RaceType.SeasonMission; } }
		private bool isFuelEnough { get { return saveGame.fuel > 0; } }
		private bool isCarLevelEnough { get { return saveGame.GetCarValue() >= requiredLvlForRace; } }
		private bool isSpecUpgradedEnough { get { return isMissionStory ? myOwner.campaignManager.PlayerMeetsRaceSpecialConditions((CampaignManager.SelectedRace as SeasonMissionRace).missionInfo) : true; } }
		private bool isRaceAble { get { return isFuelEnough && (!isMissionStory || (isCarLevelEnough && isSpecUpgradedEnough)); } }
		
		public ManagerDialogWindow dialogWindowManager;
		
		private Transform garageTr;
		private string upgradeRequiredStr;
		
		#region Public functions
		
		// Overrided function of the FSMState, is called one time.
		public override void Init()
		{
			myOwner = owner as MainMenu;
			saveGame = myOwner.saveGame;
			garageTr = myOwner.mapScene.transform.FindChild("Garage");
			maxSeason = myOwner.campaignManager.SelectedCampaign.seasons.Length;
			
			// When this state end, it has moved to the lower part of the screen.
			lowerGrp.AddComponent<HOTweenPosition>().Setup(
				new Vector3(0.0f, myOwner.SCREEN_BOTTOM - (lowerGrp.GetComponent<UIWidget>().height * 0.5f), 0.0f),
				EaseType.EaseOutBack, 0.5f);
			notAvailableSeasonGrp.AddComponent<HOTweenPosition>().Setup(
				new Vector3(0.0f, myOwner.SCREEN_BOTTOM - (notAvailableSeasonGrp.GetComponent<UIWidget>().height * 0.6f), 0.0f), 
				EaseType.EaseInOutBack, 1.0f);
			notAvailableSeasonGrp.SetActive(false);
			
			if(!initialState) {
				ShowGraphics(false, false);
				ShowSeasonGraphics(false);
				RenderSettings.fog = false;
			}
			
			greenHex = Blackboard.RGBtoHEX(greenColor);
			orangeHex = Blackboard.RGBtoHEX(orangeColor);
			redHex = Blackboard.RGBtoHEX(redColor);
			
			base.Init();
		}
		
		// Overrided function of the FSMState, is called when entering the state.
		public override void Enter(Hashtable _parameters)
		{
			// Force tutorial's stage change
			bool _forceYoScrew = Blackboard.Instance.forceShowBoss || TutorialManager.Instance.activeStage == TutorialManager.Stages.GOTORACE;
			// Non forced change, only change after coming from boss state
			_forceYoScrew = _forceYoScrew && fsm.GetPreviousState() != myOwner.bossState;
			
			string _campaignID = Blackboard.campaignManager.SelectedCampaign.id;

			if (_forceYoScrew || !Blackboard.campaignManager.AllSeasonsCompleted() && saveGame.GetNextSeasonMissionLevel(_campaignID) == 0)
			{
				if (_forceYoScrew || saveGame.ShowBossIfNotShown(myOwner.saveGame.GetLatestSeasonUnlocked(_campaignID)))
				{
					ChangeState(myOwner.bossState);
					return;	// DON'T CONTINUE! bro!
				}
			}
			else if (Blackboard.campaignManager.AllSeasonsCompleted() && saveGame.ShowEndGameIfNotShown())
			{
				myOwner.ShowPopup(myOwner.infoPopup);
				(myOwner.infoPopup as InfoPopup).Setup("_END_GAME_CONGRATS", "_newContentInTheFuture", true);
			}
			myOwner.lastTouchPanel.SetActive(false);
			
			upgradeRequiredStr = Localization.Get("_requiredUpgrade") + " ";
			myOwner.StartCoroutine(myOwner.ShowScene(myOwner.mapScene, null, EnteringInMap, garageTr));
			
			currentDailyIndex = myOwner.campaignManager.GetNextDailyMission();
			season = -1;
			challengeDifficulty = Difficulty.EASY;
			currentMissionType = RaceType.SeasonMission;
			prevDifficultyBtn = null;
			prevMissionBtn = null;
			UIEventListener.Get(prevSeasonBtn).onClick += OnSeasonChangeTouch;
			UIEventListener.Get(nextSeasonBtn).onClick += OnSeasonChangeTouch;
			UIEventListener.Get(raceBtn).onClick += OnRaceTouch;
			UIEventListener.Get(raceMissionBtn.gameObject).onClick += OnMissionTouch;
			UIEventListener.Get(ladderMissionBtn.gameObject).onClick += OnMissionTouch;
			UIEventListener.Get(challengeMissionBtn.gameObject).onClick += OnMissionTouch;
			UIEventListener.Get(dailyMissionBtn.gameObject).onClick += OnMissionTouch;
			UIEventListener.Get(easyBtn.gameObject).onClick += OnChallengeDifficultyTouch;
			UIEventListener.Get(mediumBtn.gameObject).onClick += OnChallengeDifficultyTouch;
			UIEventListener.Get(hardBtn.gameObject).onClick += OnChallengeDifficultyTouch;
			myOwner.PlayPositionTween(myOwner.lowerBar.gameObject, false, true);
			dialogWindowManager = myOwner.panelDialogWindow.transform.FindChild("DialogWindow").GetComponent<ManagerDialogWindow>();
			saveGame.onCarUpgradeFinished += OnUpgradeFinishHandler;
			saveGame.onFuelChange += OnFuelChangeHandler;

			base.Enter(_parameters);
		}
		
		// Overrided function of the FSMState, called when exitting.
		public override void Exit(FSM.FSMState _nextState)
		{
			if(_nextState != myOwner.loadLevelState) {
				myOwner.StartCoroutine(myOwner.ShowScene(myOwner.garageScene, garageTr, delegate() {
					MenuCopilotController _copilotController = myOwner.GetCopilotController();
					if(_copilotController != null) {
						_copilotController.Toggle(true);
					}
					myOwner.camController.ResetTraveller();
				}, null, delegate() {
					myOwner.camController.SetFOV(-1.0f, -1.0f);
				}));
				myOwner.PlayPositionTween(myOwner.lowerBar.gameObject, true, true);
			}
			
			ShowGraphics(false, true);
			ShowSeasonGraphics(false, true);
			UIEventListener.Get(prevSeasonBtn).onClick -= OnSeasonChangeTouch;
			UIEventListener.Get(nextSeasonBtn).onClick -= OnSeasonChangeTouch;
			UIEventListener.Get(raceBtn).onClick -= OnRaceTouch;
			UIEventListener.Get(raceMissionBtn.gameObject).onClick -= OnMissionTouch;
			UIEventListener.Get(ladderMissionBtn.gameObject).onClick -= OnMissionTouch;
			UIEventListener.Get(challengeMissionBtn.gameObject).onClick -= OnMissionTouch;
			UIEventListener.Get(dailyMissionBtn.gameObject).onClick -= OnMissionTouch;
			UIEventListener.Get(easyBtn.gameObject).onClick -= OnChallengeDifficultyTouch;
			UIEventListener.Get(mediumBtn.gameObject).onClick -= OnChallengeDifficultyTouch;
			UIEventListener.Get(hardBtn.gameObject).onClick -= OnChallengeDifficultyTouch;
			RenderSettings.fog = false;
			saveGame.onCarUpgradeFinished -= OnUpgradeFinishHandler;
            saveGame.onFuelChange -= OnFuelChangeHandler;

			base.Exit(_nextState);
		}
		#endregion
		
		#region Private functions
		
		/// <summary>
		/// Shows the graphics.
		/// </summary>
		private void ShowGraphics(bool _show, bool _animated = false) {
			myOwner.PlayAlphaTween(upperGrp, _show, _animated);
		}
		
		/// <summary>
		/// Shows the graphics.
		/// </summary>
		private void ShowSeasonGraphics(bool _show, bool _animated = false, float _time = -1.0f) {
			myOwner.PlayAlphaTween(prevSeasonBtn, _show && (season > 0), _animated);
			myOwner.PlayAlphaTween(nextSeasonBtn, _show && (season < maxSeason - 1), _animated);
			seasonNameLbl.text = Localization.Get("_season") + " " + (season + 1);
			
			bool _showAllMissionButtons = _show && isSeasonAvailable;
			
			bool isSeasonlvl = myOwner.campaignManager.IsSeasonAvailable(season);
			bool isCarlvl = (!string.IsNullOrEmpty(saveGame.currentCar)) ? (saveGame.GetCarTier(null, true) >= season) : false;
			string _campaignID = myOwner.campaignManager.SelectedCampaign.id;
			if (isSeasonlvl && !isCarlvl)
			{
				if (_show)
				{
					(myOwner.carTierInfoPopUp as CarTierInfoPopUp).Setup(season);
					myOwner.ShowPopup(myOwner.carTierInfoPopUp);
				}
			}
			else if (!isSeasonlvl && _show)
			{
				(myOwner.infoPopup as InfoPopup).Setup("_seasonNotAvailable", "_seasonNotAvailable_MSG", true);
				myOwner.ShowPopup(myOwner.infoPopup);
			}
			
			ShowMissionInfoWindow(false, _animated);
			if(_show && !isSeasonAvailable) {
				string _txt = Localization.Get("_cantRaceSeason").Replace("[VALUE]", (season + 1).ToString());
				notAvailableSeasonLbl.text = myOwner.campaignManager.IsSeasonAvailable(season) ? _txt : Localization.Get("_seasonLocked");
			}
			
			if(!_animated && !_showAllMissionButtons) {
				HideMissionButtons();
			}
			else {
				myOwner.StartCoroutine(ShowAllMissionButtons(_showAllMissionButtons, _animated, _time));
			}
		}
		
		/// <summary>
		/// Shows the mission info window.
		/// </summary>
		private void ShowMissionInfoWindow(bool _show, bool _animated) {
			myOwner.PlayPositionTween(lowerGrp, _show, _animated);
		}
		
		private IEnumerator ShowAllMissionButtons(bool _show, bool _animated, float _delayTime) {
			float _animTime = _animated ? 0.2f : 0.0f;
			ShowMissionButton(raceMissionBtn, false, _animTime);
			ShowMissionButton(ladderMissionBtn, false, _animTime);
			ShowMissionButton(challengeMissionBtn, false ,_animTime);
			ShowMissionButton(dailyMissionBtn, false, _animTime);
			
			yield return new WaitForSeconds(_delayTime);
			HideMissionButtons();
			if(_show) {
				Transform _mapTrans = myOwner.mapScene.transform;
				float _delay = 0.05f;
				float _totalDelay = 0.0f;
				
				if(raceMissionBtn.progress < 1.0f) {
					raceMissionBtn.transform.position = myOwner.WorldToHudposition(_mapTrans.FindChild("Season " + season + "/Story").position);
					ShowMissionButton(raceMissionBtn, true, _animTime, _totalDelay);
					_totalDelay += _delay;
				}
				
				if(ladderMissionBtn.progress < 1.0f) {
					ladderMissionBtn.transform.position = myOwner.WorldToHudposition(_mapTrans.FindChild("Season " + season + "/Ladder").position);
					ShowMissionButton(ladderMissionBtn, true, _animTime, _totalDelay);
					_totalDelay += _delay;
				}	
				
				challengeMissionBtn.transform.position = myOwner.WorldToHudposition(_mapTrans.FindChild("Season " + season + "/Challenge").position);
				ShowMissionButton(challengeMissionBtn, true, _animTime, _totalDelay);
				_totalDelay += _delay;
				
				if(currentDailyIndex != -1 && saveGame.GetCarTier(null, true) == season) {
					dailyMissionBtn.transform.position = myOwner.WorldToHudposition(_mapTrans.FindChild("Season " + season + "/Daily").position);
					ShowMissionButton(dailyMissionBtn, true, _animTime, _totalDelay);
					_totalDelay += _delay;
				}
			}
		}
		
		private void HideMissionButtons() {
			raceMissionBtn.gameObject.SetActive(false); ladderMissionBtn.gameObject.SetActive(false);
			challengeMissionBtn.gameObject.SetActive(false); dailyMissionBtn.gameObject.SetActive(false);
		}
		
		private void ShowMissionButton(MapButton _btn, bool _show, float _time, float _delay = 0.0f) {
			if(!_show && !_btn.gameObject.activeSelf) {
				return;
			}
			
			_btn.gameObject.SetActive(true);
			Vector3 _a = Vector3.zero, _b = Vector3.one;
			EaseType _stash = EaseType.EaseInBack;
			if(_show) {
				_a = Vector3.one;
				_stash = EaseType.EaseOutBack;
				_b = Vector3.zero;
			}
			_btn.transform.localScale = _b;
			HOTween.Kill(_btn.transform);
			HOTween.To(_btn.transform, _time, new TweenParms().Delay(_delay).Prop("localScale", _a).Ease(_stash));
			
			if(_show) {
				SoundManager.Instance.PlaySound(showButtonClip, 0.5f, 1.0f);
			}
		}
		
		private void ShowRequirements(bool _show , bool _animated = false) {
			myOwner.PlayAlphaTween(raceRequirementGrp, 	_show && isMissionStory, _animated);
			myOwner.PlayAlphaTween(raceBtnGrp, 			_show && isRaceAble, _animated);
			myOwner.PlayAlphaTween(nonRaceBtnLbl,		_show && !isRaceAble, _animated);
			if(!isRaceAble) {
				nonRaceBtnLbl.text = isFuelEnough ? Localization.Get("_NEED_TO_UPGRADE") : Localization.Get("_FILL_TANK");
			}
			
			if(!isMissionStory) {
				return;
			}
			
			SeasonMissionRace _mission = CampaignManager.SelectedRace as SeasonMissionRace;
			
			bool _showConditionLabel = (_mission.missionInfo.raceCondition == CampaignManager.RaceConditions.UPGRADE);
			myOwner.PlayAlphaTween(raceRequiredSpecLbl, 	_show && _showConditionLabel, 	_animated);
			myOwner.PlayAlphaTween(requiredLvlGrp, 	_show, _animated);
			if(!_show) {
				return;
			}
			Color	carReq = isCarLevelEnough ? greenColor : redColor;

			skullSp.color = carReq;
			raceRequiredLvlLbl.color = carReq;
			
			if (_showConditionLabel) {
				string _carSpec = isSpecUpgradedEnough ? greenHex : redHex;
				raceRequiredSpecLbl.text = 	upgradeRequiredStr + _carSpec +
					Localization.Get("_" + _mission.missionInfo.conditionDetail) + " " + Localization.Get("_LEVEL") + " " + _mission.missionInfo.conditonValue  + "[-]";
			}
		}
		
		private void ShowMissionGraphics(bool _show, bool _animated = false) {
			myOwner.PlayAlphaTween(challengeGrp, _show && isMissionChallenge, _animated);
			if(!_show) {
				ShowRequirements(_show, _animated);
				return;
			}
			switch(currentMissionType) {
				case RaceType.SeasonMission: {
					SeasonMissionRace _mission = CampaignManager.SelectedRace as SeasonMissionRace;
					missionSp.spriteName = "icon_wheels";
					missionSp.cachedTransform.localPosition = new Vector3(-1.0f, -4.0f, 0.0f);
					missionSp.width  = 101; missionDescLbl.text = Localization.Get(_mission.missionInfo.descriptionKey);
					raceRequiredLvlLbl.text = requiredLvlForRace.ToString();
					break;
				}
				case RaceType.Lader: {
					missionSp.spriteName = "icon_ladder";
					missionSp.cachedTransform.localPosition = Vector3.zero;
					missionSp.width  = 85; missionDescLbl.text = Localization.Get("_ladderDesc");
					break;
				}
				case RaceType.Challenge: {
					missionSp.spriteName = "icon_challenge";
					missionSp.cachedTransform.localPosition = new Vector3(0.0f, 4.0f, 0.0f);
					missionSp.width  = 91; missionDescLbl.text = Localization.Get("_challengeDesc");
					missionDescLbl.text = missionDescLbl.text.Replace("[VALUE]",Blackboard.campaignManager.challengeRacesForSpecialPrize.ToString());
					break;
				}
				case RaceType.Daily: {
					missionSp.spriteName = "icon_daily";
					missionSp.cachedTransform.localPosition = Vector3.zero;
					missionSp.width  = 92; missionDescLbl.text = Localization.Get("_dailyDesc");
					break;
				}
				default: Debug.LogError("Mission type " + currentMissionType + " unsupported!"); return;
			}
			ShowRequirements(_show, _animated);
			SetMissionName();
		}
		
		private void OnRaceTouch(GameObject _target) {
			if(!isFuelEnough) {
				myOwner.ShowPopup(myOwner.fuelPopup);
				new EventTracker.NoFuelTrackingInfo("MainMenu");
			}
			else if(!isRaceAble) {
				if(!isSpecUpgradedEnough) {
					Blackboard.Instance.upgradeInitialSpec = (CarSpecs.SpecType)System.Enum.Parse(typeof(CarSpecs.SpecType), (CampaignManager.SelectedRace as SeasonMissionRace).missionInfo.conditionDetail);
				}
				ChangeState(myOwner.upgradeCarState);
			}
			else {
				SeasonMissionRace _mission = CampaignManager.SelectedRace as SeasonMissionRace;
				bool _gotInWindow = false;
				if(CampaignManager.SelectedRace.raceType == RaceType.SeasonMission)
				{
					myOwner.panelDialogWindow.SetActive(true);
					_gotInWindow = DialogManager.Instance.StartDialog(_mission.missionInfo.preMissionDialog);
					dialogWindowManager.OnFinishDialog += HandleOnFinishDialog;
				}
				if(!_gotInWindow)
				{
					myOwner.StartCoroutine(GoToRace());
				}
			}
		}
		
		private void HandleOnFinishDialog()
		{
			dialogWindowManager.OnFinishDialog -= HandleOnFinishDialog;
			myOwner.StartCoroutine(GoToRace());
		}
		
		private IEnumerator GoToRace() {
			SoundManager.Instance.PlaySound(goRaceClip);
			if(CampaignManager.SelectedRace.raceType == RaceType.Daily)
			{
				saveGame.SetupDailyRacesDate(Blackboard.campaignManager.SelectedCampaign.id);
			}
             
			Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Start);
			myOwner.panelDialogWindow.SetActive(false);
			Blackboard.Instance.TasksFreezeToggle(true);
			myOwner.EnableTouches(false, 0.0f);

			HideMissionButtons();
			myOwner.camController.StartFade(Color.black, goRaceClip.length);
			HOTween.To(Camera.main.transform, goRaceClip.length, new TweenParms().Prop("localPosition", new Vector3(0, 0, 30), true));
			yield return new WaitForSeconds(goRaceClip.length * 0.75f);
			myOwner.LoadScene(CampaignManager.SelectedRace.levelName);
		}
		
		private void OnSeasonChangeTouch(GameObject _target) {
			if(_target == prevSeasonBtn) {
				ChangeSeason(season - 1);
			}
			else if(_target == nextSeasonBtn) {
				ChangeSeason(season + 1);
			}
			else {
				Debug.LogWarning("Target " + _target.name + " can't change season!");
			}
		}
		
		private void OnMissionTouch(GameObject _target) {
			MapButton _mapBtn = _target.GetComponent<MapButton>();
			if(_mapBtn == null) {
				Debug.LogError("Button " + _target.name + " doesn't have a MapButton script!");
				return;
			}
			ChangeMission(_mapBtn);
		}
		
		private void OnChallengeDifficultyTouch(GameObject _target) {
			DoubleSpriteButton _btn = _target.GetComponent<DoubleSpriteButton>();
			if(_btn == null) {
				Debug.LogError("Button " + _target.name + " doesn't have a DoubleSpriteButton script!");
				return;
			}
			ChangeChallengeDifficulty(_btn);
		}
		
		private void OnFuelChangeHandler(int _totalFuel, bool _isEmpty, bool _isFull) {
			if(CampaignManager.SelectedRace != null){
				ShowRequirements(true, true);
			}
		}
		
		private void OnUpgradeFinishHandler(string _carName, CarSpecs.SpecType _specType, int _specLevel, int _carLevel) {
			if(CampaignManager.SelectedRace != null && _carName == saveGame.currentCar && isSpecUpgradedEnough) {
				ShowRequirements(true, true);
			}
		}
		#endregion
		
		#region MissionChange Functions
		
		private void EnteringInMap() {
			myOwner.camController.SetFOV(0.0f, 60.0f);
			RenderSettings.fog = true;
			ShowGraphics(true, true);
			int _season = Mathf.Min(maxSeason - 1, myOwner.saveGame.GetLatestSeasonUnlocked(myOwner.campaignManager.SelectedCampaign.id));
			ChangeSeason(_season);

		
		}
		
		public void ChangeSeason(int _season) {
			if(_season == season || _season < 0 || _season >= maxSeason) {
				return;
			}
			
			season = _season;
			Transform _camTrans = myOwner.mapScene.transform.FindChild("Season " + season + "/Camera Parent");
			isSeasonAvailable = (myOwner.campaignManager.IsSeasonAvailable(season) && 
								!(saveGame.GetCarTier(null, true) < season));
			if(isSeasonAvailable) {
				myOwner.campaignManager.SelectSeason(season);
				raceMissionBtn.progress = myOwner.campaignManager.GetSeasonProgress(season);
				ladderMissionBtn.progress = myOwner.campaignManager.GetCurrentLaderProgress();
			}
			
			float _time = myOwner.camController.FocusOn(null, moveCamClip, _camTrans, Vector3.zero, Vector3.zero, 0.0f, 1.0f);
			myOwner.EnableTouches(false, _time * 1.01f);
			
			ShowSeasonGraphics(true, true, _time);
			ChangeMission(null, true);
		}
		
		private void ChangeMission(MapButton _missionBtn, bool _isForced = false) {
			if(prevMissionBtn == _missionBtn && !_isForced) {
				return;
			}
			bool _isFirst = prevMissionBtn == null;
			bool _isValid = _missionBtn != null;
			
			if(!_isFirst) {
				prevMissionBtn.SelectBtn(false, false);
			}
			prevMissionBtn = _missionBtn;
			if(_isValid) {
				prevMissionBtn.SelectBtn(true, _isFirst);
			}
			if(!_isValid) {
				return;
			}
			if(_isFirst) {
				ShowMissionInfoWindow(true, true);
			}

			currentMissionType = GetMissionType(_missionBtn);
			int _level = 0;
			switch(currentMissionType) {
				case RaceType.SeasonMission:	_level = myOwner.campaignManager.GetNextSeasonMissionIndex(); 		break;
				case RaceType.Challenge: 		_level = 1; 											break;
				case RaceType.Daily:			_level = currentDailyIndex; 							break;
				case RaceType.Lader:			_level = myOwner.campaignManager.GetCurrentLaderLevel(); 	break;
			}
			Race _race = myOwner.campaignManager.GetRace(currentMissionType, _level);
			
			if(currentMissionType == RaceType.SeasonMission) {
				requiredLvlForRace = _race.enemyLevel;
			}
			
			if(isMissionChallenge) {
				ChangeChallengeDifficulty(mediumBtn, true);
			}
			else if(!isMissionStory) {
				ChangeChallengeDifficulty(null, true);
			}
			else {
				EvaluateDifficulty();
			}
			
			ShowMissionGraphics(true, !_isFirst);
		}
		
		private void SetMissionName() {
			switch(currentMissionType) {
				case RaceType.SeasonMission:		
					missionNameLbl.text = Localization.Get("_story") + " - " + Mathf.FloorToInt(raceMissionBtn.progress *100.0f) + "%"; 
					break;
				case RaceType.Lader:
					missionNameLbl.text = Localization.Get("_ladder") + " - " + Mathf.FloorToInt(ladderMissionBtn.progress *100.0f) + "%"; 
					break;
				case RaceType.Challenge: {
					int totalChallenges = saveGame.GetTotalChallenges(myOwner.campaignManager.SelectedCampaign.id, myOwner.campaignManager.SelectedSeasonIndex);
					string _total = " " + Localization.Get("_TOTAL") + ": " + totalChallenges.ToString();
					int _count = totalChallenges % myOwner.campaignManager.challengeRacesForSpecialPrize;
					string _partially = " (" + _count + "/" + myOwner.campaignManager.challengeRacesForSpecialPrize + ")";
					missionNameLbl.text = Localization.Get("_challenge") + _total + _partially;
					break;
				}
				case RaceType.Daily:	
					missionNameLbl.text = Localization.Get("_daily") + " - " + currentDailyIndex + "/" + myOwner.campaignManager.dailyMissionsQuantity; 
					break;
				default: Debug.LogError("Mission type " + currentMissionType + " unsupported!"); return;
			}

			missionNameLbl.text += "  " + GetDifficultyStr(); // What a coincidence! this IS the same for every case
		}
		
		private void ChangeChallengeDifficulty(DoubleSpriteButton _difficultyBtn, bool _isForced = false) {
			if(prevDifficultyBtn == _difficultyBtn && !_isForced) {
				return;
			}
			
			bool _isFirst = prevDifficultyBtn == null;
			if(!_isFirst) {
				prevDifficultyBtn.SelectBtn(false, false);
			}
			prevDifficultyBtn = _difficultyBtn;
			if(prevDifficultyBtn != null) {
				prevDifficultyBtn.SelectBtn(true, _isFirst);
			}
			
			challengeDifficulty = GetChallengeDifficulty(prevDifficultyBtn);
			EvaluateDifficulty();
		}
		
		private string GetDifficultyStr() {
			Difficulty _diff = GetDifficulty(challengeDifficulty);
			if(_diff == Difficulty.EASY) {
				return greenHex + Localization.Get("_easy") + "[-]";
			}
			if(_diff == Difficulty.NORMAL) {
				return orangeHex + Localization.Get("_medium") + "[-]";
			}
			if(_diff == Difficulty.HARD) {
				return redHex + Localization.Get("_hard") + "[-]";
			}
			Debug.LogError("Difficulty " + _diff + " can't be evaluated!");
			return "ERROR";
		}
		
		private void EvaluateDifficulty() {
			Difficulty _curDiff = GetDifficulty(challengeDifficulty);
			SetReward(_curDiff);
			SetMissionName();
		}
		
		private Difficulty GetChallengeDifficulty(DoubleSpriteButton _difficultyBtn) {
			if(_difficultyBtn == easyBtn) {
				return Difficulty.EASY;
			}
			if(_difficultyBtn == mediumBtn)
				return Difficulty.NORMAL;
			if(_difficultyBtn == hardBtn) {
				return Difficulty.HARD;
			}
			return Difficulty.NONE;
		}
		
		private RaceType GetMissionType(MapButton _mapBtn) {
			if(_mapBtn == raceMissionBtn) {
				return RaceType.SeasonMission;
			}
			if(_mapBtn == ladderMissionBtn) {
				return RaceType.Lader;
			}
			if(_mapBtn == challengeMissionBtn) {
				return RaceType.Challenge;
			}
			if(_mapBtn == dailyMissionBtn) {
				return RaceType.Daily;
			}
			Debug.LogWarning("Target " + _mapBtn.name + " can't change mission! Setting 'STORY'");
			return RaceType.SeasonMission;
		}
		
		/// <summary>
		/// Sets the reward by dificulty.
		/// </summary>
		private void SetReward(Difficulty _difficulty) {
			Race race = CampaignManager.SelectedRace;
			bool _isSingleReward = (race.softReward == 0 || race.hardReward == 0);
			myOwner.PlayAlphaTween(oneRewardGrp, _isSingleReward, true);
			myOwner.PlayAlphaTween(twoRewardsGrp, !_isSingleReward, true);
			if(_isSingleReward) {
				bool _isCash = race.softReward != 0;
				singleRewardCashGrp.SetActive(_isCash);
				singleRewardGoldGrp.SetActive(!_isCash);
				if(_isCash) {
					singleCashRewardLbl.text = race.softReward.ToString("n0");
				}
				else {
					singleGoldRewardLbl.text = race.hardReward.ToString("n0");
				}
			}
			else {
				bothCashRewardLbl.text = race.softReward.ToString("n0");
				bothGoldRewardLbl.text = race.hardReward.ToString("n0");
			}
		}
		
		/// <summary>
		/// Returns the difficulty by dificulty, taking in account the car level
		/// returns NORMAL if no other difficulty matches
		/// </summary>
		private Difficulty GetDifficulty(Difficulty _difficulty) {
			Race race = isMissionChallenge ? myOwner.campaignManager.GetRace(currentMissionType, (int)_difficulty) : CampaignManager.SelectedRace;
			int enemyLevel = race.enemyLevel;
			int playerLevel = race.playerLevel == -1 ? saveGame.GetCarValue() : race.playerLevel;
			int percentLevel = Mathf.FloorToInt(playerLevel * Blackboard.DIFFICULTY_PERCENT);
			int margin = playerLevel - enemyLevel;
			if(margin > 0)//To make super easy
			{
				return Difficulty.EASY;
			}
			if(margin <= -percentLevel) {
				return Difficulty.HARD;
			}
			return Difficulty.NORMAL;
		}
		#endregion
	}
	#endregion
	
	#region BossShowState
	[System.Serializable]
	public class BossShowState : FSM.FSMState 
	{
		// Owner of the state
		private MainMenu myOwner;
		
		[SerializeField] private AudioClip firstLabelClip,
										   secondLabelClip,
										   bossClip;
		[SerializeField] private float waitingTime = 1.5f;
		
		[SerializeField] private UILabel bossDescLbl;
		private CampaignManager.SeasonMission bossMission;
		private bool carBuilt;
		
		[SerializeField] private float noise, noiseTime;
		public int season = -1;
		private int currentSeason;
		private Transform currentSeasonObj;
		
		#region Public functions
		
		// Overrided function of the FSMState, is called one time.
		public override void Init()
		{
			myOwner = owner as MainMenu;
			
			ShowGraphics(false, false);
			
			base.Init();
		}
		
		// Overrided function of the FSMState, is called when entering the state.
		public override void Enter(Hashtable _parameters)
		{
			myOwner.lastTouchPanel.SetActive(false);
			myOwner.camController.SetNoise(noise, noiseTime);
			
			if(Debug.isDebugBuild && season >= 0) {
				currentSeason = season;
			}
			else {
				currentSeason = myOwner.saveGame.GetLatestSeasonUnlocked(myOwner.campaignManager.SelectedCampaign.id);
			}
			bossMission = Blackboard.campaignManager.GetSeasonBossMission();
			carBuilt = false;
			bossDescLbl.text = Localization.Get("_" + bossMission.bossName.ToUpper().Replace(" ", "_"));
			ShowBars(false, false);
			StartAnimation();

			base.Enter(_parameters);
		}
		
		// Overrided function of the FSMState, called when exitting.
		public override void Exit(FSM.FSMState _nextState)
		{
			myOwner.camController.ResetNoise();
			myOwner.EnableTouches(false);
			ShowGraphics(false,true);
			ShowBars(true, false);
			
			base.Exit(_nextState);
		}
		#endregion
		
		#region Private functions
		private void ShowBars(bool _showUpper, bool _showLower) {
			myOwner.PlayPositionTween(myOwner.upperBar.gameObject, _showUpper, true);
			myOwner.PlayPositionTween(myOwner.lowerBar.gameObject, _showLower, true);
		}
		
		private void ShowGraphics(bool _show, bool _animated = true) {
			myOwner.PlayAlphaTween(bossDescLbl, _show, _animated);
		}
		#endregion
		
		#region Animation
		/// <summary>
		/// Plays all the animation to show the boss and the labels.
		/// </summary>
		void StartAnimation() {
			myOwner.StartCoroutine(myOwner.ShowScene(myOwner.bossScene, null, BuildCar, myOwner.bossScene.transform.FindChild("Season_" + currentSeason + "/TargetStartingPosition"), CarBuilt));
		}
		private void BuildCar() {
			myOwner.StartCoroutine(myOwner.BuildCar(CarBuilt, false, bossMission.enemyCar, bossMission.enemySKin, bossMission.enemyColor));
		}
		
		private void CarBuilt() {
			if(!carBuilt) {	// Since we have the car once, this will be called twice, so we need to avoid the second call.
				carBuilt = true;
				return;
			}
			
			SoundManager.Instance.PlaySound(bossClip);
			myOwner.camController.FocusOn(ShowLabels, null, myOwner.bossScene.transform.FindChild("Season_" + currentSeason + "/TargetPosition"), Vector3.zero, Vector3.zero, 1, 1.0f);
		}
		
		/// <summary>
		/// Camera stop the travel, show the labels with HOTweenPosition.
		/// </summary>
		private void ShowLabels() {
			int _maxSeasons = myOwner.campaignManager.SelectedCampaign.seasons.Length;
			for(int i = 0; i < _maxSeasons; i++) {
				GameObject _go = myOwner.bossScene.transform.FindChild("Season_" + i).gameObject;
				bool _isCurrentSeason = (i == currentSeason);
				if(_isCurrentSeason) {
					currentSeasonObj = _go.transform;
				}
				_go.SetActive(_isCurrentSeason);
			}
			
			ShowGraphics(true, true);
			
			Texture _tex = Resources.Load("Characters/" + bossMission.bossName) as Texture;
			
			currentSeasonObj.FindChild("Boss Face Parent/Boss Face Tex").renderer.material.mainTexture = _tex;
			myOwner.StartCoroutine(PlayFirstLabelSound(currentSeasonObj.FindChild("Boss Name Parent/Arrows Lbl").GetComponent<TweenPosition>().delay));
			myOwner.StartCoroutine(PlaySecondLabelSound(currentSeasonObj.FindChild("Car Name Parent/Arrows Lbl").GetComponent<TweenPosition>().delay));
		}
		
		private IEnumerator PlayFirstLabelSound(float _delay) {
			yield return new WaitForSeconds(_delay);
			SoundManager.Instance.PlaySound(firstLabelClip);
		}
		
		private IEnumerator PlaySecondLabelSound(float _delay) {
			yield return new WaitForSeconds(_delay);
			SoundManager.Instance.PlaySound(secondLabelClip);
			myOwner.StartCoroutine(DelayedGoToMap());
		}
		
		private IEnumerator DelayedGoToMap() {
			yield return new WaitForSeconds(waitingTime);
			ChangeState(myOwner.mapState);
		}
		#endregion
	}
	#endregion
	
	#region CarBoughtState
	[System.Serializable]
	public class CarBoughtState : FSM.FSMState 
	{
		// Owner of the state
		private MainMenu myOwner;
		
		public Renderer walls,
						ground;
		public Color targetWallsColor;
		public Color targetGroundColor;
		public BezierSplineComponent splineComponent;
		public Vector3[] cameraRotations,
						 lookAtOffsets;
		public float[] cameraDistances;
		
		public AudioClip photoSound,
						 newLetterSound;
		public float rotationLength = 1.4f,
						 photoTransitionLength = 0.8f;
		public EasyFontTextMesh carNameText,
								carTierText;
		public ParticleSystem letterParticle,
							  tierLetterParticle;
		public EaseType rotationEasing;
		[HideInInspector]
		public float fadeOutValue,		// It will be tweened from 0 to 1. It will be used to control the depth.
					 rotationValue;		// It will be tweened from 0 to 1. It will be used to follow the spline.

		private BaseSpline.SplineIterator splineIterator;
		private int photoIndex;
		private Vector3 originalTextNamePosition,
						originalTierNamePosition;
		
		#region Public functions
		
		// Overrided function of the FSMState, is called one time.
		public override void Init()
		{
			myOwner = owner as MainMenu;
			
			base.Init();
			
			carNameText.gameObject.SetActive(false);
			carTierText.gameObject.SetActive(false);
			tierLetterParticle.gameObject.SetActive(false);
			letterParticle.gameObject.SetActive(false);
			
			originalTextNamePosition = carNameText.transform.localPosition;
			originalTierNamePosition = carTierText.transform.localPosition;
		}
		
		// Overrided function of the FSMState, is called when entering the state.
		public override void Enter(Hashtable _parameters)
		{
			myOwner.lastTouchPanel.SetActive(false);
			base.Enter(_parameters);
			
			splineIterator = splineComponent.Spline.GetIterator();
			splineIterator.SetTransform(splineComponent.transform);
			EnterTweens();
		}
		
		// Overrided function of the FSMState, called when exitting.
		public override void Exit(FSM.FSMState _nextState)
		{
			myOwner.EnableTouches(false);
			ShowBars(true, true);
			photoIndex = 0;
			fadeOutValue = 0.0f;
			rotationValue = 0.0f;
			
			carNameText.gameObject.SetActive(false);
			carTierText.gameObject.SetActive(false);
			
			carNameText.transform.localPosition = originalTextNamePosition;
			carTierText.transform.localPosition = originalTierNamePosition;
			
			splineIterator.SetOffsetPercent(0.0f);
			
			tierLetterParticle.gameObject.SetActive(false);
			letterParticle.gameObject.SetActive(false);
			base.Exit(_nextState);
		}
		#endregion
		
		#region Private functions
		
		private void ShowBars(bool _showUpper, bool _showLower) {
			myOwner.PlayPositionTween(myOwner.upperBar.gameObject, _showUpper, true);
			myOwner.PlayPositionTween(myOwner.lowerBar.gameObject, _showLower, true);
		}
		#endregion
		
		#region Funcyos
		private void EnterTweens() {
			myOwner.StartCoroutine(EnterTweensCoroutine());
		}
		
		private IEnumerator EnterTweensCoroutine() {
			AudioClip engineSound = myOwner.playerCarObj.GetComponent<FXController>().sounds.engineStartLine;
			SoundManager.Instance.PlaySound(engineSound);
			ShowBars(false, false);
			
			yield return new WaitForSeconds(0.2f);
			
			HOTween.To(myOwner.carBoughtState, 0.6f, new TweenParms().Prop("fadeOutValue", 1.0f).OnUpdate(OnTweenUpdate, targetWallsColor, targetGroundColor));
			yield return new WaitForSeconds(0.6f);
			
			// Go to the first camera position and start looking the car
			myOwner.camController.StartFade(Color.black, 0.1f);
			yield return new WaitForSeconds(0.1f);
			Camera.main.transform.position = splineIterator.GetPosition();
			Camera.main.transform.LookAt(myOwner.playerCarParent.position + Vector3.up*1.3f);
			myOwner.camController.StartFade(new Color(0, 0, 0, 0), 0.2f);
			yield return new WaitForSeconds(0.2f);
			
			HOTween.To(myOwner.carBoughtState, rotationLength, new TweenParms().Prop("rotationValue", 1.0f).OnUpdate(OnSplineTweenUpdate).Ease(rotationEasing).OnComplete(RotationCompleted));
			SoundManager.Instance.PlaySound(engineSound, 1, 1.1f);
		}
		
		private void ExitTweens() {
			fadeOutValue = 0.0f;
			HOTween.To(myOwner.carBoughtState, 1.0f, new TweenParms().Prop("fadeOutValue", 1.0f).OnUpdate(OnTweenUpdate, Color.white, Color.white).OnComplete(ExitTweensCompleted));
			HOTween.To(carNameText.transform, 0.7f, new TweenParms().Prop("localPosition", new Vector3(0.0f, 5.0f, 0.0f), true));
			HOTween.To(carTierText.transform, 0.7f, new TweenParms().Prop("localPosition", new Vector3(0.0f, 5.0f, 0.0f), true));

			myOwner.camController.FocusOn(null, null, null, Vector3.zero, Vector3.zero, -1.0f, 1.0f);
		}
		
		private void OnTweenUpdate(TweenEvent _event) {
			float _depth = fadeOutValue;
			Color c_wA = (Color) _event.parms[0], c_gA = (Color) _event.parms[1];
			Color c_wB = walls.material.GetColor("_Color");
			Color c_w = Color.Lerp(c_wB, c_wA, _depth);
			walls.material.SetColor("_Color", c_w);
		}
		
		private void OnSplineTweenUpdate(TweenEvent _event) {
			float _depth = _event.tween.elapsed / _event.tween.duration;
			splineIterator.SetOffsetPercent(rotationValue);
			Vector3 _p = splineIterator.GetPosition();
			Camera.main.transform.position = _p;
			Camera.main.transform.LookAt(myOwner.playerCarParent.position + Vector3.up*1.3f);	// HARD-CODED POSITION
		}
		
		private void RotationCompleted() {
			myOwner.StartCoroutine(RotationCompletedCoroutine());
		}
		
		private void ExitTweensCompleted() {
			fsm.ChangeToPreviousStateInRecord();
		}
		
		private IEnumerator RotationCompletedCoroutine() {
			myOwner.camController.StartFade(Color.white, 0.1f);											// Flash the camera to wait the flash!
			yield return new WaitForSeconds(0.1f);
			
			// Put the camera in place for taking the picture!
			Camera.main.transform.localRotation = Quaternion.identity;
			myOwner.camController.InstantFocusOn(myOwner.playerCarParent, lookAtOffsets[photoIndex], cameraRotations[photoIndex], cameraDistances[photoIndex]);
			myOwner.camController.StartFade(new Color(0, 0, 0, 0), 0.12f);										// Flash the camera
			photoIndex++;
			
			// Take the $#%&@ photo!
			SoundManager.Instance.PlaySound(photoSound);
			yield return new WaitForSeconds(photoTransitionLength / 3.0f);
			float _time = myOwner.camController.FocusOn(null, null, myOwner.playerCarParent, lookAtOffsets[photoIndex], cameraRotations[photoIndex], cameraDistances[photoIndex], photoTransitionLength, EaseType.EaseOutExpo);
			photoIndex++;
			yield return new WaitForSeconds(_time - 0.15f);
			SoundManager.Instance.PlaySound(photoSound);
			myOwner.camController.ScreenFlash(Color.white, 0.15f, 0.05f, 0.15f);										// Flash the camera
			
			yield return new WaitForSeconds(0.15f);
			_time = myOwner.camController.FocusOn(null, null, myOwner.playerCarParent, lookAtOffsets[photoIndex], cameraRotations[photoIndex], cameraDistances[photoIndex], photoTransitionLength, EaseType.EaseOutExpo);
			photoIndex++;
			yield return new WaitForSeconds(_time - 0.15f);
			SoundManager.Instance.PlaySound(photoSound);
			myOwner.camController.ScreenFlash(Color.white, 0.15f, 0.05f, 0.15f);										// Flash the camera
			
			yield return new WaitForSeconds(0.15f);
			photoIndex = 3;		// From this index is the front of the car
			_time = myOwner.camController.FocusOn(null, null, myOwner.playerCarParent, lookAtOffsets[photoIndex], cameraRotations[photoIndex], cameraDistances[photoIndex], photoTransitionLength, EaseType.EaseOutExpo);
			photoIndex++;
			yield return new WaitForSeconds(0.3f);
			
			// Camera doesn't rotate from now on, show the car name letter by letter
			yield return myOwner.StartCoroutine(CarName());
		}
		
		private IEnumerator CarName() {
			carNameText.gameObject.SetActive(true);
			letterParticle.gameObject.SetActive(true);
			tierLetterParticle.gameObject.SetActive(true);
			string carName = myOwner.saveGame.carDisplayName;
			string tierName = Localization.Get("_TIER") + " " + (myOwner.saveGame.GetCarTier(null, true) + 1);
			int quantity = carName.Length;
			for(int i = 0; i < quantity; i++) {
				string newText = " ";
				for(int j = 0; j <= i; j++) {
					newText += carName[j];
				}
				carNameText.Text = newText;
				SoundManager.Instance.PlaySound(newLetterSound);
				Vector3 _particlePosition = carNameText.transform.position + carNameText.renderer.bounds.extents.x * carNameText.transform.right - carNameText.transform.forward * 0.3f;
				letterParticle.transform.position = _particlePosition;
				letterParticle.Play();
				yield return new WaitForSeconds(0.1f);
			}
			yield return new WaitForSeconds(0.25f);
			carTierText.gameObject.SetActive(true);
			carTierText.Text = tierName;
			SoundManager.Instance.PlaySound(newLetterSound, 1, 0.8f);
			tierLetterParticle.transform.position = carTierText.transform.position;
			tierLetterParticle.Play();
			yield return new WaitForSeconds(2.0f);
			
			// Exit out
			ExitTweens();
		}
		#endregion
	}
	#endregion
	
	#region LoadLevelState
	[System.Serializable]
	public class LoadLevelState : FSM.FSMState 
	{
		public override void Enter (Hashtable _parameters)
		{
			base.Enter (_parameters);
			MusicManager.Instance.defaultVolume = Blackboard.Instance.defaultSoundVolume;
			MusicManager.Instance.SetVolume(0.0f, 0.5f);
			if(_parameters != null && _parameters.Contains("scene")) {
				SceneLoader.LoadScene((string) _parameters["scene"], false, null);
			}
			else {
				Debug.LogWarning("Called state LoadLevelState without a scene");
			}
			Blackboard.applicationPlace = "LOADING";
		}
	}
	#endregion
}
