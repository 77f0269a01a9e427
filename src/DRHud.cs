using System;
using Holoville.HOTween;
using System.Collections;
using UnityEngine;


/// <summary>
/// Runs the in-race HUD. It holds Inspector references to HUD widgets and shows or hides groups of
/// them for each phase: countdown, attack, defend, curve, charge and intro. It forwards button
/// presses to DRInput, and keeps the life bars and score label in step with events raised by
/// GameMode. The visibility setters compare against activeSelf first, so repeated calls with the
/// same value change nothing.
/// </summary>
public class DRHud : MonoBehaviour
{
    /// <summary>
    /// Backing field for Instance. Awake sets it, OnDestroy clears it, and the Instance getter
    /// fills it lazily when it is still null.
    /// </summary>
    private static DRHud instance;

    #region enums
    /// <summary>
    /// Chooses the label that ShowLabel and HideLabel act on. COUNTDOWN and INFO both fall through
    /// to infoLbl, ACTION_QUALITY uses actionQualityLbl, and GAME_MODE goes to gameModeLabel.
    /// </summary>
    public enum MESSAGE_TYPE
    {
        COUNTDOWN,
        GAME_MODE,
        INFO,
        ACTION_QUALITY,
    }

    public enum TUTORIAL_TEXTURE_TYPE
    {
        SWIPE_LEFT,
        SWIPE_RIGHT,
    }
    #endregion

    #region class

    /// <summary>
    /// Serializable so it can be edited in the Inspector; it pairs a tutorial swipe direction with
    /// a sprite and the flip to apply to that sprite.
    /// </summary>
    [System.Serializable]
    public class TutorialSprites
    {
        public TUTORIAL_TEXTURE_TYPE type;
        public UIBasicSprite sprite;
        public UIBasicSprite.Flip flip;
    }

    #endregion

    #region serialized variables
    public WeaponSight weaponSight;
    public WeaponSight secondarySight;
    public ChargeQTE chargeQTE;
    public ChargeQTE startQTE;
    public ChargeQTE2 chargeQTE2;
    public CurveSlider curveSlider;
    public GameModeLabel gameModeLabel;
    public PowerUpsShop powerUpShop;
    public GameObject tutorialTapHere;
    public WeaponToggle weaponToggle;

    public CarPresentation leftPresentation;
    public CarPresentation rightPresentation;
    public WeakPartUI weakPartRight;
    public WeakPartUI weakPartLeft;

    /// <summary>
    /// Countdown steps. ShowCountdown turns on exactly one of them by index and turns the rest off,
    /// so that index must fall within this array.
    /// </summary>
    public GameObject[] countDownObjects;
    public GameObject countdownSkull;
    public GameObject skipBulletTime;

    public ReloadingSecondary weaponSecondaryReloading;

    /// <summary>
    /// Panel slid in and out by TogglePlayerPanel; its activeSelf decides whether a toggle call
    /// does anything.
    /// </summary>
    [SerializeField]
    private GameObject leftPanel;
    [SerializeField]
    private GameObject rightPanel;

    public UIButton chargeButtonSp;
    public UIButton mainAttackButtonSp;
    public UIButton secondaryButtonAttack;
    public UIButton powerUpButton;
    public UIButton pauseButtonSp;
    public PowerUpReload powerUpReload;
    [SerializeField]
    private UIEventListener secondaryAttackButtonSp;
    public UIEventListener startButton;
    [SerializeField]
    private UISizeBar playerLifeBar;
    [SerializeField]
    private UISizeBar enemyLifeBar;
    [SerializeField]
    private UILabel actionQualityLbl;
    [SerializeField]
    private UILabel infoLbl;
    [SerializeField]
    private UILabel playerName;
    [SerializeField]
    private UILabel enemyName;
    /// <summary>
    /// Prefab only. Awake instantiates it as a child and keeps the copy in pauseWindowInstance,
    /// which OpenPauseWindow and ClosePauseWindow use.
    /// </summary>
    [SerializeField]
    private GameObject pauseWindow;
    private GameObject pauseWindowInstance;
    /// <summary>
    /// Prefab only. Awake copies it under this object and gives the copy the prefab's local
    /// position.
    /// </summary>
    [SerializeField]
    private GameObject endGameWindow;
    public GameObject endGameWindowInstance;
    [SerializeField]
    private Texture2D frankestein;

    [SerializeField]
    private GameObject scoreParent;
    [SerializeField]
    private UILabel score;
    [SerializeField]
    public Transform mainWeponSight;
    [SerializeField]
    public Transform secondaryWeaponSight;
    [SerializeField]
    private UITexture avatarPlayer;
    [SerializeField]
    private UITexture avatarEnemy;
    [SerializeField]
    private UISprite defaultAvatarEnemy;
    [SerializeField]
    private AudioClip secondaryWeaponAvailable;
  

    public AudioClip failSound;
    public AudioClip goodSound;
    public AudioClip excellentSound;
    #endregion

    #region public variables

    public string goKey = "_GO";

    /// <summary>
    /// Label colors picked by ShowActionQualityLabel. FAIL, TOO_LATE and TOO_EARLY all share
    /// failQualityColor.
    /// </summary>
    public Color failQualityColor = Color.red;
    public Color fairQualityColor = new Color(1.0f, 0.5f, 0f);
    public Color goodQualityColor = Color.blue;
    public Color excellentQualityColor = Color.green;

    public float mainAttackPrecisionTime = 3f;
    #endregion

    #region properties


    /// <summary>
    /// Uses the cached instance when there is one. Otherwise it first searches the scene for a
    /// DRHud, and only if none exists loads the "DRHud" prefab from Resources and instantiates it.
    /// If the prefab is missing, the getter returns null without logging. If the copy lacks a DRHud
    /// component, an error is logged and null is returned.
    /// </summary>
    public static DRHud Instance
    {
        get
        {
            if (instance == null)
            {
                DRHud father = GameObject.FindObjectOfType<DRHud>();
                if (father == null)
                {

                    GameObject baseObject = Resources.Load("DRHud") as GameObject;
                    if (baseObject != null)
                    {
                        baseObject = Instantiate(baseObject, baseObject.transform.position, baseObject.transform.rotation) as GameObject;
                        instance = baseObject.GetComponent<DRHud>();
                        if (instance == null)
                        {
                            Debug.LogError("No DRHud component added to the GameObject");
                        }
                    }
                }
                else
                {
                    instance = father;
                }
            }
            return instance;
        }
        // Private so that only Awake and OnDestroy move the cache, keeping it tied to the live
        // component.
        private set
        {
            instance = value;
        }
    }

    /// <summary>
    /// True while the pause button object is active. Setting it calls SetActive only when the state
    /// actually differs.
    /// </summary>
    public bool PauseToggle
    {
        get { return pauseButtonSp.gameObject.activeSelf; }
        set
        {
            if (PauseToggle != value)
            {
                pauseButtonSp.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Reads true only when both the main attack button and secondaryButtonAttack are active, and
    /// setting it drives both. It does not touch secondaryAttackButtonSp, which belongs to
    /// SecondaryAttackBtnToggle.
    /// </summary>
    public bool AttackBtnsToggle
    {
        get
        {     
            return (MainAttackBtnToggle && SecondaryAttackBtn);      
        }
        set
        {
            SecondaryAttackBtn = value;
            MainAttackBtnToggle = value;
        }
    }

    public bool PowerUpBtnToggle
    {
        get { return powerUpButton.gameObject.activeSelf; }
        set
        {
            if (PowerUpBtnToggle != value)
            {
                powerUpButton.gameObject.SetActive(value);
            }
        }
    }


    public bool MainAttackBtnToggle
    {
        get { return mainAttackButtonSp.gameObject.activeSelf; }
        set
        {
            if (MainAttackBtnToggle != value)
            {
                mainAttackButtonSp.gameObject.SetActive(value);
            }
        }
    }
    /// <summary>
    /// When the charge button is shown and finger-reticle mode is off, it is moved to the main
    /// attack button's world position, so it takes that button's place on screen.
    /// </summary>
    public bool ChargeBtnToggle
    {
        get { return chargeButtonSp.gameObject.activeSelf; }
        set
        {
            if (ChargeBtnToggle != value)
            {
                chargeButtonSp.gameObject.SetActive(value);
                if (value && !DRInput.Instance.useFingerReticle)
                    chargeButtonSp.transform.position = mainAttackButtonSp.transform.position;
            }
        }
    }

    public bool SecondaryAttackBtn
    {
        get { return secondaryButtonAttack.gameObject.activeSelf; }
        set
        {
            if (SecondaryAttackBtn != value)
            {
                secondaryButtonAttack.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Drives the private secondaryAttackButtonSp listener. Every change of state also copies the
    /// main attack button's localPosition onto it; since localPosition is relative to the parent,
    /// they coincide only when both share the same parent.
    /// </summary>
    public bool SecondaryAttackBtnToggle
    {
        get { return secondaryAttackButtonSp.gameObject.activeSelf; }
        set
        {
            if (SecondaryAttackBtnToggle != value)
            {
                secondaryAttackButtonSp.gameObject.SetActive(value);
                secondaryAttackButtonSp.transform.localPosition = mainAttackButtonSp.transform.localPosition;
            }
        }
    }
    #endregion

    #region monobehaviour

    /// <summary>
    /// Registers as the instance before other code can query Instance. It then creates the pause
    /// and end-game window copies and hides the power-up button, the tap-here hint, both weak-part
    /// widgets and the skip-bullet-time object before the first frame.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        pauseWindowInstance = NGUITools.AddChild(this.gameObject, pauseWindow.gameObject);
        PowerUpBtnToggle = false;
        tutorialTapHere.SetActive(false);

        // NGUITools.AddChild resets the child's local transform, so the prefab's local position is
        // read first and put back on the copy afterwards.
        Vector3 pos = endGameWindow.transform.localPosition;
        endGameWindowInstance = NGUITools.AddChild(this.gameObject, endGameWindow.gameObject);
        endGameWindowInstance.transform.localPosition = pos;
 
        weakPartRight.gameObject.SetActive(false);
        weakPartLeft.gameObject.SetActive(false);
        skipBulletTime.SetActive(false);
    }

    void Start()
    {
        // Initialize needs GameMode's vehicles, score system and the selected race, so it waits
        // for SceneInitializer's OnInitialize event. Initialize removes itself from that event
        // after it runs.
        GameMode.Instance.GetComponent<SceneInitializer>().OnInitialize += Initialize;

        // Hides the secondary listener button; the setter also snaps it onto the main attack
        // button's local position.
        SecondaryAttackBtnToggle = false;
    }

    void OnDestroy()
    {
        Instance = null;
    }
    #endregion


    /// <summary>
    /// Resets both life bars to full and fills in the names. It subscribes to life and score
    /// events, hides all HUD graphics, then picks avatars. The enemy life handler is hooked only if
    /// the enemy vehicle reports being initialized at this moment; otherwise the enemy bar moves
    /// only through UpdateEnemyLife.
    /// </summary>
    private void Initialize()
    {
        playerLifeBar.SetupBar(1f);
        enemyLifeBar.SetupBar(1f);

        playerName.text = SaveGame<DRSaveGame>.LoadedSaveGame.GetMyName();

        // Season mission races take the enemy name from the mission's boss name, and other races
        // take it from the race. With no selected race the enemy label keeps its existing text.
        if (CampaignManager.SelectedRace != null)
        {
            if (CampaignManager.SelectedRace.raceType == RaceType.SeasonMission)
            {
                enemyName.text = ((SeasonMissionRace)CampaignManager.SelectedRace).missionInfo.bossName;
            }
            else
            {
                enemyName.text = CampaignManager.SelectedRace.enemyName;
            }
        }

        if (GameMode.Instance != null)
        {
            GameMode.Instance.PlayerVehicle.LifeModule.OnLifeChange += HandlePlayerLifeChange;
            if (GameMode.Instance.EnemyVehicle.IsInitialized())
            {
                GameMode.Instance.EnemyVehicle.LifeModule.OnLifeChange += HandleEnemyLifeChange;
            }
        }

        GameMode.Instance.ScoreSystem.OnScoreChange += HandleOnScoreChange;

        HideAllGraphics();

        // The player avatar starts as the frankestein texture and is replaced by the player's own
        // picture below when FB.IsLoggedIn is true.
        avatarPlayer.mainTexture = frankestein;


        if (CampaignManager.SelectedRace != null)
        {
            if (CampaignManager.SelectedRace.raceType == RaceType.SeasonMission)
            {
                // Only the season's boss mission swaps the enemy avatar. Its texture is loaded
                // from Resources by building a path from the boss name: a bossName of "Rex" would
                // load "Characters/Rex_Square". The default enemy sprite is then hidden.
                if (((SeasonMissionRace)CampaignManager.SelectedRace).missionInfo == Blackboard.campaignManager.GetSeasonBossMission())
                {
                    avatarEnemy.mainTexture = (Texture2D)Resources.Load("Characters/" + Blackboard.campaignManager.GetSeasonBossMission().bossName + "_Square");
                    avatarEnemy.gameObject.SetActive(true);
                    defaultAvatarEnemy.gameObject.SetActive(false);
                }
            }
        }


        if (FB.IsLoggedIn)
        {
            avatarPlayer.mainTexture = FacebookManager.instance.GetMyPicture();
        }

        // Unsubscribes so that a later OnInitialize does not run Initialize again and add a second
        // set of life and score subscriptions.
        GameMode.Instance.GetComponent<SceneInitializer>().OnInitialize -= Initialize;
    }

    /// <summary>
    /// Hides every label, the curve slider, the panels, the score, all buttons and the countdown
    /// objects. Initialize and OpenEndGameWindow use it to start from a blank HUD.
    /// </summary>
    public void HideAllGraphics()
    {
        HideLabel(MESSAGE_TYPE.COUNTDOWN);
        HideLabel(MESSAGE_TYPE.ACTION_QUALITY);
        HideLabel(MESSAGE_TYPE.GAME_MODE);
        HideLabel(MESSAGE_TYPE.INFO);
        curveSlider.Disable();

        PauseToggle = false;
        // With _intro false these skip the tween and only call SetActive, so the change takes
        // effect immediately.
        TogglePlayerPanel(false, false);
        ToggleEnemyPanel(false, false);
        ToggleScore(false, false);
        AttackBtnsToggle = false;
        ChargeBtnToggle = false;
        startButton.gameObject.SetActive(false);
        PowerUpBtnToggle = false;
        countdownSkull.gameObject.SetActive(false);
        foreach (GameObject g in countDownObjects)
        {
            g.SetActive(false);
        }
    }

    /// <summary>
    /// Handlers are added in OnEnable and removed in OnDisable, so turning the HUD on and off does
    /// not stack duplicate subscriptions. UIEventListener.Get adds the listener component to a
    /// button that lacks one. Both secondary buttons route to the same handler.
    /// </summary>
    private void OnEnable()
    {
        UIEventListener.Get(mainAttackButtonSp.gameObject).onPress += OnMainAttackButtonTouch;
        UIEventListener.Get(secondaryButtonAttack.gameObject).onPress += OnSecondaryAttackButtonTouch;
        UIEventListener.Get(secondaryAttackButtonSp.gameObject).onPress += OnSecondaryAttackButtonTouch;
        UIEventListener.Get(powerUpButton.gameObject).onClick += OnPowerUpButtonTouch;
        UIEventListener.Get(chargeButtonSp.gameObject).onPress += OnChargeButtonTouch;
        UIEventListener.Get(pauseButtonSp.gameObject).onPress += OnPauseButtonTouch;
    }

    void OnDisable()
    {
        UIEventListener.Get(mainAttackButtonSp.gameObject).onPress -= OnMainAttackButtonTouch;
        UIEventListener.Get(secondaryButtonAttack.gameObject).onPress -= OnSecondaryAttackButtonTouch;
        UIEventListener.Get(secondaryAttackButtonSp.gameObject).onPress -= OnSecondaryAttackButtonTouch;
        UIEventListener.Get(powerUpButton.gameObject).onClick -= OnPowerUpButtonTouch;
        UIEventListener.Get(chargeButtonSp.gameObject).onPress -= OnChargeButtonTouch;
        UIEventListener.Get(pauseButtonSp.gameObject).onPress -= OnPauseButtonTouch;
    }

    private void OnUpdate()
    {
    }

    /// <summary>
    /// Shows or hides the start button and the countdown skull. Every countdown step object is
    /// turned off either way; ShowCountdown turns individual steps on later.
    /// </summary>
    public void ToggleCountdown(bool _toggle)
    {
        if (_toggle)
        {
            // Without the finger reticle, the start button is anchored to the right edge.
            // Horizontal offsets of -180 and -80 make it 100 wide, and vertical offsets of 80 and
            // 180 make it 100 tall. The bottom and top relative values are left unchanged, so the
            // vertical offsets count from whatever relative point they already use.
            if (DRInput.Instance.useFingerReticle == false)
            {
                UISprite aspriteToMove = startButton.GetComponent<UISprite>();

                aspriteToMove.rightAnchor.relative = 1f;
                aspriteToMove.leftAnchor.relative = 1f;
                aspriteToMove.rightAnchor.absolute = -80;
                aspriteToMove.leftAnchor.absolute = -180;
                aspriteToMove.bottomAnchor.absolute = 80;
                aspriteToMove.topAnchor.absolute = 180;
                aspriteToMove.UpdateAnchors();               
            }

            startButton.gameObject.SetActive(true);

            startButton.onPress += StartHandler;
        }
        else
        {
            startButton.gameObject.SetActive(false);
            startButton.onPress -= StartHandler;
        }
        
        countdownSkull.SetActive(_toggle);
        foreach (GameObject g in countDownObjects)
        {
            g.SetActive(false);
        }
    }

    /// <summary>
    /// The main attack button always follows _toggle. The secondary button follows it only once the
    /// tutorial stage is past BASIC_ATTACKS, because AttackBtnsToggle sets both buttons. Panels and
    /// score slide in or out, and the power-up button is updated.
    /// </summary>
    public void ToggleAttacking(bool _toggle, PowerUps _powerUp)
    {
        if (TutorialManager.Instance.activeStage > TutorialStages.BASIC_ATTACKS)
        {
            AttackBtnsToggle = _toggle;
        }
        MainAttackBtnToggle = _toggle;
        TogglePlayerPanel(_toggle, true);
        ToggleEnemyPanel(_toggle, true);
        ToggleScore(_toggle, true);
        TogglePowerUp(_toggle, _powerUp);
    }

    /// <summary>
    /// With a null power-up nothing changes, and the button keeps its current visibility and
    /// sprite. Otherwise both the displayed sprite and normalSprite are set to the power-up's
    /// nameSprite, so the button returns to that image after a press.
    /// </summary>
    public void TogglePowerUp(bool _toggle, PowerUps _powerUp)
    {
        if (_powerUp != null)
        {
            PowerUpBtnToggle = _toggle;
            powerUpButton.GetComponent<UISprite>().spriteName = _powerUp.nameSprite;
            powerUpButton.normalSprite = _powerUp.nameSprite;
        }
    }

    /// <summary>
    /// Behaves like ToggleAttacking, except the main attack button is not forced. Before the
    /// tutorial passes BASIC_ATTACKS the attack buttons are left exactly as they are.
    /// </summary>
    public void ToggleDefend(bool _toggle, PowerUps _powerUp)
    {
        if (TutorialManager.Instance.activeStage > TutorialStages.BASIC_ATTACKS)
        {
            AttackBtnsToggle = _toggle;
        }
        TogglePlayerPanel(_toggle, true);
        ToggleEnemyPanel(_toggle, true);
        ToggleScore(_toggle, true);
        TogglePowerUp(_toggle, _powerUp);
    }

    /// <summary>
    /// Attack buttons are always hidden here whatever _toggle is; only the panels and the score
    /// follow _toggle.
    /// </summary>
    public void ToggleCurve(bool _toggle)
    {
        AttackBtnsToggle = false;
        TogglePlayerPanel(_toggle, true);
        ToggleEnemyPanel(_toggle, true);
        ToggleScore(_toggle, true);
    }

    /// <summary>
    /// The charge button follows _toggle only after the tutorial passes BASIC_ATTACKS_CHARGE. The
    /// attack buttons are not touched.
    /// </summary>
    public void ToggleCharge(bool _toggle)
    {
        TogglePlayerPanel(_toggle, true);
        ToggleEnemyPanel(_toggle, true);
        ToggleScore(_toggle, true);
        if (TutorialManager.Instance.activeStage > TutorialStages.BASIC_ATTACKS_CHARGE)
        {
            ChargeBtnToggle = _toggle;
        }
    }


    /// <summary>
    /// Hides the attack buttons, panels and score; passing false hides them instantly without the
    /// slide.
    /// </summary>
    public void ToggleIntro(bool _animation = true)
    {
        AttackBtnsToggle = false;
        TogglePlayerPanel(false, _animation);
        ToggleEnemyPanel(false, _animation);
        ToggleScore(false, _animation);
    }

    /// <summary>
    /// Both shop methods are coroutines run on this component, so they stop if this object is
    /// disabled or destroyed.
    /// </summary>
    public void TogglePowerUpsShop(bool _toggle)
    {
        if (_toggle)
        {
            StartCoroutine(powerUpShop.Initialize());
        }
        else
        {
            StartCoroutine(powerUpShop.Close());
        }
    }

    /// <summary>
    /// Does nothing if the panel is already in the requested state. With _intro true, showing
    /// slides the panel in from 500 units to the left and fades it in, while hiding slides it 500
    /// units left before deactivating it. With _intro false the state is set at once.
    /// </summary>
    public void TogglePlayerPanel(bool _toggle, bool _intro)
    {
        if (leftPanel.activeSelf != _toggle)
        {
            if (_intro)
            {
                // Finishes any slide still running on this transform, so the panel is at its
                // resting position, then stops it before starting a new one.
                HOTween.Complete(leftPanel.transform);
                HOTween.Kill(leftPanel.transform);
                if (_toggle)
                {
                    // Alpha starts at 0 so the panel stays invisible during the 0.7 s delay before
                    // From moves it back from 500 units left. The OnUpdate below raises alpha by
                    // elapsed/0.6; 0.3 s into the tween that gives 0.5.
                    leftPanel.GetComponent<UIPanel>().alpha = 0f;
                    leftPanel.SetActive(true);
                    // TimeScaleIndependentUpdate keeps the slide running when Time.timeScale is
                    // slowed or 0.
                    HOTween.From(leftPanel.transform, 0.6f, new TweenParms().Prop("localPosition", Vector3.left * 500, true).Ease(EaseType.EaseInOutSine).Delay(0.7f).OnUpdate((_event) =>
                    {
                        float alpha = _event.tween.elapsed / 0.6f;
                        leftPanel.GetComponent<UIPanel>().alpha = alpha;
                    }).UpdateType(UpdateType.TimeScaleIndependentUpdate));
                }
                else
                {
                    HOTween.To(leftPanel.transform,
                                0.6f,
                                new TweenParms().Prop("localPosition", Vector3.left * 500, true).Ease(EaseType.EaseInOutSine).OnComplete(
                                    (p_callbackData) =>
                                    {
                                        leftPanel.SetActive(false);
                                        // The hide tween moved the panel 500 left, so this puts it
                                        // back after deactivating it. The next relative From tween
                                        // then starts from the same resting position.
                                        leftPanel.transform.localPosition += Vector3.right * 500;
                                    }).UpdateType(UpdateType.TimeScaleIndependentUpdate));
                }
            }
            else
            {
                leftPanel.SetActive(_toggle);
            }
        }
    }

    /// <summary>
    /// Mirror of TogglePlayerPanel for the enemy panel, sliding to and from the right by 500 units
    /// with the same timings.
    /// </summary>
    public void ToggleEnemyPanel(bool _toggle, bool _intro)
    {
        if (rightPanel.activeSelf != _toggle)
        {
            if (_intro)
            {
                HOTween.Complete(rightPanel.transform);
                HOTween.Kill(rightPanel.transform);
                if (_toggle)
                {
                    rightPanel.GetComponent<UIPanel>().alpha = 0f;
                    rightPanel.SetActive(true);
                    HOTween.From(rightPanel.transform, 0.6f, new TweenParms().Prop("localPosition", Vector3.right * 500, true).Ease(EaseType.EaseInOutSine).Delay(0.7f).OnUpdate((_event) =>
                        {
                            float alpha = _event.tween.elapsed / 0.6f;
                            rightPanel.GetComponent<UIPanel>().alpha = alpha;
                        }).UpdateType(UpdateType.TimeScaleIndependentUpdate));
                }
                else
                {
                    HOTween.To(rightPanel.transform,
                                0.6f,
                                new TweenParms().Prop("localPosition", Vector3.right * 500, true).Ease(EaseType.EaseInOutSine).OnComplete(
                                    (p_callbackData) =>
                                    {
                                        rightPanel.SetActive(false);
                                        rightPanel.transform.localPosition += Vector3.left * 500;
                                    }).UpdateType(UpdateType.TimeScaleIndependentUpdate));
                }
            }
            else
            {
                rightPanel.SetActive(_toggle);
            }
        }
    }

    /// <summary>
    /// Same pattern for the score group: it slides 200 units up over 0.45 s and fades a UIWidget's
    /// alpha rather than a UIPanel's. These tweens do not set TimeScaleIndependentUpdate, so they
    /// run at Time.timeScale.
    /// </summary>
    public void ToggleScore(bool _toggle, bool _intro)
    {
        if (scoreParent.activeSelf != _toggle)
        {
            if (_intro)
            {
                HOTween.Complete(scoreParent.transform);
                HOTween.Kill(scoreParent.transform);
                if (_toggle)
                {
                    scoreParent.GetComponent<UIWidget>().alpha = 0;
                    scoreParent.SetActive(true);                   
                    HOTween.From(scoreParent.transform, 0.45f, new TweenParms().Prop("localPosition", Vector3.up * 200, true).Ease(EaseType.EaseInOutSine).Delay(0.7f).OnUpdate((_event) =>
                        {
                            // Example: with a 0.45 s duration, 0.225 s elapsed gives alpha 0.5.
                            float alpha = _event.tween.elapsed / 0.45f;
                            scoreParent.GetComponent<UIWidget>().alpha = alpha;
                        }));
                }
                else
                {
                    HOTween.To(scoreParent.transform,
                                0.45f,
                                new TweenParms().Prop("localPosition", Vector3.up * 200, true).Ease(EaseType.EaseInOutSine).OnComplete(
                                    (p_callbackData) =>
                                    {
                                        scoreParent.SetActive(false);
                                        // Undoes the 200-unit upward move after deactivating, so
                                        // the next show starts from the resting position.
                                        scoreParent.transform.localPosition += Vector3.down * 200;
                                    }));
                }
            }
            else
            {
                scoreParent.SetActive(_toggle);
            }
        }
    }

    /// <summary>
    /// Delegates to the PauseWindow component on the copy that Awake created.
    /// </summary>
    public void OpenPauseWindow()
    {
        this.pauseWindowInstance.GetComponent<PauseWindow>().Open();
    }

    public void ClosePauseWindow()
    {
        this.pauseWindowInstance.GetComponent<PauseWindow>().Close();
    }

    /// <summary>
    /// Clears the HUD first, then starts the end-game flow. The single-player path ignores
    /// _playerWins, and both paths pass false as their last argument.
    /// </summary>
    public void OpenEndGameWindow(bool _playerWins, bool _isSinglePlayer)
    {
        HideAllGraphics();
        if (_isSinglePlayer)
        {
            endGameWindowInstance.GetComponent<EndGame>().StartSingleEndGame(false);
        }
        else
        {
            endGameWindowInstance.GetComponent<EndGame>().StartNormalEndGame(_playerWins, false);
        }
    }

    /// <summary>
    /// Builds a message of "_" plus the enum name, for example GOOD becomes "_GOOD".
    /// SetMessageLabel looks this up as a localization key and falls back to the raw text. Each
    /// quality sets a color, and every quality except FAIR also plays a sound. The display time
    /// comes back from ShowLabel.
    /// </summary>
    public float ShowActionQualityLabel(PlayerActionQuality _quality, float _lifeTime = 1.5f)
    {
        string message = "_" + _quality.ToString();
        switch (_quality)
        {
            case PlayerActionQuality.FAIL:
                actionQualityLbl.color = failQualityColor;
                SoundManager.Instance.PlaySound(failSound, false);
                break;
            case PlayerActionQuality.TOO_LATE:
                actionQualityLbl.color = failQualityColor;
                SoundManager.Instance.PlaySound(failSound, false);
                break;
            case PlayerActionQuality.TOO_EARLY:
                actionQualityLbl.color = failQualityColor;
                SoundManager.Instance.PlaySound(failSound, false);
                break;
            case PlayerActionQuality.FAIR:
                actionQualityLbl.color = fairQualityColor;
                break;
			case PlayerActionQuality.GOOD:
                actionQualityLbl.color = goodQualityColor;
                SoundManager.Instance.PlaySound(goodSound, false);
				break;
            case PlayerActionQuality.EXCELLENT:
                actionQualityLbl.color = excellentQualityColor;
                SoundManager.Instance.PlaySound(excellentSound, false);
                break;
        }
        return ShowLabel(MESSAGE_TYPE.ACTION_QUALITY, message, _lifeTime);
    }

    /// <summary>
    /// GAME_MODE is handed wholly to gameModeLabel.Show, and its callback is never called. For the
    /// other types, a positive lifetime shows the text after _delay, hides it after _lifeTime, then
    /// calls the callback. A zero or negative lifetime shows the text at once and leaves it up
    /// until HideLabel; delay and callback are then ignored. Returns _lifeTime so callers can wait
    /// that long.
    /// </summary>
    public float ShowLabel(MESSAGE_TYPE _type, string _message, float _lifeTime = 1.5f, float _delay = 0f, System.Action _callback = null)
    {
        UILabel l = infoLbl;

        switch (_type)
        {
            case MESSAGE_TYPE.ACTION_QUALITY:
                l = actionQualityLbl;
            break;
            case MESSAGE_TYPE.GAME_MODE:
                gameModeLabel.Show(_message, _lifeTime, _delay);
            break;
        }

        if (_type != MESSAGE_TYPE.GAME_MODE)
        {
            if (_lifeTime > 0)
            {
                StartCoroutine(ShowLabelCoroutine(l, _message, _lifeTime, _delay, _callback));
            }
            else
            {
                SetMessageLabel(l, _message);
            }
        }

        return _lifeTime;
    }

    /// <summary>
    /// Shows the skull if needed and leaves only countDownObjects[_index] active. An index outside
    /// the array throws IndexOutOfRangeException after all steps have already been turned off.
    /// </summary>
    public void ShowCountdown(int _index)
    {
        if (!countdownSkull.activeSelf)
        {
            countdownSkull.SetActive(true);
        }
        foreach (GameObject g in countDownObjects)
        {
            g.SetActive(false);
        }
        countDownObjects[_index].SetActive(true);
    }

    /// <summary>
    /// WaitForSeconds is scaled by Time.timeScale, so slowed time stretches both the delay and the
    /// display time. The callback runs only after the label is hidden. If this object is disabled
    /// mid-wait, the coroutine stops, so the label stays visible and the callback never runs.
    /// </summary>
    private IEnumerator ShowLabelCoroutine(UILabel _lbl, string _message, float _lifeTime, float _delay = 0f, System.Action _callback = null)
    {
        if (_delay > 0)
        {
            yield return new WaitForSeconds(_delay);
        }

        SetMessageLabel(_lbl, _message);
        yield return new WaitForSeconds(_lifeTime);
        
        _lbl.gameObject.SetActive(false);

        if (_callback != null)
        {
            _callback();
        }
    }

    /// <summary>
    /// Activates the label first so the text is visible. The message is treated as a localization
    /// key when one exists, otherwise it is shown literally.
    /// </summary>
    private void SetMessageLabel(UILabel _label, string _message)
    {
        _label.gameObject.SetActive(true);

        if (Localization.Exists(_message))
        {
            _label.text = Localization.Get(_message);
        }
        else
        {
            _label.text = _message;
        }
    }

    /// <summary>
    /// Starts from infoLbl, so COUNTDOWN and INFO both hide it; only ACTION_QUALITY and GAME_MODE
    /// pick other objects.
    /// </summary>
    public void HideLabel(MESSAGE_TYPE _type)
    {
        GameObject l = infoLbl.gameObject;

        switch (_type)
        {
            case MESSAGE_TYPE.ACTION_QUALITY:
                l = actionQualityLbl.gameObject;
                break;
            case MESSAGE_TYPE.GAME_MODE:
                l = gameModeLabel.gameObject;
                break;
        }

        l.SetActive(false);
    }

    #region protected methods

    // UIEvents
    public void OnMainAttackButtonTouch(GameObject _target, bool _isTouching)
    {
        // onPress gives true on press and false on release, so DRInput sees the key as held for
        // exactly as long as the finger is down.
        DRInput.Instance.SetTouch(DRButtonKey.MAIN_ATTACK, _isTouching);
    }
    /// <summary>
    /// Used by both secondary buttons, so either one reports the same key to DRInput.
    /// </summary>
    public void OnSecondaryAttackButtonTouch(GameObject _target, bool _isTouching)
    {
        DRInput.Instance.SetTouch(DRButtonKey.SECONDARY_ATTACK, _isTouching);
    }
    /// <summary>
    /// Uses onClick, so it fires once per tap rather than on press and release. It resumes the
    /// tutorial first, then flips the current power-up between enabled and disabled.
    /// </summary>
    public void OnPowerUpButtonTouch(GameObject _target)
    {
        GameMode.Instance.ResumeTutorial();

        if (GameMode.Instance.AvailablePowerUp.IsEnabled())
            GameMode.Instance.DisablePowerUp();
        else
            GameMode.Instance.EnablePowerUp();
    }

    /// <summary>
    /// Reports SECONDARY_ATTACK, the same key as the secondary buttons and the start button.
    /// </summary>
    public void OnChargeButtonTouch(GameObject _target, bool _isTouching)
    {
        DRInput.Instance.SetTouch(DRButtonKey.SECONDARY_ATTACK, _isTouching);
    }

    public void OnPauseButtonTouch(GameObject _target, bool _isTouching)
    {
        DRInput.Instance.SetTouch(DRButtonKey.PAUSE, _isTouching);
    }

    /// <summary>
    /// Forwards start-button presses as SECONDARY_ATTACK only once the tutorial is past
    /// ARROWS_FEEDBACK or while the tutorial is paused; earlier presses are dropped.
    /// </summary>
    void StartHandler(GameObject _target, bool _press)
    {
        if (TutorialManager.Instance.activeStage > TutorialStages.ARROWS_FEEDBACK || TutorialManager.Instance.isPaused)
        {
            DRInput.Instance.SetTouch(DRButtonKey.SECONDARY_ATTACK, _press);
        }
    }


    /// <summary>
    /// Ignores the event argument and reads the score system's total, so the label always shows the
    /// current sum.
    /// </summary>
    void HandleOnScoreChange(BravoScore<ScoreTypes> _bravoScore)
    {
        score.text = GameMode.Instance.ScoreSystem.GetTotal().ToString();
    }

    /// <summary>
    /// Public entry points that let other code set the bars directly, passing true as the second
    /// argument, which the event handlers below leave out.
    /// </summary>
    public void UpdatePlayerLife(float _percent)
    {
        playerLifeBar.UpdateStatValue(_percent, true);
    }

    public void UpdateEnemyLife(float _percent)
    {
        enemyLifeBar.UpdateStatValue(_percent, true);
    }

    /// <summary>
    /// Reads the percentage from the LifeModule instead of using _oldLife or _newLife, so the bar
    /// reflects the module's current state.
    /// </summary>
    void HandlePlayerLifeChange(GameObject _killer, Transform _hitPart, Vector3 _hitPosition, Vector3 _hitNormal, float _oldLife, float _newLife, LifeModule.DamageTypes _damageType)
    {
        playerLifeBar.UpdateStatValue(GameMode.Instance.PlayerVehicle.LifeModule.GetPercentage());
    }

    /// <summary>
    /// Same as the player handler, but reads from the enemy vehicle; it only fires if Initialize
    /// found the enemy already initialized.
    /// </summary>
    void HandleEnemyLifeChange(GameObject _killer, Transform _hitPart, Vector3 _hitPosition, Vector3 _hitNormal, float _oldLife, float _newLife, LifeModule.DamageTypes _damageType)
    {
        enemyLifeBar.UpdateStatValue(GameMode.Instance.EnemyVehicle.LifeModule.GetPercentage());
    }
    #endregion
}
