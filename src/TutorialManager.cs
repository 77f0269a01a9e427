/*
 * Runs a save-backed tutorial as a linear state machine over the Stages enum; the inspector-filled
 * stages list must hold one entry per enum value, in the same order. Initialize restores the saved
 * stage and calls CheckStateTutorial, which sets up activeStage by opening a dialog, loading a
 * mission, showing a window, pointing an arrow or subscribing to a game or menu event. Each
 * handler later calls NextStage, directly or through Invoke with the per-stage delay field.
 * NextStage adds one to activeStage, saves it when that entry has saveState, and calls
 * CheckStateTutorial again. DeactivateExcept and Reactivate block and restore other UI colliders.
 */
using System;
using Holoville.HOTween;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class TutorialManager : MonoBehaviour {

	public const float ANIMATION_TIME = 1f;

	/// <summary>
	/// The numeric order matters: NextStage advances by adding one, saved games store the value as
	/// an int, and CheckStateTutorial and IsStateValid use it as an index into stages. Inserting or
	/// reordering members shifts every saved stage and every entry of the stages list.
	/// </summary>
	public enum Stages {
		START_DIALOG,
		LOADMISSION_1,
		WAITFORSTARTPOPUP,              //Wait for the start popup to show and confirm only used the first time the player races the first missiom
		START_EXPLANATION,              //Tutorial window explanation of the start race mechanic
		WAITFORSTARTSTATE,              //Waiting for the countdown state of the state machine
		START_TUTORIAL,                 //Indications of start race mechanic
		WAITINGFORCHARGESTATE,
		CHARGE_EXPLANATION,             //Tutorial window explanation of the charge state
		CHARGE_TUTORIAL,                //Indications for the charge mechanic
		WAITFORCOMBAT,                  //Waiting for the first combat state to begin racing from the charge objectives
		COMBAT_EXPLANATION,             //Tutorial window explanation of the first combat
		WAITFORMENU1,                   //Waiting to back to main menu   
		PREBUY_DIALOG,                  //Dialog before buying the second car
		UNIQUEREWARD,                   //Special Offer info panel
		CARSCROLLSELECT,                //Scroll cars and select second car highlight
		BUY_UI_BLOCK,                   //Block UI except the Buy button
		BUY_CAR_POSTDIALOG,             //Dialog after buying the second car
		MISSION2_PREDIALOG,             //Dialog explaining to buy an upgrade
		LOADMISSION_2,                  //Load the second mission starting directly with the curvin objectives
		WAITFORCURVE,                   //Waiting for the curving state
		CURVE_EXPLANATION,              //Tutorial window explanation of the curving state
		WAITFORMENU2,                   //Waiting for the menu to join the character and upgrade menu
		UPGRADE_DIALOG,                 //Dialog to make the player buy the suspension upgrade
		BUY_UPGRADE_BLOCK,              //Block the UI except buying the upgrade
		BACKTOMENU,                     //Arrow indicating go back to menu
		GOTORACE,                       //Arrow indicating where to go
		SEASSON_RACE,                   //Arrow indicating where to press the race custom button
		BEGIN_RACE,                     //Arrow indicating where to press the start race button
		WAITFORMISSION3,                //Waiting for the that's not your turn mission
		WAITFORCOMBAT2,                 //Waiting for the first combat of the race and deffense
		SECONDARY_EXPLANATION,          //Tutorial window explanation of the secondary weapons
		SECONDARY_SWITCH,               //Tap to switch indication, the state machine pauses here
		WAITFORCAMERAPOSITION,
		SECONDARY_EXPLANATION2,
		WAITFORMENU3,                   //Waiting to back to main menu   
		HOME_UI_BLOCK,                  //Block UI except the Copilot button
		COPILOT_SELECT_BLOCK,           //Model space where the copilot is and arrow indicating the tutorial copilot
		COPILOT_BUY_BLOCK,              //Block UI except the button to buy
		BACKTOMENU2,                    //Arrow indicating go back to menu
		GOTORACE2,                      //Arrow indicating where to go
		SEASSON_RACE2,                  //Arrow indicating where to press the race custom button
		BEGIN_RACE2,                    //Arrow indicating where to press the start race button
		WAITFORMISSION4,                //Waiting for the defense mechanics mission
		WAITFORDEFENSE,                 //Waiting to begin deffense state
		DEFESE_EXPLANATION,             //Tutorial window explanation of the deffense state
		WAITFORMENU4,                   //Waiting to back to main menu   
		BLOCK_UI_COP_IMPROVE,           //Model space where the left side of the UI and arrow indicating improve button
		BLOCK_BUY_COP_IMPROVE,          //Model space where the left side of the UI and arrow indicating cash button
		BACKTOMENUCOP,                  //Arrow indicating go back to menu
		GOTORACECOP,                    //Arrow indicating where to go
		DIALOGMAP,                      //Dialog finishing the mac
		WAITFORMISSION5,                //Waiting for mission 5 to start (custmization introduction)
		WAITFORMENU5,                   //Waiting to back to main menu   
		BLOCK_UI_CUSTOMIZE,             //Arrow indicating Customize button
		BLOCK_UI_COLOR,
		BUY_COLOR,                      //Arrow indicating where to go
		WAITFORRACE8,                   //Waiting for Race 8 to show the power up tutorial
		WAITFORPOWERUPPOPUP,            //Wait for the power up popup to show and confirm only used the first time the player races the first missiom
		POWERUP_EXPLANATION,
		POWERUP_TUTORIAL,
		WAITFORCOMBATPOWER,
		POWERUPEXPLANATION2,
		POWERUPTUTORIAL2,
		WAITFORMENU6,                   //Waiting for the menu to activate after the race is completed
		CHECKRACE6,
		ENDED,                          //Resets everything, lets the player do whatever he wants
	};

	/// <summary>
	/// Returns the cached instance, or on first use instantiates the TutorialManager prefab from
	/// Resources, names it, keeps it across scene loads and caches its component. When the prefab
	/// or its component is missing it logs an error and returns null, so callers must handle null.
	/// </summary>
	public static TutorialManager Instance {
		get {
			if (TutorialManager.instance == null) {
				var gameObject = (GameObject)Resources.Load("TutorialManager");
				if (gameObject != null) {
					gameObject = (GameObject)Instantiate(gameObject);
					gameObject.name = "TutorialManager";
					TutorialManager.instance = gameObject.GetComponent<TutorialManager>();

					if(TutorialManager.instance == null) {
						Debug.LogError("No TutorialManager component added to the GameObject");
						return null;
					}
					DontDestroyOnLoad(gameObject);
				}
				else {
					Debug.LogError("Add the TutorialManager prefab to Resources folder");
					return null;
				}
			}
			return TutorialManager.instance;
		}
		private set {
			TutorialManager.instance = value;
		}
	}

	private static TutorialManager instance;

	/// <summary>
	/// Child 0 of the main menu's tap-here marker, looked up anew on every read, so
	/// MainMenu.Instance and its marker must exist; DisplayArrowMenu positions this transform's
	/// parent.
	/// </summary>
	private Transform tapHereMarkerArrow {
		get {
			return MainMenu.Instance.tutorialTapHere.transform.GetChild(0);
		}
		set {
			tapHereMarkerArrow = value;
		}
	}

	/// <summary>
	/// Child 1 of the same marker; DisplayArrowMenu and the purchase and click listeners fade its
	/// UIWidget alpha in and out around the arrow.
	/// </summary>
	private Transform tapHereMarkerFade {
		get {
			return MainMenu.Instance.tutorialTapHere.transform.GetChild(1);
		}
		set {
			tapHereMarkerArrow = value;
		}
	}

	/// <summary>
	/// In-game marker on the HUD, read anew each time; its child 0 carries the UILocalize label
	/// switched between the _tapHold and _Tap keys.
	/// </summary>
	private Transform tapHereIngameMarker  {
		get {
			return DRHud.Instance.tutorialTapHere.transform;
		}
		set {
			tapHereIngameMarker = value;
		}
	}

	/// <summary>
	/// First ManagerDialogWindow under the dialog panel, searched including inactive children; if
	/// none exists, indexing the empty array throws.
	/// </summary>
	private ManagerDialogWindow dialogWindowManager {
		get {
			return MainMenu.Instance.panelDialogWindow.GetComponentsInChildren<ManagerDialogWindow>(true)[0];
		}
		set {
			dialogWindowManager = value;
		}
	}

	/// <summary>
	/// Indexed by the int value of Stages. saveState marks entries where progress is written and
	/// from which a resumed game restarts, missionIndex feeds StartMission, and dialogID feeds
	/// StartDialog.
	/// </summary>
	public List<TutorialStage> stages = new List<TutorialStage>();
	/// <summary>
	/// Seconds of real time before an explanation window accepts a tap; SubscribeWindowDeactivate
	/// scales it by the slowed time scale.
	/// </summary>
	public int explanationsDelay = 2;

	private DRSaveGame saveGame;
	/// <summary>
	/// Set by Initialize and IsStateValid, advanced by NextStage, and reassigned by the
	/// CheckStateTutorial branches that skip ahead.
	/// </summary>
	public Stages activeStage;
	private CampaignManager campaignManager;
	/// <summary>
	/// Colliders disabled by the latest DeactivateExcept call, kept so Reactivate re-enables
	/// exactly those; null until the first call.
	/// </summary>
	private List<BoxCollider> boxColliders = null;
	/// <summary>
	/// Button the current stage waits on; DisplayArrowDelay points at it and OnClickMenuListener
	/// unsubscribes from it, so it must stay set until those run.
	/// </summary>
	private GameObject objectListening;
	private GameObject arrowPointerIngame;
	/// <summary>
	/// Time scale in force before the tutorial slowed the game; Resume restores it.
	/// </summary>
	public float previousTimeScale;
	/// <summary>
	/// FSM states any of which ends the current wait in GameModeListener; cleared when one is
	/// reached.
	/// </summary>
	private List<FSM.FSMState> listeningToMode = new List<FSM.FSMState>();
	private TutorialWindowManager tutorialWindowManager;
	/// <summary>
	/// Seconds before the next stage when a handler advances through Invoke. Each stage that needs
	/// one sets it, and NextStage resets it to zero.
	/// </summary>
	private float delay = 0f;
	private Race lastRace;
	private bool awaitingUser = true;
	/// <summary>
	/// Lets a debug build start at debugStage when the tutorial is skipped; Awake forces it off in
	/// other builds.
	/// </summary>
	public bool debuging = false;
	public Stages debugStage;
	[HideInInspector]
	public bool isPaused = false;

	[Serializable]
	public class TutorialStage {

		public bool saveState = false;
		public int missionIndex = 0;
		public string name = string.Empty;
		public string dialogID = string.Empty;

		public void StartDialog() {
			DialogManager.Instance.StartDialog(dialogID);
		}
	}

	/// <summary>
	/// Claims the singleton slot and survives scene loads, so handlers added to
	/// SceneLoader.OnSceneLoaded stay attached when a mission or menu scene loads.
	/// </summary>
	private void Awake() {
		TutorialManager.instance = this;
		DontDestroyOnLoad(this);
		listeningToMode = new List<FSM.FSMState>();
		if (!Debug.isDebugBuild) {
			debuging = false;
		}
	}

	/// <summary>
	/// In the normal path the saveGame == null check makes every call after the first do nothing.
	/// Any stage before SECONDARY_EXPLANATION2 clears the saved copilotIndex to -1 and saves before
	/// the stage setup runs.
	/// </summary>
	public void Initialize() {
		if (!Blackboard.Instance.skipTutorial) {
			if (saveGame == null) {
				saveGame = SaveGame<DRSaveGame>.LoadedSaveGame;
				// The saved int is cast straight to Stages, so it must be a valid index into
				// stages for IsStateValid.
				activeStage = (Stages)saveGame.tutorialStage;
				IsStateValid();
				campaignManager = Blackboard.Instance.GetComponent<CampaignManager>();
				if ((int)activeStage < (int)Stages.SECONDARY_EXPLANATION2) {
					saveGame.copilotIndex = -1; 
					Blackboard.Instance.Save();
				}
				CheckStateTutorial();
			}
		} else {
			if (debuging) {
				saveGame = SaveGame<DRSaveGame>.LoadedSaveGame;
				activeStage = debugStage;
				campaignManager = Blackboard.Instance.GetComponent<CampaignManager>();
				if ((int)activeStage < (int)Stages.SECONDARY_EXPLANATION2) {
					saveGame.copilotIndex = -1; 
					Blackboard.Instance.Save();
				}
				CheckStateTutorial();	
			} else {
				activeStage = Stages.ENDED;	
			}
		}
	}

	/// <summary>
	/// Moves a saved stage that is not a saveState entry forward to the next entry that is. For
	/// example, if entry 3 (START_EXPLANATION) has saveState false and 5 is the first later flagged
	/// entry, activeStage and saveGame.tutorialStage become 5, without saving here. With no later
	/// flagged entry the stage stays as loaded.
	/// </summary>
	public void IsStateValid() {
		if (!stages[(int)activeStage].saveState) {
			for(int i= (int)activeStage + 1;i < stages.Count; i++) {
				if (stages[i].saveState) {
					saveGame.tutorialStage = i;
					activeStage = (Stages)saveGame.tutorialStage;
					break;
				}
			}
		}
	}

	/*
    **Función para activar y llevar a cabo las acciones del tutorial
    */
    public void CheckStateTutorial() {
		// A stage at or past the end of the list runs no setup, so a list shorter than the enum
		// stops the tutorial at its last entry.
		if ((int)activeStage < stages.Count) {
			switch (activeStage)
			{
				case Stages.START_DIALOG:
					// Limits the UI camera to the UIDialog layer, so only the dialog is drawn by
					// it.
					MainMenu.Instance.transform.FindChild("UI Camera").GetComponent<Camera>().cullingMask = LayerMask.GetMask("UIDialog");
					StartDialog();
					break;
				case Stages.LOADMISSION_1:
					// Season 0 must be selected before StartMission reads the race for this
					// entry's missionIndex; MissionLoaded advances once the scene is loaded.
					campaignManager.SelectSeason(0);
					SubscribeMission();
					StartMission();
					break;
				case Stages.WAITFORSTARTPOPUP:
					// Records the time scale and waits for the game's tutorial-resume event;
					// Resume restores the scale and advances.
					GameMode.Instance.OnTutorialResume              += Resume;
					previousTimeScale                               = Time.timeScale;
					break;
				case Stages.START_EXPLANATION:
					ShowTutorialWindow("_STARTTITLE", "_TUTORIAL_START", 0, _changeStageTutorial: true);
					break;
				case Stages.WAITFORSTARTSTATE:
					// GameModeListener advances when the game FSM enters the countdown state;
					// delay is zero here, so immediately.
					listeningToMode.Add(GameMode.Instance.countdownState);
					GameMode.Instance.Fsm.OnStateChange += GameModeListener;
					break;
				case Stages.START_TUTORIAL:
					// Remembers the start QTE widget; when the tutorial-pause event fires, Pause
					// slows time and points the in-game arrow at it.
					arrowPointerIngame                              = DRHud.Instance.startQTE.gameObject;
					GameMode.Instance.OnTutorialPause               += Pause;
					break;
				case Stages.WAITINGFORCHARGESTATE:
					listeningToMode.Add(GameMode.Instance.chargingState);
					GameMode.Instance.Fsm.OnStateChange += GameModeListener;
					// Read by GameModeListener, so the charge explanation opens 0.7 seconds of
					// game time after the charging state begins.
					delay = 0.7f;
					break;
				case Stages.CHARGE_EXPLANATION:
					ShowTutorialWindow("_CHARGETITLE", "_TUTORIAL_CHARGE", 1, _changeStageTutorial:true );
					break;
				case Stages.CHARGE_TUTORIAL:
					DRHud.Instance.ChargeBtnToggle                  = true;
					arrowPointerIngame                              = DRHud.Instance.chargeButtonSp.gameObject;
					GameMode.Instance.OnTutorialPause += Pause;
					break;
				case Stages.WAITFORCOMBAT:
					listeningToMode.Add(GameMode.Instance.attackingState);
					GameMode.Instance.Fsm.OnStateChange += GameModeListener;
					// Switches the enemy AI off; BeginFighting switches it back on 4.5 seconds
					// into WAITFORMENU1.
					GameMode.Instance.transform.FindChild("EnemyIA").GetComponent<EnemyVehicle>().ToggleIas(false);
 					delay = 1.5f;
					break;
				case Stages.COMBAT_EXPLANATION:
					// Input mode picks the text key and tutorial number: finger reticle uses 2,
					// tilt uses 5.
					if (DRInput.Instance.useFingerReticle) {
						ShowTutorialWindow("_COMBATTITLE", "_TUTORIAL_COMBAT", 2, _changeStageTutorial:true);
					} else {
						ShowTutorialWindow("_COMBATTITLE", "_TUTORIAL_COMBAT_TILT", 5, _changeStageTutorial:true);	
					}
					break;
				case Stages.WAITFORMENU1:
					// Both invokes count game time. BeginFighting re-enables the enemy AI after
					// 4.5 s; CheckShooting may show a reminder after 20 s.
					Invoke("BeginFighting", 4.5f);
					Invoke("CheckShooting", 20f);
					listeningToMode.Add(GameMode.Instance.attackingState);
					// Closing the end-game chest points the arrow at the next button. The stage
					// advances when the MainMenu scene loads, and the menu is told to open on car
					// selection.
					UIEventListener.Get(DRHud.Instance.endGameWindowInstance.GetComponent<EndGame>().chestCloseTex.gameObject).onClick +=  EndGameModeListener;
					Blackboard.Instance.menuInitialState = MenuStates.SELECT_CAR;
					SubscribeMainMenu();
					break;
				case Stages.PREBUY_DIALOG:
					Blackboard.Instance.menuInitialState = MenuStates.SELECT_CAR;
					StartDialog();
					break;
				case Stages.UNIQUEREWARD:                          
					ShowUniqueReward();
					break;
				case Stages.CARSCROLLSELECT:
					// Only car buttons, the three tabs and the last touch panel stay clickable.
					// The select label pulses in an endless yoyo alpha tween, and selecting a car
					// calls NextStage directly.
					List<GameObject> exceptions = new List<GameObject>();
					exceptions.AddRange(MainMenu.Instance.selectCarState.carBtns);
					exceptions.Add(MainMenu.Instance.lastTouchPanel);
					exceptions.Add(MainMenu.Instance.selectCarState.weapon1TabBtn);
					exceptions.Add(MainMenu.Instance.selectCarState.weapon2TabBtn);
					exceptions.Add(MainMenu.Instance.selectCarState.carTabBtn);
					MainMenu.Instance.highlight.SetActive(true);
					HOTween.To(MainMenu.Instance.selectCarState.labelSelect.GetComponent<UILabel>(), 1f, new TweenParms().Prop("alpha", 190f).Loops(-1, LoopType.Yoyo));
					MainMenu.Instance.selectCarState.labelSelect.SetActive(true);
					MainMenu.Instance.selectCarState.OnCarSelected 	+= NextStage;
					DeactivateExcept(exceptions.ToArray());
					break;
				case Stages.BUY_UI_BLOCK:
					// Undoes the previous stage's blocking, tween, highlight and subscription
					// before blocking again, now also leaving rightBtn and leftBtn, the target,
					// clickable.
					Reactivate();
					HOTween.Kill(MainMenu.Instance.selectCarState.labelSelect.GetComponent<UILabel>());
					MainMenu.Instance.highlight.SetActive(false);
					MainMenu.Instance.selectCarState.labelSelect.SetActive(false);
					MainMenu.Instance.selectCarState.OnCarSelected 	-= NextStage;
					exceptions 										= new List<GameObject>();
					exceptions.AddRange(MainMenu.Instance.selectCarState.carBtns);
					exceptions.Add(MainMenu.Instance.lastTouchPanel);
					exceptions.Add(MainMenu.Instance.selectCarState.weapon1TabBtn);
					exceptions.Add(MainMenu.Instance.selectCarState.weapon2TabBtn);
					exceptions.Add(MainMenu.Instance.selectCarState.carTabBtn);
					exceptions.Add(MainMenu.Instance.selectCarState.rightBtn);
					objectListening 								= MainMenu.Instance.selectCarState.leftBtn;
					// The arrow appears 0.4 s later through DisplayArrowDelay, which reads
					// objectListening at that time.
					Invoke("DisplayArrowDelay", 0.4f);
					exceptions.Add(objectListening);
					// The click (OnCarBought) only clears the arrow and blocking; the stage
					// advances on the FSM move from carBoughtState back to selectCarState.
					MainMenu.Instance.Fsm.OnStateChange 			+= OnCarBoughtListen;
					MainMenu.Instance.selectCarState.OnCarBought 	+= OnCarBuyClick;
					DeactivateExcept(exceptions.ToArray());
					break;
				case Stages.BUY_CAR_POSTDIALOG:
					StartDialog();
					break;
				case Stages.MISSION2_PREDIALOG:
					StartDialog();
					break;
				case Stages.LOADMISSION_2:
					campaignManager.SelectSeason(0);
					SubscribeMission();
					StartMission();
					break;
				case Stages.WAITFORCURVE:
					listeningToMode.Add(GameMode.Instance.curveState);
					GameMode.Instance.Fsm.OnStateChange += GameModeListener;
					break;
				case Stages.CURVE_EXPLANATION:
					if (DRInput.Instance.useFingerReticle) {
						ShowTutorialWindow ("_CURVETITLE", "_TUTORIAL_CURVE", 3, _changeStageTutorial: true);
					} else {
						ShowTutorialWindow ("_CURVETITLE", "_TUTORIAL_CURVE_TILT", 6, _changeStageTutorial: true);
					}
					break;
				case Stages.WAITFORMENU2:
					Blackboard.Instance.menuInitialState = MenuStates.UPGRADE_CAR;
					SubscribeMainMenu();
					break;
				case Stages.UPGRADE_DIALOG:
					Blackboard.Instance.menuInitialState = MenuStates.UPGRADE_CAR;
					StartDialog();
					break;
				case Stages.BUY_UPGRADE_BLOCK:	
					Reactivate();
					MainMenu.Instance.upgradeCarState.OnUpgradeSelected -= NextStage;
					exceptions = new List<GameObject>();
					// Cash and gold buttons stay active with the arrow on cash; buying the upgrade
					// clears the arrow and advances 0.1 s later.
					objectListening = MainMenu.Instance.upgradeCarState.upgradeCarController.cashBtn;
					exceptions.Add(objectListening);
					exceptions.Add(MainMenu.Instance.upgradeCarState.upgradeCarController.goldBtn);
					DisplayArrowMenu(objectListening, 30, true);
					delay = 0.1f;
					MainMenu.Instance.upgradeCarState.OnUpgradeBought += OnUpgradeBoughtListen;
					DeactivateExcept(exceptions.ToArray());						
					break;
				case Stages.BACKTOMENU:
					// If the upgrade screen has already been left, this stage passes straight
					// through to GOTORACE.
					if (MainMenu.Instance.Fsm.GetCurrentState() == MainMenu.Instance.upgradeCarState) {
						objectListening = MainMenu.Instance.backBtn.gameObject;
						DisplayArrowMenuDown(objectListening, 30, true);
						UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
						DeactivateExcept(objectListening);
					} else {
						NextStage();
					}
					break;
				case Stages.GOTORACE:
					// When the next season mission index is already 3, the flow jumps to
					// WAITFORMENU3 and NextStage lands one past it on HOME_UI_BLOCK. Otherwise the
					// race button is the only active target and the next stage starts 8.5 s after
					// it is pressed.
					if (Blackboard.campaignManager.GetNextSeasonMissionIndex() == 3) {
						activeStage = Stages.WAITFORMENU3;
						NextStage();
					} else {
						objectListening = MainMenu.Instance.homeState.raceBtn;
						DisplayArrowMenu(objectListening, 30, true);
						delay = 8.5f;
						UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
						DeactivateExcept(objectListening);
					}
					break;
				case Stages.SEASSON_RACE:
					objectListening = MainMenu.Instance.mapState.raceMissionBtn.gameObject;
					// Offset 130 raises the arrow further above the mission button than the
					// default 30.
					DisplayArrowMenu(objectListening, 130, true);
					delay = 0.5f;
					UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
					DeactivateExcept(objectListening);
					break;
				case Stages.BEGIN_RACE:
					objectListening = MainMenu.Instance.mapState.raceBtn;
					DisplayArrowMenu(objectListening, 30, true);
					UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
					DeactivateExcept(objectListening);
					break;
				case Stages.WAITFORMISSION3:
					// Advances once a season mission scene has loaded.
					SubscribeMission();
					break;
				case Stages.WAITFORCOMBAT2:
					// Either the attacking or the defense state ends the wait, 1 s later.
					listeningToMode.Add(GameMode.Instance.attackingState);
					listeningToMode.Add(GameMode.Instance.defenseState);
					delay = 1f;
					GameMode.Instance.Fsm.OnStateChange += GameModeListener;
					break;
				case Stages.SECONDARY_EXPLANATION:
					ShowTutorialWindow("_SECONDARYTITLE", "_TUTORIAL_SECONDARY_1", 4, _changeStageTutorial:true);
					// Index 0 of the player's secondary weapons must exist here.
					GameMode.Instance.PlayerVehicle.Weapons.SecondaryWeapons[0].ReloadCompleted(true);
					break;
				case Stages.SECONDARY_SWITCH:
					// Attack buttons are turned on with the main attack off, and the first
					// secondary shot calls ReenableToggle. The marker text key becomes _tapHold,
					// and Pause is subscribed before PauseTutorial is called.
					DRHud.Instance.AttackBtnsToggle                 = true;
					DRHud.Instance.MainAttackBtnToggle              = false;
					GameMode.Instance.PlayerVehicle.Weapons.SecondaryWeapons[0].OnBulletShoot += ReenableToggle;
					arrowPointerIngame                              = DRHud.Instance.secondaryButtonAttack.gameObject;
					tapHereIngameMarker.GetChild(0).GetComponent<UILocalize>().key = "_tapHold";
					GameMode.Instance.OnTutorialPause += Pause;
					GameMode.Instance.PauseTutorial();
					break;
				case Stages.WAITFORCAMERAPOSITION:
					// Resets the marker key and advances at once; SECONDARY_EXPLANATION2 also
					// passes straight through, so the next waiting stage is WAITFORMENU3.
					tapHereIngameMarker.GetChild(0).GetComponent<UILocalize>().key = "_Tap";
					NextStage();
					break;
				case Stages.SECONDARY_EXPLANATION2:
					NextStage();
					break;
				case Stages.WAITFORMENU3:
					// The menu opens on HOME, and the stage advances when the MainMenu scene
					// loads.
					Blackboard.Instance.menuInitialState = MenuStates.HOME;
					lastRace = CampaignManager.SelectedRace;
					SubscribeMainMenu();
					break;
				case Stages.HOME_UI_BLOCK:
					// At next mission index 3 the copilot button is the target. Otherwise the
					// stage is rewritten to BACKTOMENU and run directly with CheckStateTutorial,
					// not NextStage, so nothing is saved for that jump.
					if (Blackboard.campaignManager.GetNextSeasonMissionIndex() == 3) {
						objectListening = MainMenu.Instance.homeState.copilotBtn;
						DisplayArrowMenu(objectListening, 30, true);
						delay = 1f;
						UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
						DeactivateExcept(objectListening);
					} else {
						activeStage = Stages.BACKTOMENU;
						CheckStateTutorial();
					}
					break;
				case Stages.COPILOT_SELECT_BLOCK:
					// Only copilot buttons stay clickable; choosing one advances 0.45 s later
					// through ChangeStageWithDelayCopilot.
					exceptions = new List<GameObject>();
					exceptions.AddRange(MainMenu.Instance.selectCopilotState.copilotBtns);
					MainMenu.Instance.highlight.SetActive(true);
					HOTween.To(MainMenu.Instance.selectCopilotState.labelSelect.GetComponent<UILabel>(), 1f, new TweenParms().Prop("alpha", 190f).Loops(-1, LoopType.Yoyo));
					MainMenu.Instance.selectCopilotState.labelSelect.SetActive(true);
					delay = 0.45f;
					MainMenu.Instance.selectCopilotState.OnCopilotSelected += ChangeStageWithDelayCopilot;
					DeactivateExcept(exceptions.ToArray());						
					break;
				case Stages.COPILOT_BUY_BLOCK:	
					Reactivate();
					exceptions = new List<GameObject>();
					exceptions.AddRange(MainMenu.Instance.selectCopilotState.copilotBtns);
					exceptions.Add(MainMenu.Instance.selectCopilotState.freeCopilotBtn);
					// Points at the free copilot button without the fade; buying advances 0.5 s
					// later.
					DisplayArrowMenu(MainMenu.Instance.selectCopilotState.freeCopilotBtn, 30, false);
					delay = 0.5f;
					MainMenu.Instance.selectCopilotState.OnCopilotPurchased += OnCopilotPurchasedListener;
					DeactivateExcept(exceptions.ToArray());						
					break;
				case Stages.BACKTOMENU2:
					if (MainMenu.Instance.Fsm.GetCurrentState() == MainMenu.Instance.selectCopilotState) {
						// Hides the highlight and label set up in COPILOT_SELECT_BLOCK before
						// pointing at the back button.
						MainMenu.Instance.highlight.SetActive(false);
						MainMenu.Instance.selectCopilotState.labelSelect.SetActive(false);
						objectListening = MainMenu.Instance.backBtn.gameObject;
						DisplayArrowMenuDown(objectListening, 30, true);
						UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
						DeactivateExcept(objectListening);
					} else {
						NextStage();
					}
					break;
				case Stages.GOTORACE2:
					// At index 3 the race button is the target. At 4 the flow jumps to
					// WAITFORMENU4 and NextStage lands on BLOCK_UI_COP_IMPROVE. For any other
					// index nothing is set up and the tutorial stays here until CheckStateTutorial
					// runs again.
					if (Blackboard.campaignManager.GetNextSeasonMissionIndex() == 3) {
						objectListening = MainMenu.Instance.homeState.raceBtn;
						DisplayArrowMenu(objectListening, 30, true);
						delay = 1.8f;
						UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
						DeactivateExcept(objectListening);
					} else if (Blackboard.campaignManager.GetNextSeasonMissionIndex() == 4) {
						activeStage = Stages.WAITFORMENU4;
						NextStage();
					}
					break;
				case Stages.SEASSON_RACE2:
					objectListening = MainMenu.Instance.mapState.raceMissionBtn.gameObject;
					DisplayArrowMenu(objectListening, 130, true);
					delay = 0.5f;
					UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
					DeactivateExcept(objectListening);
					break;
				case Stages.BEGIN_RACE2:
					objectListening = MainMenu.Instance.mapState.raceBtn;
					DisplayArrowMenu(objectListening, 30, true);
					UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
					DeactivateExcept(objectListening);					
					break;
				case Stages.WAITFORMISSION4:
					SubscribeMission();
					break;
				case Stages.WAITFORDEFENSE:
					// Setting DEFESE_EXPLANATION makes NextStage land on WAITFORMENU4, so
					// DEFESE_EXPLANATION's window does not run on this path.
					activeStage = Stages.DEFESE_EXPLANATION;
					NextStage();
					break;
				case Stages.DEFESE_EXPLANATION:
					ShowTutorialWindow("_DEFENSETITLE", "_TUTORIAL_COPILOT", 2, _changeStageTutorial:true);
					break;
				case Stages.WAITFORMENU4:
					Blackboard.Instance.menuInitialState = MenuStates.SELECT_COPILOT;
					lastRace = CampaignManager.SelectedRace;
					SubscribeMainMenu();
					break;
				case Stages.BLOCK_UI_COP_IMPROVE:
					// Index 4 points at the copilot weapon tab. Index 5 jumps to WAITFORMENU5 so
					// NextStage lands on BLOCK_UI_CUSTOMIZE. Any other index reruns BACKTOMENU2
					// directly, without saving.
					if (Blackboard.campaignManager.GetNextSeasonMissionIndex() == 4) {
						Blackboard.Instance.menuInitialState = MenuStates.SELECT_COPILOT;
						objectListening = MainMenu.Instance.selectCopilotState.weapon1Tab;
						DisplayArrowMenu(objectListening, 30, true);
						delay = 0.5f;
						UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
						DeactivateExcept(objectListening);
					} else if (Blackboard.campaignManager.GetNextSeasonMissionIndex() == 5) {
						activeStage = Stages.WAITFORMENU5;
						NextStage();
					} else {
						activeStage = Stages.BACKTOMENU2;
						CheckStateTutorial();
					}

					break;
				case Stages.BLOCK_BUY_COP_IMPROVE:
					// Runs on every entry into this stage, passing the copilot weapon's level-1
					// upgrade price to ModifyMoney before the cash button is pointed at.
					Blackboard.saveGame.ModifyMoney(MainMenu.Instance.selectCopilotState.currentCopilot.weapon1.GetUpgradePrice(true, 1));
					objectListening = MainMenu.Instance.selectCopilotState.cashBtn;
					DisplayArrowMenu(objectListening, 30, true);
					delay = 0.5f;
					UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
					DeactivateExcept(objectListening);						
					break;
				case Stages.BACKTOMENUCOP:
					if (MainMenu.Instance.Fsm.GetCurrentState() == MainMenu.Instance.selectCopilotState) {
						Blackboard.Instance.menuInitialState = MenuStates.UPGRADE_CAR;
						objectListening = MainMenu.Instance.backBtn.gameObject;
						DisplayArrowMenuDown(objectListening, 30, true);
						UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
						DeactivateExcept(objectListening);
					} else {
						NextStage();
					}
					break;
				case Stages.GOTORACECOP:
					objectListening = MainMenu.Instance.homeState.raceBtn;
					DisplayArrowMenu(objectListening, 30, true);
					delay = 1.8f;
					UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
					DeactivateExcept(objectListening);
					break;
				case Stages.DIALOGMAP:
					// Starts the closing dialog and creates the tutorial-finish tracking event.
					StartDialog();
					new EventTracker.FinishTutorial();
					break;
				case Stages.WAITFORMISSION5:
					SubscribeMission();
					break;
				case Stages.WAITFORMENU5:
					Blackboard.Instance.menuInitialState = MenuStates.HOME;
					lastRace = CampaignManager.SelectedRace;
					SubscribeMainMenu();
					break;
				case Stages.BLOCK_UI_CUSTOMIZE:
					// At index 5 one free colour is added on each entry. If the equipped skin's
					// customization list for the current car has exactly one entry, the customize
					// button is the target. Otherwise the flow jumps to BUY_COLOR, so NextStage
					// lands on WAITFORRACE8. Any other index jumps to WAITFORMENU4, landing on
					// BLOCK_UI_COP_IMPROVE.
					if (Blackboard.campaignManager.GetNextSeasonMissionIndex() == 5) {
						var colorToUnlock = saveGame.carsCustomizations[saveGame.currentCar][saveGame.GetEquippedSkin().ToString()].Count;
						saveGame.freeColors++;
						if (colorToUnlock == 1) {
							objectListening = MainMenu.Instance.homeState.customizeBtn;
							DisplayArrowMenu(objectListening, 30, true);
							delay = 1f;
							UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
							DeactivateExcept(objectListening);
						} else {
							activeStage = Stages.BUY_COLOR;
							NextStage();
						}
					} else {
						activeStage = Stages.WAITFORMENU4;
						NextStage();
					}
					break;
				case Stages.BLOCK_UI_COLOR:	
					// Only the colour buttons stay clickable with their highlights shown; picking
					// a colour advances 0.7 s later.
					exceptions = new List<GameObject>();
					exceptions.AddRange(Array.ConvertAll(MainMenu.Instance.customizeCarState.colorBtns, s => s.gameObject));
					MainMenu.Instance.colorHighlights.SetActive(true);
					delay = 0.7f;
					MainMenu.Instance.customizeCarState.OnColorSelected += ChangeStageWithDelayColor;
					DeactivateExcept(exceptions.ToArray());						
					break;
				case Stages.BUY_COLOR:	
					Reactivate();
					exceptions = new List<GameObject>();
					exceptions.AddRange(Array.ConvertAll(MainMenu.Instance.customizeCarState.colorBtns, s => s.gameObject));
					// Points at the floating button without the fade; the colour buttons stay
					// clickable, and the click advances 0.7 s later through OnClickMenuListener.
					objectListening = MainMenu.Instance.customizeCarState.floatingBtn;
					exceptions.Add(objectListening);
					DisplayArrowMenu(objectListening, 30, false);
					delay = 0.7f;
					UIEventListener.Get(objectListening).onClick += OnClickMenuListener;
					DeactivateExcept(exceptions.ToArray());						
					break;
				case Stages.WAITFORRACE8:
					// Hides the colour highlights and waits, through ListenToRace8, for season
					// mission 8's scene to load.
					MainMenu.Instance.colorHighlights.SetActive(false);
					SceneLoader.OnSceneLoaded += ListenToRace8;
					break;
				case Stages.WAITFORPOWERUPPOPUP:
					// Ensures at least one free power-up, then waits for the resume event as
					// WAITFORSTARTPOPUP does.
					if (saveGame.freePowerUps == 0) saveGame.freePowerUps++;
					GameMode.Instance.OnTutorialResume              += Resume;
					previousTimeScale                               = Time.timeScale;
					break;
				case Stages.POWERUP_EXPLANATION:
					// Arguments are positional here: tutorial number -1, delay 0, and a window
					// that changes stage.
					ShowTutorialWindow("_POWERUPSTITLE", "_TUTORIAL_POWERUPS1", -1, 0, true);
					break;
				case Stages.POWERUP_TUTORIAL:
					// The first power-up item's free button is the only UI-layer collider left
					// enabled; Pause uses the right-pointing arrow for this stage.
					arrowPointerIngame                              = DRHud.Instance.powerUpShop.powerUpItems[0].btnFree.gameObject;
					GameMode.Instance.OnTutorialPause += Pause;
					GameMode.Instance.PauseTutorial();
					exceptions = new List<GameObject> ();
					exceptions.Add (arrowPointerIngame);
					DeactivateExcept (exceptions.ToArray ());
					break;
				case Stages.WAITFORCOMBATPOWER:
					// Restores the colliders blocked in POWERUP_TUTORIAL, then waits for the
					// attacking or defense state, advancing 0.5 s later.
					Reactivate();
					listeningToMode.Add(GameMode.Instance.attackingState);
					listeningToMode.Add(GameMode.Instance.defenseState);
					delay = 0.5f;
					GameMode.Instance.Fsm.OnStateChange += GameModeListener;
					break;
				case Stages.POWERUPEXPLANATION2:
					ShowTutorialWindow("_POWERUPSTITLE", "_TUTORIAL_POWERUPS2", -1, 0, true);
					break;
				case Stages.POWERUPTUTORIAL2:
					arrowPointerIngame                                = DRHud.Instance.powerUpButton.gameObject;
					GameMode.Instance.OnTutorialPause += Pause;
					GameMode.Instance.PauseTutorial();
					break;
				case Stages.WAITFORMENU6:
					SubscribeMainMenu();
					break;
				case Stages.CHECKRACE6:
					// At next mission index 9 the flow advances to ENDED. Otherwise it jumps to
					// BUY_COLOR, so NextStage lands on WAITFORRACE8 again.
					if (Blackboard.campaignManager.GetNextSeasonMissionIndex() == 9) {
						NextStage();
					} else {
						activeStage = Stages.BUY_COLOR;
						NextStage();
					}
					break;
				case Stages.ENDED:
					gameObject.SetActive(false);
					break;
			}
		}
    }

    /*
    **Función para activar la función de cargar tutorial
    */
    private void ListenToRace8() {
    	// Advances only when the selected race is season mission 8 and its level is the scene just
    	// loaded; other scene loads keep the handler subscribed.
    	if (CampaignManager.SelectedRace != null && CampaignManager.SelectedRace.levelOrIndex == 8
			&& Application.loadedLevelName == CampaignManager.SelectedRace.levelName && CampaignManager.SelectedRace.raceType 
			== RaceType.SeasonMission) {
			SceneLoader.OnSceneLoaded -= ListenToRace8;
			NextStage();
		}
    }

    /*
    **Función para activar la flecha apuntador
    */
    private void DisplayArrowDelay() {
    	// Invoked by name 0.4 s into BUY_UI_BLOCK; points without the fade at whatever
    	// objectListening holds at that moment.
    	DisplayArrowMenu(objectListening, 30, false);
    }

    private void BeginFighting() {
    	// Looks up the EnemyIA child of the game mode on each call.
    	GameMode.Instance.transform.FindChild("EnemyIA").GetComponent<EnemyVehicle>().ToggleIas(true);
    }

    /*
    **Función Tutorial de pausa del juego
    */
    private void Pause() {
		// Removes itself, so each subscription handles one pause event. It then saves the current
		// scale and slows time to 0.0001.
		GameMode.Instance.OnTutorialPause -= Pause;
		previousTimeScale                               = Time.timeScale;
		Time.timeScale                                  = 0.0001f;
		if (activeStage == Stages.POWERUP_TUTORIAL) {
			DisplayArrowInGameRight(arrowPointerIngame);
		} else {
			DisplayArrowInGame(arrowPointerIngame);
		}
		
		// Resume is subscribed after the arrow is shown, so the next tutorial-resume event
		// restores time and advances.
		GameMode.Instance.OnTutorialResume              += Resume;
		isPaused = true;
	}

    /*
    **Función para reanudar el tutorial
    */
	private void Resume()
	{
		// Restores the scale saved by Pause or by the popup-waiting stages, and stops and hides
		// the bouncing in-game arrow before advancing.
		GameMode.Instance.OnTutorialResume              -= Resume;
		Time.timeScale                                  = previousTimeScale;
		isPaused = false;
		HOTween.Kill(tapHereIngameMarker);
		tapHereIngameMarker.gameObject.SetActive(false);
		NextStage();
	}

    /*
    **Función cuando se selecciona un coche recomendado
    */
	private void OnCarSelectedListener()
	{
		NextStage();
	}

    /*
    **Función para checkear si se ha gastado munición en la primera misión (tutorial)
    */
	private void CheckShooting(){
		// Only in the scene named Game 1, and only when primary weapon usage is below 0.1, it
		// opens a reminder window that does not change stage.
		if(Application.loadedLevelName == "Game 1"){
		    if(GameMode.Instance.PrimaryWeaponUsage() < 0.1f) {
				ShowTutorialWindow("_REMINDER_TITLE", "_TUTORIAL_REMINDER", -1, _changeStageTutorial:false);
			}
		}
	}

	/// <summary>
	/// Overwrites delay with _delay (default 0), mutes sound, saves the scale and slows time before
	/// showing the popup. The panel prefab is instantiated once under the HUD and reused
	/// afterwards, with Setup called on both paths. The popup starts one screen width to the left
	/// and slides to its local origin over 1 s with a time-scale-independent tween, so it moves
	/// while time is slowed.
	/// </summary>
	private void ShowTutorialWindow(string _titleKey, string _textKey, int _tutorialNumber, float _delay = 0, bool _changeStageTutorial = true) {
		delay = _delay;		
		previousTimeScale 								= Time.timeScale;        		
		SoundManager.Instance.SetVolume(0);
		Time.timeScale                  				= 0.0001f;
		isPaused = true;
		if (tutorialWindowManager == null) {
			tutorialWindowManager 						= ((GameObject)Instantiate(Resources.Load<GameObject>("Tutorial Panel"))).GetComponent<TutorialWindowManager>();
			tutorialWindowManager.transform.parent 		= DRHud.Instance.transform;
			// Reparenting keeps the world scale, so the local scale is reset to one under the HUD.
			tutorialWindowManager.transform.localScale 	= Vector3.one;
			tutorialWindowManager.Setup(_titleKey, _textKey, _tutorialNumber);
			tutorialWindowManager.transform.FindChild ("Tutorial Popup").localPosition = new Vector3 ((int)-Screen.width, 0, 0);
			HOTween.To (tutorialWindowManager.transform.FindChild ("Tutorial Popup"), 1, new TweenParms ().Prop ("localPosition", Vector3.zero, false).UpdateType (UpdateType.TimeScaleIndependentUpdate));
		} else {
			tutorialWindowManager.Setup(_titleKey, _textKey, _tutorialNumber);
			tutorialWindowManager.gameObject.SetActive(true);
			tutorialWindowManager.transform.FindChild ("Tutorial Popup").localPosition = new Vector3 ((int)-Screen.width, 0, 0);
			HOTween.To (tutorialWindowManager.transform.FindChild ("Tutorial Popup"), 1, new TweenParms ().Prop ("localPosition", Vector3.zero, false).UpdateType (UpdateType.TimeScaleIndependentUpdate));
		}
		// The tap prompt stays hidden until SubscribeWindowDeactivate enables it.
		tutorialWindowManager.tapToContinue.SetActive(false);
		StartCoroutine(SubscribeWindowDeactivate(_changeStageTutorial));
	}

	private IEnumerator SubscribeWindowDeactivate(bool _changeStageTutorial) {
		yield return new WaitForEndOfFrame();
		// WaitForSeconds counts scaled time, so multiplying by the current scale gives about
		// explanationsDelay real seconds. With 2 and a scale of 0.0001 it waits 0.0002 scaled
		// seconds, roughly 2 real seconds; a scale of exactly 0 would make the wait zero.
		yield return new WaitForSeconds(explanationsDelay * Time.timeScale);
		tutorialWindowManager.tapToContinue.SetActive(true);
		// Background taps are accepted only after that wait; the flag picks the handler, and so
		// whether Deactivate receives true or false.
		if (_changeStageTutorial) {
			UIEventListener.Get(tutorialWindowManager.background).onClick += OnClickWindow;
		} else {
			UIEventListener.Get(tutorialWindowManager.background).onClick += OnClickWindowWithoutStage;
		}
	}

	/// <summary>
	/// Unsubscribes so a tap closes the window once, restores the default volume only when the save
	/// has sound on, and passes true to Deactivate.
	/// </summary>
	private void OnClickWindow(GameObject go) {
		UIEventListener.Get(tutorialWindowManager.background).onClick -= OnClickWindow;
		if (Blackboard.saveGame.sound) {
			SoundManager.Instance.SetVolume(SoundManager.Instance.defaultVolume);
		}
		tutorialWindowManager.Deactivate(true);
	}

	/// <summary>
	/// Same as OnClickWindow but passes false, as used by the reminder window from CheckShooting.
	/// </summary>
	private void OnClickWindowWithoutStage(GameObject go) {
		UIEventListener.Get(tutorialWindowManager.background).onClick -= OnClickWindowWithoutStage;
		if (Blackboard.saveGame.sound) {
			SoundManager.Instance.SetVolume(SoundManager.Instance.defaultVolume);
		}
		tutorialWindowManager.Deactivate(false);
	}

	/*
    **Función cuando se muestra la ventana de fín de la misión en el modo de juego
    */
	private void EndGameModeListener (GameObject _sender) {
		// Handles a single chest close, then points the in-game arrow at the end-game next button.
		UIEventListener.Get(DRHud.Instance.endGameWindowInstance.GetComponent<EndGame>().chestCloseTex.gameObject).onClick -=  EndGameModeListener;
		DisplayArrowInGame(DRHud.Instance.endGameWindowInstance.GetComponent<EndGame>().nextBtn);
	}

	//Se comprueba si el FSM está en el estado esperado
	private void GameModeListener(FSM.FSMState _oldState, FSM.FSMState _newState) {
		// Ignores every other state change. On a match it unsubscribes and empties the list, so
		// the next waiting stage starts with only its own states, then advances after delay.
		if (listeningToMode.Contains(_newState)) {
			GameMode.Instance.Fsm.OnStateChange -= GameModeListener;
			listeningToMode.Clear();
			ChangeStageWithDelay();
		}
	}

	//Se subscribe al menú principal
	private void SubscribeMainMenu() {
		// Each call adds one MenuLoaded handler, and MenuLoaded removes one when the MainMenu
		// scene loads.
		SceneLoader.OnSceneLoaded += MenuLoaded;
	}

	//Se subscribe el TutorialManager a la carga de una misión
	private void SubscribeMission() {
		// Paired with MissionLoaded, which stays subscribed until a matching season mission scene
		// loads.
		SceneLoader.OnSceneLoaded += MissionLoaded;
	}

	private void StartMission() {
		// Finds the season mission whose index is this entry's missionIndex and has the main menu
		// load its level.
		Race mission = campaignManager.GetRace(RaceType.SeasonMission, stages[(int)activeStage].missionIndex);
		MainMenu.Instance.LoadScene(mission.levelName);
	}

	private void MissionLoaded() {
		if (CampaignManager.SelectedRace != null && Application.loadedLevelName == CampaignManager.SelectedRace.levelName
			&& CampaignManager.SelectedRace.raceType == RaceType.SeasonMission) {
			SceneLoader.OnSceneLoaded -= MissionLoaded;
			NextStage();
		}
	}

	//Cuando se le loadea el menú
	private void MenuLoaded() {
		// Other scenes are ignored and leave the handler subscribed.
		if (Application.loadedLevelName == "MainMenu") {
			Debug.Log("MENULOADED");
			SceneLoader.OnSceneLoaded -= MenuLoaded;
			NextStage();
		}
	}

	/// <summary>
	/// Only clears the arrow, the fade and the UI blocking; advancing is left to OnCarBoughtListen.
	/// </summary>
	private void OnCarBuyClick() {
		MainMenu.Instance.selectCarState.OnCarBought 	-= OnCarBuyClick;
		HOTween.Kill(tapHereMarkerArrow);
		tapHereMarkerArrow.gameObject.SetActive(false);
		HOTween.To(tapHereMarkerFade.GetComponent<UIWidget>(), 1, new TweenParms().Prop("alpha", 0));
		objectListening 								= null;
		Reactivate();
	}

	private void OnCarBoughtListen(FSM.FSMState _oldState, FSM.FSMState _newState) {
		// Advances, after delay, only on the transition from the car-bought state back to car
		// selection.
		if (_oldState == MainMenu.Instance.carBoughtState && _newState == MainMenu.Instance.selectCarState) {
			MainMenu.Instance.Fsm.OnStateChange 		-= OnCarBoughtListen;
			ChangeStageWithDelay();
		}
	}

	/// <summary>
	/// Unlike OnCarBuyClick, also advances, after the 0.1 s set by BUY_UPGRADE_BLOCK.
	/// </summary>
	private void OnUpgradeBoughtListen() {
		MainMenu.Instance.upgradeCarState.OnUpgradeBought 	-= OnUpgradeBoughtListen;
		HOTween.Kill(tapHereMarkerArrow);
		tapHereMarkerArrow.gameObject.SetActive(false);
		HOTween.To(tapHereMarkerFade.GetComponent<UIWidget>(), 1, new TweenParms().Prop("alpha", 0));
		objectListening 										= null;
		Reactivate();
		ChangeStageWithDelay();
	}

	private void OnCopilotPurchasedListener() {
		// Removes itself, clears the arrow and blocking, and advances after the 0.5 s set by
		// COPILOT_BUY_BLOCK.
		MainMenu.Instance.selectCopilotState.OnCopilotPurchased 	-= OnCopilotPurchasedListener;
		HOTween.Kill(tapHereMarkerArrow);
		tapHereMarkerArrow.gameObject.SetActive(false);
		HOTween.To(tapHereMarkerFade.GetComponent<UIWidget>(), 1, new TweenParms().Prop("alpha", 0));
		objectListening 										= null;
		Reactivate();
		ChangeStageWithDelay();
	}

	private void OnClickMenuListener(GameObject _caller) {
		HOTween.Kill(tapHereMarkerArrow);
		tapHereMarkerArrow.gameObject.SetActive(false);
		HOTween.To(tapHereMarkerFade.GetComponent<UIWidget>(), 1, new TweenParms().Prop("alpha", 0));
		// Must run while objectListening still refers to the clicked button, before it is set to
		// null; the colliders are then restored and the stage advances after delay.
		UIEventListener.Get(objectListening).onClick 			-= OnClickMenuListener;
		objectListening 										= null;
		Reactivate();
		ChangeStageWithDelay();
	}

	private void DeactivateExcept(params GameObject[] exceptions) {
		// Collects the active BoxColliders, keeps those that are enabled, on the UI layer and not
		// in exceptions, then disables and records them. Exceptions match by the collider's own
		// GameObject, so a parent listed in exceptions does not spare a child's collider.
		// Colliders already disabled are not recorded, and each call replaces the record, so
		// Reactivate restores only the latest call's colliders.
		boxColliders = new List<BoxCollider>();
		List<BoxCollider> buttons = new List<BoxCollider>();
		List<GameObject> except = new List<GameObject>();
		except.AddRange(exceptions);
		buttons.AddRange(FindObjectsOfType<BoxCollider>());
		buttons = buttons.FindAll(delegate(BoxCollider obj) {
			return obj.gameObject.layer == LayerMask.NameToLayer("UI") && obj.enabled && !except.Contains(obj.gameObject);
		});
		foreach(BoxCollider bc in buttons) {
			bc.enabled = false;
			boxColliders.Add(bc);
		}
	}

	private void Reactivate() {
		// Does nothing before the first DeactivateExcept. Destroyed colliders fail Unity's null
		// check and are skipped; the record is not cleared, so a second call re-enables the same
		// set.
		if (boxColliders != null) {
			foreach(BoxCollider bc in boxColliders) {
				if (bc != null) {
					bc.enabled = true;
				}
			}
		}
	}

	/*
    **Función para empezar los diálogos
    */
	private void StartDialog() {
		// Shows the dialog panel, subscribes DialogComplete, and starts the dialog named by this
		// entry's dialogID; DialogComplete advances.
		MainMenu.Instance.panelDialogWindow.SetActive(true);
		dialogWindowManager.OnFinishDialog += DialogComplete;
		stages[(int)activeStage].StartDialog();
	}

	private void ShowUniqueReward() {
		// Opens the special-offer panel and popup with text passed without localization.
		MainMenu.Instance.uniqueReward.SetActive(true);
		MainMenu.Instance.infoPopUpExt.SetupWithoutLocalization("SPECIAL OFFER", "Get enough money to start with an SP!");
		MainMenu.Instance.infoPopUpExt.Open();
	}

	/*
    **Función cuando un diálogo está completado
    */
    private void DialogComplete() {
    	dialogWindowManager.OnFinishDialog -= DialogComplete;
    	// After the dialogs of stages 0 and 1 (START_DIALOG and LOADMISSION_1) the panel stays
    	// visible; after later ones it is hidden.
    	if ((int)activeStage > 1) MainMenu.Instance.panelDialogWindow.SetActive(false);
    	NextStage();
    }

    public void ChangeStageWithDelayCopilot() {
		// Removes the one-shot copilot selection handler and advances after the 0.45 s set by
		// COPILOT_SELECT_BLOCK.
		MainMenu.Instance.selectCopilotState.OnCopilotSelected -= ChangeStageWithDelayCopilot;
		Invoke("NextStage", delay);
	}

	public void ChangeStageWithDelayColor() {
		// Removes the one-shot colour handler and advances after the 0.7 s set by BLOCK_UI_COLOR.
		MainMenu.Instance.customizeCarState.OnColorSelected -= ChangeStageWithDelayColor;
		Invoke("NextStage", delay);
	}

	public void ChangeStageWithDelay() {
		// Invoke reads delay now and counts game time, so changing delay afterwards does not move
		// an advance that is already scheduled.
		Invoke("NextStage", delay);
	}

	/// <summary>
	/// For example, from WAITFORMENU1 (11) it moves to PREBUY_DIALOG (12), saves if that entry has
	/// saveState set, and runs its setup. Past the last entry it still writes and saves the stage
	/// number and name but runs nothing. delay is reset first, so a stage that sets no delay
	/// advances immediately.
	/// </summary>
	public void NextStage() {
		delay = 0f;
		activeStage = (Stages)(activeStage + 1);
		if (stages.Count > (int)activeStage) {
			if (stages[(int)activeStage].saveState) {
				saveGame.tutorialStage = (int)activeStage;
				saveGame.tutorialNameStage = activeStage.ToString();
				Blackboard.Instance.Save();
			}
			CheckStateTutorial();
		} else {
			saveGame.tutorialStage = (int)activeStage;
			saveGame.tutorialNameStage = activeStage.ToString();
			Blackboard.Instance.Save();
		}
	}

    /*
    **Función para hacer que la flecha apunte al objectivo
    */
    private void DisplayArrowInGame(GameObject _target) {

    	tapHereIngameMarker.gameObject.SetActive(true);
    	tapHereIngameMarker.localRotation 				= Quaternion.Euler(0, 0, 0);
    	tapHereIngameMarker.GetChild(0).localRotation 	= Quaternion.Euler(0, 0, 0);
    	tapHereIngameMarker.GetChild(0).localPosition 	= new Vector3(0, 80, 0);
    	// The marker sits 50 units above the target in HUD-local space, with its child 80 above
    	// it. For a target at HUD-local (100, 200) it starts at (100, 250) and bounces between 250
    	// and 300 in an endless yoyo that runs despite the slowed time scale.
    	tapHereIngameMarker.localPosition 				= DRHud.Instance.transform.InverseTransformPoint(_target.transform.position) + Vector3.up * 50;

    	HOTween.To(tapHereIngameMarker, 0.3f, new TweenParms().Prop("localPosition", Vector3.up * 50, true).Loops(-1, LoopType.Yoyo).UpdateType(UpdateType.TimeScaleIndependentUpdate));
    }

    /*
    **Función para hacer que la flecha apunte al objectivo en el menú principal
    */
    private void DisplayArrowMenu(GameObject _target, float _PixelsAbove = 30, bool _useFade = true) {

    	// Stops earlier arrow and fade tweens and resets the fade to 0 before optionally fading it
    	// to 1 over 1 s.
    	HOTween.Kill(tapHereMarkerArrow);
    	HOTween.Kill(tapHereMarkerFade);
    	tapHereMarkerFade.GetComponent<UIWidget>().alpha = 0;
    	tapHereMarkerFade.parent.gameObject.SetActive(true);
    	tapHereMarkerArrow.gameObject.SetActive(true);
    	if (_useFade) HOTween.To(tapHereMarkerFade.GetComponent<UIWidget>(), 1, new TweenParms().Prop("alpha", 1));
    	tapHereMarkerArrow.parent.localRotation			= Quaternion.Euler(Vector3.zero);
    	// The marker parent moves onto the target in MainMenu-local space, and the arrow is offset
    	// _PixelsAbove along the parent's up axis.
    	tapHereMarkerArrow.parent.localPosition 		= MainMenu.Instance.transform.InverseTransformPoint(_target.transform.position);
    	tapHereMarkerArrow.localPosition 				= Vector3.up * _PixelsAbove;

    	HOTween.To(tapHereMarkerArrow, 0.3f, new TweenParms().Prop("localPosition", Vector3.up * 50, true).Loops(-1, LoopType.Yoyo).UpdateType(UpdateType.TimeScaleIndependentUpdate));
    }

    private void DisplayArrowMenuDown(GameObject _target, float _PixelsBelow = 30, bool _useFade = true) {

    	HOTween.Kill(tapHereMarkerArrow);
    	HOTween.Kill(tapHereMarkerFade);
    	tapHereMarkerFade.GetComponent<UIWidget>().alpha = 0;
    	tapHereMarkerFade.parent.gameObject.SetActive(true);
    	tapHereMarkerArrow.gameObject.SetActive(true);
    	if (_useFade) HOTween.To(tapHereMarkerFade.GetComponent<UIWidget>(), 1, new TweenParms().Prop("alpha", 1));
    	// Turning the parent 180 degrees flips the up offset, so the arrow sits _PixelsBelow under
    	// the target and bounces downward.
    	tapHereMarkerArrow.parent.localRotation			= Quaternion.Euler(0, 0, 180);
    	tapHereMarkerArrow.parent.localPosition 		= MainMenu.Instance.transform.InverseTransformPoint(_target.transform.position);
    	tapHereMarkerArrow.localPosition 				= Vector3.up * _PixelsBelow;

    	HOTween.To(tapHereMarkerArrow, 0.3f, new TweenParms().Prop("localPosition", Vector3.up * 50, true).Loops(-1, LoopType.Yoyo).UpdateType(UpdateType.TimeScaleIndependentUpdate));
    }

    private void DisplayArrowInGameRight(GameObject _target) {

    	tapHereIngameMarker.gameObject.SetActive(true);
    	// The marker is turned -90 degrees and its label child +90, so the label stays upright
    	// while the arrow sits 50 units right of the target and bounces sideways.
    	tapHereIngameMarker.localRotation 				= Quaternion.Euler(0, 0, -90);
    	tapHereIngameMarker.GetChild(0).localRotation 	= Quaternion.Euler(0, 0, 90);
    	tapHereIngameMarker.GetChild(0).localPosition 	= new Vector3(0, 90, 0);
    	tapHereIngameMarker.localPosition 				= DRHud.Instance.transform.InverseTransformPoint(_target.transform.position) + Vector3.right * 50;

    	HOTween.To(tapHereIngameMarker, 0.3f, new TweenParms().Prop("localPosition", Vector3.right * 50, true).Loops(-1, LoopType.Yoyo).UpdateType(UpdateType.TimeScaleIndependentUpdate));
    }

    private void ReenableToggle(Vector3 _pos, Weapon _weapon, Transform _transform) {
		// Removes itself after the first secondary shot and sets AttackBtnsToggle to true.
		GameMode.Instance.PlayerVehicle.Weapons.SecondaryWeapons[0].OnBulletShoot -= ReenableToggle;
		DRHud.Instance.AttackBtnsToggle = true;
	}
}
