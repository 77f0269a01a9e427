/*
 * Runs the animated results screen after a race, in either a single-player layout or a
 * player-versus-enemy layout. One of the Start or Force methods calls Setup, which snapshots the
 * save game. A chain of tween callbacks and coroutines then shows the intro, the per-stat scores,
 * a reward-video prompt, the experience, affinity and money rewards, the footer buttons and, on a
 * win, an optional chest. Rewards go into the live save game, while the snapshot keeps the old
 * values for bars, counters and the final differences. A background tap or Escape sets timeScale
 * to 0 so every later scaled delay collapses, and TweenFinish and EndGameFinal then enable the
 * buttons and send tracking once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class EndGame : MonoBehaviour
{

    /// <summary>
    /// Base tween length in seconds. Most durations multiply it by timeScale, so they shrink to 0
    /// once a skip sets timeScale to 0.
    /// </summary>
    private const float ANIMATION_TIME = 1f;
    /// <summary>
    /// Stagger step between stat rows and between score additions, also scaled by timeScale when
    /// used.
    /// </summary>
    private const float DELAY_STEP_TIME = 0.1f;
    /// <summary>
    /// Subtracted from a 0..1 bar fill, so particle x runs from minus half to plus half the bar
    /// width around the bar centre. For example, a fill of 0.25 on a 200-unit bar gives x = -50.
    /// </summary>
    private const float MIDDLE_POS = 0.5f;

    /// <summary>
    /// Set in Setup to half the UI root size plus one unit. Tweens that start at these values begin
    /// just outside the visible area.
    /// </summary>
    private float SCREEN_TOP;
    private float SCREEN_BOTTOM;
    private float SCREEN_LEFT;
    private float SCREEN_RIGHT;

    /// <summary>
    /// Prefab instantiated once per bar fill in DelayedAddExp.
    /// </summary>
    [SerializeField]
    private GameObject addExpParticles;
    /// <summary>
    /// Exp particles still alive. DestroyParticles removes each one after its fill, and OnDestroy
    /// destroys any that remain.
    /// </summary>
    private List<GameObject> particlesArray;

    /// <summary>
    /// All of these clips are played through PlayAudio, which plays nothing while a skip is in
    /// effect.
    /// </summary>
    [SerializeField]
    private AudioClip winClip, loseClip, initialCrashClip, movementClip = null, labelRotationClip, addScoreClip, increaseBarClip, levelUpClip, addMoneyClip, finalCongratsClip, showChestClip, openChestClip, chestRewardClip;

    /// <summary>
    /// Assigned a prefab in the inspector. ShowFlame replaces it with the spawned instance.
    /// </summary>
    [SerializeField]
    private GameObject flameParticles;

    /// <summary>
    /// Full-screen sprite faded to alpha 1 behind every popup and back to 0 in ClosePopup. Its
    /// click event is also used to close the fuel, level-up and shop popups.
    /// </summary>
    [SerializeField]
    private UISprite fadePanel;
    /// <summary>
    /// Opened at the end of DelayedShowResults; its callback decides the cash multiplier.
    /// </summary>
    [SerializeField]
    private CounterVideoReward counterPopup;
    [SerializeField]
    private FuelPopup fuelPopup;
    [SerializeField]
    private ChestRewardPopup chestPopup;
    [SerializeField]
    private DRWindow levelUpPopup;
    /// <summary>
    /// While active it blocks input to the screen. Only EnableTouches toggles it.
    /// </summary>
    [SerializeField]
    private GameObject disableTouchPanel;

    #region Single player
    [SerializeField]
    private GameObject singleGrp, upperGrp, barGrp, resultsGrp, totalScoreGrp, bottomGrp;
    [SerializeField]
    private UISprite backgroundSp;
    #region Single winner
    [SerializeField]
    private UIWidget singlePlayerGrp;
    [SerializeField]
    private UILabel singlePlayerNameLbl, singleWinLbl;
    [SerializeField]
    private UITexture singlePlayerTex;
    [SerializeField]
    private UISprite leftArrowSp, rightArrowSp, singleBarSp;
    #endregion
    #endregion

    #region Multi player
    [SerializeField]
    private GameObject playerGrp, enemyGrp;
    [SerializeField]
    private UILabel playerResultLbl, enemyResultLbl;
    [SerializeField]
    private UILabel playerNameLbl, enemyNameLbl;
    [SerializeField]
    private UISprite playerArrowSp, enemyArrowSp, vsSp;
    [SerializeField]
    private UITexture playerTex, enemyTex;
    [SerializeField]
    private SpriteRenderer vsTex;
    [SerializeField]
    private Color greenCol, blueCol, redCol, whiteCol;
    /// <summary>
    /// Picture used for the player whenever FB is not logged in.
    /// </summary>
    [SerializeField]
    private Texture2D frankestein;
    #endregion

    #region Shared
    #region Score
    /// <summary>
    /// The six stat rows, in the fixed order that DelayedShowResults uses for its quality and score
    /// lists.
    /// </summary>
    [SerializeField]
    private EndGameStat raceResultStat, startLineStat, chargeStat, precisionStat, remainingHealthStat, curveScoreStat;
    [SerializeField]
    private UILabel scoreLbl, scoreAmountLbl;
    #endregion

    #region Reward
    [SerializeField]
    private GameObject levelGrp, affinityGrp, rewardGrp;
    /// <summary>
    /// Parent grid of the reward windows. ShowRewardWindow adds each window to it, and the fourth
    /// window shifts it.
    /// </summary>
    [SerializeField]
    private UIGrid rewardsParentGrid;
    [SerializeField]
    private UISprite expBarSp, affinityBarSp;
    [SerializeField]
    private UILabel addExpLbl, addAffinityLbl, addRewardLbl, levelLbl, rewardNameLbl, rewardAmountLbl;
    [SerializeField]
    private UITexture rewardPlayerTex, rewardCopilotTex;

    [SerializeField]
    private Color cashGradient, goldGradient;
    #endregion

    #region Footer
    [SerializeField]
    private UISprite lineSeparatorSp;
    /// <summary>
    /// Wired in Setup with their colliders disabled. EndGameFinal turns the colliders on.
    /// </summary>
    public GameObject fuelBtn, shareFbBtn, retryBtn, nextBtn;
    [SerializeField]
    private GameObject retryOkGrp, retryNoFuelGrp, fbRewardGrp, fbRewardPremiumGrp;
    [SerializeField]
    private UILabel fbRewardLbl, fbRewardPremiumLbl;
    #endregion

    #region Chest
    /// <summary>
    /// Particle prefab played when the chest is opened.
    /// </summary>
    [SerializeField]
    private GameObject particleChest;
    [SerializeField]
    private UILabel chestRewardLbl;
    /// <summary>
    /// Closed chest and its two flares. The flares spin on endless loops until the chest is opened.
    /// </summary>
    public UITexture chestCloseTex, closedFlare1Tex, closedFlare2Tex;
    [SerializeField]
    private UITexture chestOpenTex, openFlareTex;
    #endregion
    #endregion

    /// <summary>
    /// isSinglePlay chooses which name and picture widgets get filled. playerWins is always true in
    /// single play.
    /// </summary>
    private bool isSinglePlay, playerWins;
    /// <summary>
    /// Scores and reward amounts worked out once per end game. coinsByScore, coinsByPrize and
    /// hardCoinsByPrize are only read by the tracking event in EndGameFinal.
    /// </summary>
    private int addingScore, previousLevel, earnedExp, earnedAffinity, earnedCashByPerformance, totalScore, coinsByPrize, coinsByScore, hardCoinsByPrize;


    /// <summary>
    /// Performance cash multiplier: 1, or 2 after videoPopUpClose reports a watched video.
    /// </summary>
    private int multiplicator = 1;
    private RewardsManager rewardsManager;
    private ChestReward chestReward;

    /// <summary>
    /// 1 while animating normally and 0 after a skip. Setup and TweenFinish reset it to 1.
    /// </summary>
    private float timeScale = 1f;
    /// <summary>
    /// saveGame is the live save that rewards are written into. oldSaveGame is a copy taken in
    /// Setup, before any reward is added.
    /// </summary>
    private DRSaveGame saveGame, oldSaveGame;
    private Race lastRace;
    /// <summary>
    /// canSkip lets a background tap skip until TweenFinish runs once. isHacked comes from the
    /// Force entry points: it swaps in fixed stats and skips car-sound stopping and tracking.
    /// </summary>
    private bool isHacked, canSkip = true;
    /// <summary>
    /// Set by EndGameFinal. Afterwards Escape leaves the screen instead of skipping, and later
    /// EndGameFinal calls return at once.
    /// </summary>
    private bool endFinalOnce;
    /// <summary>
    /// Every source started by PlayAudio, so that OnBgTouch can stop them all.
    /// </summary>
    private List<AudioSource> audioSourceArray;

    /// <summary>
    /// Retry needs at least one unit of fuel; zero counts as empty.
    /// </summary>
    private bool isFuelEnough { get { return saveGame.fuel > 0; } }

    /// <summary>
    /// Runs before any end-game entry point. It only sets up anchoring, the camera fade helper and
    /// the static FB reward labels.
    /// </summary>
    void Start()
    {
        UIPanel panel = GetComponent<UIPanel>();
        panel.SetAnchor(transform.parent.gameObject, -2, 2, 2, -2);

        // CameraFade is added here. TweenFinish later fetches it from the same camera for the
        // chest flash.
        GameObject.FindWithTag("HudCamera").AddComponent<CameraFade>().Setup();

        // "n0" formats with thousands separators. The premium label divides by 1000 and appends k,
        // so a reward of 5000 reads "+5k".
        fbRewardLbl.text = "+" + GameInitializer.Instance.GetActiveData().facebookReward.ToString("n0");
        fbRewardPremiumLbl.text = "+" + (GameInitializer.Instance.GetActiveData().facebookReward / 1000).ToString("n0") + "k";
    }

    void OnDestroy()
    {
        // The list is null until Setup runs. Each object has its tweens killed before destruction
        // so no tween keeps a destroyed transform.
        if (particlesArray != null)
        {
            while (particlesArray.Count > 0)
            {
                GameObject temp = particlesArray[0];
                HOTween.Kill(temp.transform);
                particlesArray.Remove(temp);
                DestroyImmediate(temp);
            }
        }
        
        if (saveGame != null)
        {   // fix: nullreference at start because saveGame doesn't exist yet (onDestroy is called at least once!)
            #region End Game Buttons
            UIEventListener.Get(fuelBtn).onClick -= OnFuelTouch;
            UIEventListener.Get(shareFbBtn).onClick -= OnShareTouch;
            UIEventListener.Get(retryBtn).onClick -= OnRetryTouch;
            UIEventListener.Get(nextBtn).onClick -= OnNextTouch;
            UIEventListener.Get(backgroundSp.gameObject).onClick -= OnBgTouch;
            
            saveGame.onFuelChange -= OnFuelChange;
            fuelPopup.showShopSinceMoneyIsntEnough -= ShowShopIfNotFuel;
            if (FacebookManager.instance != null)
            {
                FacebookManager.instance.OnGetUserData -= FbUserDataCallback;
            }
            #endregion
        }
    }

    /// <summary>
    /// Set by Setup. Update ignores keys until the screen has been started.
    /// </summary>
    private bool opened = false;

    void Update()
    {
        // Escape skips the animation until EndGameFinal has run, and after that acts like the Next
        // button.
        if (Input.GetKeyDown(KeyCode.Escape) && opened && !endFinalOnce)
        {
            OnBgTouch(null);
        }
        else if (Input.GetKeyDown(KeyCode.Escape) && opened && endFinalOnce)
        {
            OnNextTouch(null);
        }

        // In the editor, R replays the reward sequence.
        if (Input.GetKeyDown(KeyCode.R) && opened && Application.isEditor)
        {
            StartCoroutine(DelayedShowRewards());
        }
    }

    /// <summary>
    /// Shows or hides the blocking panel. When disabling with a positive recovery time, input comes
    /// back after that many seconds. The default of 1.01 s is just longer than the 1 s fade, and a
    /// value of 0 keeps input blocked.
    /// </summary>
    private void EnableTouches(bool _enable, float _autoRecoveryTime = 1.01f)
    {
        disableTouchPanel.SetActive(!_enable);

        if (!_enable && _autoRecoveryTime > 0f)
        {
            StartCoroutine(DelayedEnableTouches(_autoRecoveryTime));
        }
    }

    private IEnumerator DelayedEnableTouches(float _time)
    {
        yield return new WaitForSeconds(_time);
        EnableTouches(true);
    }

    /// <summary>
    /// Common close path for all popups. It fades the backdrop out over ANIMATION_TIME, then hides
    /// it and re-enables input.
    /// </summary>
    private void ClosePopup()
    {
        HOTween.To(fadePanel, ANIMATION_TIME, new TweenParms().Prop("alpha", 0f).OnComplete(delegate ()
        {
            fadePanel.gameObject.SetActive(false);
            EnableTouches(true);
        }));
    }

    /// <summary>
    /// Fades in the backdrop, scales the chest popup up from zero with an overshoot, and opens it
    /// on the given reward index. Closing it runs CloseChestPopup, which is how EndGameFinal is
    /// reached after a chest.
    /// </summary>
    private void ShowChestPopup(int _index)
    {
        EnableTouches(false);
        fadePanel.gameObject.SetActive(true);
        // Stops any fade still running on the panel so the new fade-in starts alone.
        HOTween.Kill(fadePanel);
        HOTween.To(fadePanel, ANIMATION_TIME, new TweenParms().Prop("alpha", 1f));

        HOTween.From(chestPopup.transform, ANIMATION_TIME, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutBack));

        chestPopup.OnClose += CloseChestPopup;
        chestPopup.ShowPopup(_index);
    }

    /// <summary>
    /// After a chest, EndGameFinal is reached through this close handler rather than from
    /// TweenFinish.
    /// </summary>
    private void CloseChestPopup()
    {
        ClosePopup();

        EndGameFinal();
    }

    /// <summary>
    /// Opened from the fuel button or from Retry without fuel. A tap on the backdrop closes the
    /// popup, and its close event runs ClosePopup.
    /// </summary>
    private void ShowFuelPopup()
    {
        EnableTouches(false);
        fadePanel.gameObject.SetActive(true);
        HOTween.Kill(fadePanel);
        HOTween.To(fadePanel, ANIMATION_TIME, new TweenParms().Prop("alpha", 1f));
        UIEventListener.Get(fadePanel.gameObject).onClick += fuelPopup.Close;

        fuelPopup.OnClose += ClosePopup;

        fuelPopup.Open();
    }

    /// <summary>
    /// Called from EndGameFinal when the level changed. The popup gets the old and new levels from
    /// the snapshot and the live save.
    /// </summary>
    private void ShowLevelUpPopup()
    {
        EnableTouches(false);
        fadePanel.gameObject.SetActive(true);
        HOTween.Kill(fadePanel);
        HOTween.To(fadePanel, ANIMATION_TIME, new TweenParms().Prop("alpha", 1f));
        UIEventListener.Get(fadePanel.gameObject).onClick += levelUpPopup.Close;

        levelUpPopup.OnClose += ClosePopup;
        ((LevelUpPopup)levelUpPopup).Setup(oldSaveGame.level, saveGame.level);

        levelUpPopup.Open();
    }

    /// <summary>
    /// Subscribed to the fuel popup's shop request at the end of DelayedShowRewards. It opens the
    /// shop over the same backdrop.
    /// </summary>
    private void ShowShopIfNotFuel()
    {
        EnableTouches(false);
        fadePanel.gameObject.SetActive(true);
        HOTween.Kill(fadePanel);
        HOTween.To(fadePanel, ANIMATION_TIME, new TweenParms().Prop("alpha", 1f));
        UIEventListener.Get(fadePanel.gameObject).onClick += BravoShop.Instance.Close;

        BravoShop.Instance.OnShopCloseEvent += CloseShop;
        BravoShop.Instance.Open("EndGame Fuel", true, true);
    }

    /// <summary>
    /// Unsubscribes itself so the shop's close event does not call it on a later close.
    /// </summary>
    private void CloseShop()
    {
        BravoShop.Instance.OnShopCloseEvent -= CloseShop;
        ClosePopup();
    }

    #region Button Actions
    private void OnFuelTouch(GameObject _target)
    {
        ShowFuelPopup();
    }

    /// <summary>
    /// When logged in, posts a feed entry whose description has [VALUE] replaced by totalScore,
    /// formatted with separators. Otherwise it starts a login, and the callbacks below call this
    /// method again once user data arrives.
    /// </summary>
    private void OnShareTouch(GameObject _target = null)
    {
        if (FB.IsLoggedIn)
        {
            new EventTracker.FacebookLoginTrackInfo(false, "EndGame ShareButton");

            // The share link comes from game data.
            string url = GameInitializer.Instance.GetGVD().shareOnFacebookUrl;
            FB.Feed(string.Empty, url,
                      Localization.Get("Download_The_Game"),
                      string.Empty,
                      Localization.Get("FACEBOOK_SHARE_DESC").Replace("[VALUE]", totalScore.ToString("n0")),
                      string.Empty,
                      string.Empty,
                      string.Empty,
                      string.Empty,
                      string.Empty);
        }
        else
        {
            Blackboard.Instance.FbLogin("End Game");
            // The subscription is added after the login request, once however often share is
            // tapped. OnRetryTouch and OnNextTouch remove it.
            Blackboard.Instance.onFbRequest -= FbLoginCallback;
            Blackboard.Instance.onFbRequest += FbLoginCallback;
        }
    }

    /// <summary>
    /// Only a successful login subscribes to user data. Removing before adding keeps a single
    /// subscription.
    /// </summary>
    void FbLoginCallback(bool _isLogged)
    {
        if (_isLogged)
        {
            FacebookManager.instance.OnLoggedIn();
            FacebookManager.instance.OnGetUserData -= FbUserDataCallback;
            FacebookManager.instance.OnGetUserData += FbUserDataCallback;
        }
    }

    /// <summary>
    /// Refreshes the name, picture and reward badges for the logged-in user, then retries the
    /// share.
    /// </summary>
    void FbUserDataCallback()
    {
        SetFbInfo();
        OnShareTouch();
    }

    /// <summary>
    /// With fuel, it spends one unit, resets the race and reloads the current scene. Without fuel
    /// it opens the fuel popup instead. Either way the pending login callback is dropped.
    /// </summary>
    private void OnRetryTouch(GameObject _target)
    {
        if (isFuelEnough)
        {
            Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Retry);
            Blackboard.campaignManager.RetryRace();
            SceneLoader.LoadScene(Application.loadedLevelName, false, null);
            Blackboard.Instance.TaskManagerToggle(false);
            Blackboard.applicationPlace = "LOADING";
        }
        else
        {
            ShowFuelPopup();
        }

        Blackboard.Instance.onFbRequest -= FbLoginCallback;
    }

    /// <summary>
    /// Blocks input with no recovery, because the screen is being left.
    /// </summary>
    private void OnNextTouch(GameObject _target)
    {
        EnableTouches(false, 0f);
        Blackboard.Instance.onFbRequest -= FbLoginCallback;

        GameMode.Instance.QuitGame();
    }

    /// <summary>
    /// Skips the animation. It stops every recorded sound, mutes further PlayAudio calls, completes
    /// all running tweens, and sets timeScale to 0 so every delay computed afterwards is zero.
    /// Waits already in progress keep their length.
    /// </summary>
    private void OnBgTouch(GameObject _target)
    {
        if (!canSkip)
        {
            return;
        }

        for (int i = 0; i < audioSourceArray.Count; i++)
        {
            audioSourceArray[i].Stop();
        }

        canSkip = true;
        skipAnimation = true;
        HOTween.Complete();
        timeScale = 0f;
    }
    #endregion
    /// <summary>
    /// While true, PlayAudio plays nothing. TweenFinish clears it so the final sounds play.
    /// </summary>
    private bool skipAnimation = false;

    /// <summary>
    /// Returns the playing source, or null during a skip, so callers must check for null before
    /// stopping it.
    /// </summary>
    private AudioSource PlayAudio(AudioClip _clip, bool _isLoop = false)
    {
        if (!skipAnimation)
        {
            AudioSource auxSrc = SoundManager.Instance.PlaySound(_clip, _isLoop);
            audioSourceArray.Add(auxSrc);
            return auxSrc;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Shows the FB reward badge only when the save has never logged in to FB, choosing the premium
    /// or normal badge. It then fills the picture and name for whichever layout is active.
    /// </summary>
    private void SetFbInfo()
    {
        if (!Blackboard.saveGame.hasLoggedInFb)
        {
            if (Blackboard.Instance.premiumMode)
            {
                fbRewardPremiumGrp.SetActive(true);
                fbRewardGrp.SetActive(false);
            }
            else
            {
                fbRewardPremiumGrp.SetActive(false);
                fbRewardGrp.SetActive(true);
            }
        }
        else
        {
            fbRewardGrp.SetActive(false);
            fbRewardPremiumGrp.SetActive(false);
        }

        // Picture from FB when logged in, otherwise the fallback texture.
        if (FB.IsLoggedIn)
        {
            if (isSinglePlay)
            {
                singlePlayerTex.mainTexture = FacebookManager.instance.GetMyPicture();
            }
            else
            {
                playerTex.mainTexture = FacebookManager.instance.GetMyPicture();
                rewardPlayerTex.mainTexture = FacebookManager.instance.GetMyPicture();
            }
        }
        else
        {
            if (isSinglePlay)
            {
                singlePlayerTex.mainTexture = frankestein;
            }
            else
            {
                playerTex.mainTexture = frankestein;
                rewardPlayerTex.mainTexture = frankestein;
            }
        }

        if (isSinglePlay)
        {
            singlePlayerNameLbl.text = saveGame.GetMyName();
        }
        else
        {
            playerNameLbl.text = saveGame.GetMyName();
        }
    }

    #region Starting Actions
    /// <summary>
    /// Shared start for both layouts. It resets all per-run state, snapshots the save, measures the
    /// screen, wires the buttons, fills names and pictures, silences car sounds and plays the
    /// result jingle. Must run before any animation, because later steps read oldSaveGame, the
    /// screen bounds and the two lists.
    /// </summary>
    private void Setup(bool _isSinglePlay)
    {
        Blackboard.Instance.TasksFreezeToggle(false);

        endFinalOnce = false;
        skipAnimation = false;
        canSkip = true;
        opened = true;
        isSinglePlay = _isSinglePlay;
        particlesArray = new List<GameObject>();
        audioSourceArray = new List<AudioSource>();

        saveGame = Blackboard.saveGame;
        // A JSON round trip makes oldSaveGame a separate object holding the serialized fields as
        // they are now. Reward calls on saveGame later leave it unchanged.
        string json = LitJson.JsonMapper.ToJson(saveGame);
        oldSaveGame = LitJson.JsonMapper.ToObject<DRSaveGame>(json);

        rewardsManager = Blackboard.Instance.GetComponent<RewardsManager>();

        // Bounds in UI units. For a 1280 by 720 root, SCREEN_RIGHT is 641 and SCREEN_TOP is 361,
        // with the left and bottom values as their negatives.
        Vector2 screenSize = NGUITools.GetRootSize(NGUITools.GetRoot(gameObject).GetComponent<UIRoot>());

        SCREEN_RIGHT = screenSize.x * 0.5f + 1f;
        SCREEN_LEFT = -SCREEN_RIGHT;
        SCREEN_TOP = screenSize.y * 0.5f + 1f;
        SCREEN_BOTTOM = -SCREEN_TOP;

        // In the forced path an AudioListener is added to the HUD camera.
        if (isHacked)
        {
            GameObject.FindWithTag("HudCamera").AddMissingComponent<AudioListener>();
        }

        timeScale = 1f;
        addingScore = 0;


        #region Buttons
        // Subscribed here and removed in OnDestroy. The colliders stay off until EndGameFinal, so
        // no button works during the animation.
        UIEventListener.Get(fuelBtn).onClick += OnFuelTouch;
        UIEventListener.Get(shareFbBtn).onClick += OnShareTouch;
        UIEventListener.Get(retryBtn).onClick += OnRetryTouch;
        UIEventListener.Get(nextBtn).onClick += OnNextTouch;
        UIEventListener.Get(backgroundSp.gameObject).onClick += OnBgTouch;
        fuelBtn.collider.enabled = false;
        shareFbBtn.collider.enabled = false;
        retryBtn.collider.enabled = false;
        nextBtn.collider.enabled = false;
        #endregion
        // The chest becomes clickable only at the end of ShowChest.
        chestCloseTex.collider.enabled = false;

        SetFbInfo();

        // Without a last race the enemy label keeps the default "Enemy".
        lastRace = CampaignManager.LatestPlayedRace;

        string enemyName = "Enemy";
        if (lastRace != null)
        {
            enemyName = lastRace.enemyName;
            if (lastRace.raceType == RaceType.SeasonMission)
            {
                enemyName = ((SeasonMissionRace)lastRace).missionInfo.bossName;
                // Only the current season boss gets a square portrait loaded from Resources, sized
                // 100 by 100.
                if (enemyName == Blackboard.campaignManager.GetSeasonBossMission().bossName)
                {
                    enemyTex.mainTexture = (Texture2D)Resources.Load("Characters/" + enemyName + "_Square");
                    enemyTex.width = 100;
                    enemyTex.height = 100;
                }
            }
        }

        enemyNameLbl.text = enemyName;

        // Index 0 and out-of-range indices leave the copilot picture unchanged.
        if (saveGame.copilotIndex > 0 && saveGame.copilotIndex < Blackboard.copilotManager.copilots.Count)
        {
            string nick = Blackboard.copilotManager.copilots[saveGame.copilotIndex].nick;
            rewardCopilotTex.mainTexture = (Texture2D)Resources.Load(nick + "/icon_" + nick);
            rewardCopilotTex.width = 75;
            rewardCopilotTex.height = 75;
        }

        // Halves the music volume, over 0.5 s as passed in, while results are shown.
        if (saveGame.music)
        {
            MusicManager.Instance.SetVolume(MusicManager.Instance.defaultVolume * 0.5f, 0.5f);
        }

        // Collects every engine, drift, damage, hit and destruction clip of both vehicles and
        // stops each playing source whose clip is in that list. Each match removes one occurrence
        // of the clip, and the scan ends once the list is empty.
        if (saveGame.sound && !isHacked)
        {
            List<AudioClip> carClips = new List<AudioClip>();
            AddCarClips(carClips, GameMode.Instance.PlayerVehicle);
            AddCarClips(carClips, GameMode.Instance.EnemyVehicle);

            List<AudioSource> auxSrcList = SoundManager.Instance.GetAllAudioSources();
            for (int i = 0; i < auxSrcList.Count; i++)
            {
                AudioSource auxSrc = auxSrcList[i];
                if (carClips.Contains(auxSrc.clip))
                {
                    auxSrc.Stop();
                    carClips.Remove(auxSrc.clip);
                    if (carClips.Count == 0)
                    {
                        break;
                    }
                }
            }
        }

        // The win or lose jingle is the first sound recorded in audioSourceArray.
        if (playerWins)
        {
            PlayAudio(winClip, false);
        }
        else
        {
            PlayAudio(loseClip, false);
        }
    }

    /// <summary>
    /// Adds nothing for a vehicle that is not initialized, for example a race with no enemy car.
    /// </summary>
    private void AddCarClips(List<AudioClip> _list, VehicleFSM _vehicle)
    {
        if (_vehicle.IsInitialized())
        {
            VehicleSoundsContainer auxSounds = _vehicle.CarTransform.GetComponent<FXController>().sounds;
            _list.Add(auxSounds.engineIdle);
            _list.Add(auxSounds.engineMove);
            _list.Add(auxSounds.engineStartLine);
            _list.Add(auxSounds.gearChange);
            _list.Add(auxSounds.driftGravel);
            _list.Add(auxSounds.driftTarmac);
            _list.Add(auxSounds.damageChangeState);
            _list.Add(auxSounds.vehicleFire);
            for (int i = 0; i < auxSounds.hitCollisions.Length; i++)
            {
                _list.Add(auxSounds.hitCollisions[i]);
            }
            for (int i = 0; i < auxSounds.vehicleDestroyed.Length; i++)
            {
                _list.Add(auxSounds.vehicleDestroyed[i]);
            }
        }

    }

    #region Single
    /// <summary>
    /// Entry point for the forced single-player screen, which uses the fixed stats.
    /// </summary>
    public void ForceSingleEndGame()
    {
        StartSingleEndGame(true);
    }

    /// <summary>
    /// Single-player intro. It fades in the background and player group, slides the two arrows in
    /// from the screen edges, and continues in ShowBarTweenToTop when the right arrow lands.
    /// </summary>
    public void StartSingleEndGame(bool _isHacked = false)
    {
        isHacked = _isHacked;
        playerWins = true; // SINGLE PLAYER -> Player wins
        Setup(true);
        backgroundSp.gameObject.SetActive(true);
        singleGrp.SetActive(true);

        // With timeScale 1 the intro lasts 1 s, and the background fade and delayed movement sound
        // take 0.5 s.
        float animTime = ANIMATION_TIME * timeScale;
        float fullTime = animTime * 0.5f;
        StartCoroutine(DelayedPlaySound(fullTime, movementClip));

        HOTween.From(backgroundSp, fullTime, new TweenParms().Prop("alpha", 0f));
        HOTween.From(singlePlayerGrp, animTime, new TweenParms().Prop("alpha", 0f));
        HOTween.From(leftArrowSp.transform, animTime, new TweenParms().Prop("localPosition", new Vector3(SCREEN_LEFT, 0f, 0f)).Ease(EaseType.EaseOutQuart));
        HOTween.From(rightArrowSp.transform, animTime, new TweenParms().Prop("localPosition", new Vector3(SCREEN_RIGHT, 0f, 0f)).Ease(EaseType.EaseOutQuart).OnComplete(ShowBarTweenToTop));
    }

    private void ShowBarTweenToTop()
    {
        if (!isHacked && Application.isEditor && System.Environment.UserName != "DeveloperOne" && System.Environment.UserName != "DeveloperTwo")
        {
            Camera.main.gameObject.SetActive(false);
            GameObject.FindWithTag("HudCamera").AddMissingComponent<AudioListener>();
        }

        StartCoroutine(DelayedShowBarTweenToTop());
    }

    /// <summary>
    /// Waits 0.5 s, fades the arrows out while the bar fades in, then lifts the player group to y
    /// 215 and bounces the results panel up from twice the bottom bound. It then starts the shared
    /// results sequence.
    /// </summary>
    private IEnumerator DelayedShowBarTweenToTop()
    {
        yield return new WaitForSeconds(0.5f);

        singleBarSp.gameObject.SetActive(true);

        float animTime = ANIMATION_TIME * timeScale;

        HOTween.To(leftArrowSp, animTime, new TweenParms().Prop("alpha", 0f).OnComplete(delegate
        {
            leftArrowSp.gameObject.SetActive(false);
        }));
        HOTween.To(rightArrowSp, animTime, new TweenParms().Prop("alpha", 0f).OnComplete(delegate
        {
            rightArrowSp.gameObject.SetActive(false);
        }));
        HOTween.From(singleBarSp, animTime, new TweenParms().Prop("alpha", 0f));

        // animTime is computed again after the wait, so a skip during the wait shortens the next
        // tween.
        yield return new WaitForSeconds(animTime);

        resultsGrp.SetActive(true);

        PlayAudio(movementClip);

        animTime = ANIMATION_TIME * timeScale;
        HOTween.To(singleGrp.transform, animTime, new TweenParms().Prop("localPosition", new Vector3(0f, 215f, 0f)).Ease(EaseType.EaseOutBounce));

        HOTween.To(singleWinLbl, animTime, new TweenParms().Prop("alpha", 0f).OnComplete(delegate
        {
            singleWinLbl.gameObject.SetActive(false);
        }));
        HOTween.From(resultsGrp.transform, animTime, new TweenParms().Prop("localPosition", new Vector3(0f, SCREEN_BOTTOM + SCREEN_BOTTOM, 0f)).Ease(EaseType.EaseOutBounce));

        yield return new WaitForSeconds(animTime);

        StartCoroutine(DelayedShowResults());
    }
    #endregion

    #region Normal
    /// <summary>
    /// Entry point for the forced versus screen, which uses the fixed stats and the given result.
    /// </summary>
    public void ForceNormalEndGame(bool _playerWins)
    {
        StartNormalEndGame(_playerWins, true);
    }

    /// <summary>
    /// Versus intro. It colours both sides as winner or loser, slides the player in from the right
    /// and the enemy in from the left, and starts the flame in ShowFlame.
    /// </summary>
    public void StartNormalEndGame(bool _playerWins, bool _isHacked = false)
    {
        isHacked = _isHacked;
        playerWins = _playerWins;
        Setup(false);

        backgroundSp.gameObject.SetActive(true);
        upperGrp.SetActive(true);

        SetWinnerLoser(playerNameLbl, playerResultLbl, playerArrowSp, playerWins);
        SetWinnerLoser(enemyNameLbl, enemyResultLbl, enemyArrowSp, !playerWins);

        // halfTweenToCenterAnimTime stays unscaled because ShowFlame multiplies its delay by
        // timeScale. With timeScale 1 the flame starts at 0.6 + 0.2 = 0.8 s.
        float tweenToCenterAnimTime = 1f;
        float halfTweenToCenterAnimTime = tweenToCenterAnimTime * 0.6f;
        tweenToCenterAnimTime *= timeScale;
        float halfTweenTime = tweenToCenterAnimTime * 0.5f;

        PlayAudio(movementClip);
        HOTween.From(backgroundSp, halfTweenTime, new TweenParms().Prop("alpha", 0f));
        HOTween.From(playerGrp.transform, tweenToCenterAnimTime, new TweenParms().Prop("localPosition", new Vector3(SCREEN_RIGHT, 0f, 0f)).Ease(EaseType.EaseOutQuart));
        HOTween.From(enemyGrp.transform, tweenToCenterAnimTime, new TweenParms().Prop("localPosition", new Vector3(SCREEN_LEFT, 0f, 0f)).Ease(EaseType.EaseOutQuart));

        StartCoroutine(ShowFlame(halfTweenToCenterAnimTime + 0.2f));
    }

    /// <summary>
    /// Hides the versus texture, waits, then plays a 0.7 s alpha-cut animation on it that calls
    /// TweenUpperToTop when done. It also spawns the flame under the texture and hides the race
    /// scene so only the HUD camera renders.
    /// </summary>
    private IEnumerator ShowFlame(float _delay)
    {
        vsTex.gameObject.SetActive(false);

        yield return new WaitForSeconds(_delay * timeScale);

        vsTex.gameObject.SetActive(true);

        AlphaCutAnimation anim = vsTex.GetComponent<AlphaCutAnimation>();
        anim.Setup(0.7f * timeScale, vsTex.material, TweenUpperToTop);
        anim.enabled = true;

        // The spawned flame replaces the prefab reference in this field.
        flameParticles = Instantiate(flameParticles) as GameObject;
        flameParticles.transform.parent = vsTex.transform;

        GameMode.Instance.PlayerVehicle.gameObject.SetActive(false);
        // The enemy car is hidden only when initialized, the same test AddCarClips uses.
        if (GameMode.Instance.EnemyVehicle.IsInitialized())
        {
            GameMode.Instance.EnemyVehicle.gameObject.SetActive(false);
        }
        GameMode.Instance.gameObject.SetActive(false);

        Camera.main.enabled = false;

        PlayAudio(initialCrashClip);
    }

    /// <summary>
    /// Swaps the animated versus texture for the static versus sprite before the layout moves.
    /// </summary>
    private void TweenUpperToTop()
    {
        if (!isHacked && Application.isEditor && System.Environment.UserName != "DeveloperOne" && System.Environment.UserName != "DeveloperTwo")
        {
            GameObject.FindWithTag("HudCamera").AddMissingComponent<AudioListener>();
        }

        vsTex.gameObject.SetActive(false);
        vsSp.gameObject.SetActive(true);

        StartCoroutine(DelayedTweenUpperToTop());
    }

    /// <summary>
    /// After 0.5 s, lifts the upper group to y 245 and bounces the bar and results up from twice
    /// and 2.4 times the bottom bound. The results panel starts further down, so it trails the bar.
    /// </summary>
    private IEnumerator DelayedTweenUpperToTop()
    {
        yield return new WaitForSeconds(0.5f);

        barGrp.SetActive(true);
        resultsGrp.SetActive(true);

        float animTime = ANIMATION_TIME * timeScale;
        float doubleBottom = SCREEN_BOTTOM + SCREEN_BOTTOM;

        PlayAudio(movementClip);
        #region Upper Part
        #region Top Stuff
        HOTween.To(upperGrp.transform, animTime, new TweenParms().Prop("localPosition", new Vector3(0f, 245f, 0f)).Ease(EaseType.EaseOutBounce));
        HOTween.From(barGrp.transform, animTime, new TweenParms().Prop("localPosition", new Vector3(0f, doubleBottom, 0f)).Ease(EaseType.EaseOutBounce));
        HOTween.From(resultsGrp.transform, animTime, new TweenParms().Prop("localPosition", new Vector3(0f, doubleBottom * 1.2f, 0f)).Ease(EaseType.EaseOutBounce));

        yield return new WaitForSeconds(animTime);
        #endregion

        StartCoroutine(DelayedShowResults());
        #endregion
    }

    /// <summary>
    /// Shared scoring step. It builds the stat rows, drops those with no quality, applies rewards
    /// for the summed score, and animates the rows in. It then counts each score into the total,
    /// moves the total up and opens the video reward popup. Delays are recomputed from timeScale
    /// after each wait, so a skip collapses the rest.
    /// </summary>
    private IEnumerator DelayedShowResults()
    {
        yield return new WaitForSeconds(0.25f);

        // The race-result row is worth 3500 on a win and 1500 on a loss.
        int raceScore = playerWins ? 3500 : 1500;
        totalScore = 0;

        List<EndGameStat> auxStatsArray = new List<EndGameStat>() { raceResultStat, startLineStat, chargeStat, precisionStat, remainingHealthStat, curveScoreStat };

        List<string> auxQualityArray;
        List<int> auxScoreArray;
        // Fixed data for the forced path. Two NONE entries drop two rows, leaving four whose
        // scores sum to 3500 + 50 + 350 + 610 = 4510 on a win.
        if (isHacked)
        {
            auxQualityArray = new List<string>() { PlayerActionQuality.EXCELLENT.ToString(), PlayerActionQuality.FAIL.ToString(), PlayerActionQuality.NONE.ToString(), "30%", "80%", PlayerActionQuality.NONE.ToString() };
            auxScoreArray = new List<int>() { raceScore, 50, 0, 350, 610, 0 };
        }
        else
        {
            GameMode gM = GameMode.Instance;
            auxQualityArray = new List<string>() { gM.GetRaceQuality(playerWins), gM.GetStartLineQuality(), gM.GetChargeQuality(), gM.GetAccuracyQuality(), gM.GetHealthQuality(), gM.GetCurveQuality() };
            auxScoreArray = new List<int>() { raceScore, gM.GetStartLineScore(), gM.GetChargeScore(), gM.GetAccuracyScoreValue(), gM.GetHealthScore(), gM.GetCurveScore() };
        }

        #region Optional Stats
        List<EndGameStat> statsArray = new List<EndGameStat>();
        List<string> qualityArray = new List<string>();
        List<int> scoreArray = new List<int>();
        string noneStr = PlayerActionQuality.NONE.ToString();
        // Keeps only rows whose quality is not NONE, so the three lists stay aligned and
        // totalScore sums only the kept scores.
        for (int i = 0; i < auxStatsArray.Count; i++)
        {
            if (auxQualityArray[i] != noneStr)
            {
                statsArray.Add(auxStatsArray[i]);
                qualityArray.Add(auxQualityArray[i]);
                scoreArray.Add(auxScoreArray[i]);
                totalScore += auxScoreArray[i];
            }
        }
        // Moves each kept row onto the position of the original row at its new index, so kept rows
        // fill the top slots without gaps. Going backwards reads each slot before its row is
        // moved. In the forced example the rows formerly at indices 3 and 4 move to slots 2 and 3.
        for (int i = statsArray.Count - 1; i >= 0; i--)
        {
            if (statsArray[i] != auxStatsArray[i])
            {
                statsArray[i].transform.localPosition = auxStatsArray[i].transform.localPosition;
            }
        }
        // give rewards
        GiveRaceRewards(totalScore);
        // Rewards were applied to the save game just above, before any animation plays.
        auxStatsArray = null;
        auxQualityArray = null;
        auxScoreArray = null;
        #endregion

        #region Stats Appear
        float animTime = ANIMATION_TIME * timeScale;
        float delay = DELAY_STEP_TIME * timeScale;
        float doubleDelay = delay + delay;
        float totalDelay = 0f;

        // Each row spins in from three full turns backwards on x.
        Vector3 rot = new Vector3(1080f * -1, 0f, 0f);
        #region Angle
        // Row i starts at i times 0.2 s. With four rows they start at 0, 0.2, 0.4 and 0.6 s, and
        // the wait after the loop is 0.8 + 0.1 = 0.9 s.
        for (int i = 0; i < statsArray.Count; i++)
        {
            SetStatActionQuality(statsArray[i], qualityArray[i]);

            StartCoroutine(DelayedShowStat(statsArray[i], totalDelay, animTime, rot));
            totalDelay += doubleDelay;
            animTime = ANIMATION_TIME * timeScale;
            delay = DELAY_STEP_TIME * timeScale;
            doubleDelay = delay + delay;
        }
        #endregion
        totalDelay += delay;
        yield return new WaitForSeconds(totalDelay);
        animTime = ANIMATION_TIME * timeScale;
        delay = DELAY_STEP_TIME * timeScale;
        #endregion

        // The total line sits 150 units below the last kept row and fades in, being activated when
        // its tween starts.
        totalScoreGrp.transform.localPosition = statsArray[statsArray.Count - 1].transform.localPosition + new Vector3(0f, -150f, 0f);
        HOTween.From(totalScoreGrp.GetComponent<UIWidget>(), animTime, new TweenParms().Prop("alpha", 0f).OnStart(delegate
        {
            totalScoreGrp.gameObject.SetActive(true);
        }));

        doubleDelay = delay + delay;
        #region Score
        // Scores are added 1.2 s after this point and then every 0.3 s. With four rows they land
        // at 1.2, 1.5, 1.8 and 2.1 s, and the wait is 2.4 + 0.3 = 2.7 s.
        totalDelay = doubleDelay + animTime;
        float tripleDelay = doubleDelay + delay;

        for (int i = 0; i < statsArray.Count; i++)
        {
            StartCoroutine(DelayedChangeStatValue(statsArray[i], totalDelay, scoreArray[i]));

            totalDelay += tripleDelay;
            delay = DELAY_STEP_TIME * timeScale;
            doubleDelay = delay + delay;
            tripleDelay = doubleDelay + delay;
        }
        #endregion
        totalDelay += tripleDelay;
        yield return new WaitForSeconds(totalDelay);
        animTime = ANIMATION_TIME * timeScale;
        PlayAudio(movementClip);
        #region Upper Part Going Out
        // Lifts the total to y 90 and fades the stat panel out, then waits one animation before
        // the video prompt.
        HOTween.To(totalScoreGrp.transform, animTime, new TweenParms().Prop("localPosition", new Vector3(0f, 90f, 0f)).Ease(EaseType.EaseOutBounce));
        HOTween.To(resultsGrp.GetComponent<UIWidget>(), animTime, new TweenParms().Prop("alpha", 0f).OnComplete(delegate
        {
            resultsGrp.SetActive(false);
        }));
        #endregion
        yield return new WaitForSeconds(animTime);
        counterPopup.Open(videoPopUpClose);
    }




    /// <summary>
    /// A watched video doubles the performance cash. Either way the reward sequence starts.
    /// </summary>
    void videoPopUpClose(bool videoWathed)
    {
        if (videoWathed)
        {
            multiplicator = 2;
        }
        resultsGrp.SetActive(false);
        StartCoroutine(DelayedShowRewards());
    }

    /// <summary>
    /// Works out experience, affinity and performance cash from the score, and applies the
    /// experience, affinity and race prize money to the save. Performance cash is only added later
    /// in DelayedShowRewards, after the multiplier is known.
    /// </summary>
    private void GiveRaceRewards(float _totalScore)
    {
        // For example, a score of 4510 with an xpMultiplier of 2 gives 9020 experience.
        earnedExp = Mathf.FloorToInt((float)(_totalScore * GameInitializer.Instance.GetActiveData().xpMultiplier));
        // No copilot affinity is given when the snapshot reports -1.
        earnedAffinity = oldSaveGame.GetCopilotAffinityPercent() != -1 ? GameInitializer.Instance.GetActiveData().copilotAffinityPerRace : 0;
        // One tenth of the score times moneyMultiplier, floored. A score of 4510 with a multiplier
        // of 1 gives 451.
        earnedCashByPerformance = Mathf.FloorToInt((float)(_totalScore * 0.1f * GameInitializer.Instance.GetActiveData().moneyMultiplier));

        saveGame.AddExp(earnedExp);
        saveGame.ModifyCopilotAffinity(earnedAffinity);

        coinsByScore = earnedCashByPerformance;

        // A loss keeps 75% of the race's soft prize, rounded, for example 1000 becomes 750. The
        // reduced value is written back onto the race object, so DelayedShowRewards shows the same
        // amount.
        if (lastRace != null)
        {
            if (!playerWins)
            {
                lastRace.softReward = Mathf.RoundToInt(lastRace.softReward * 0.75f);
            }

            saveGame.ModifyMoney(lastRace.softReward);
            coinsByPrize = lastRace.softReward;

            // The hard prize is paid only on a win.
            if (playerWins)
            {
                saveGame.ModifyMoney(lastRace.hardReward, false);
                hardCoinsByPrize = lastRace.hardReward;
            }
        }
    }

    /// <summary>
    /// Shows each reward window in turn: experience, affinity, performance cash, race cash, then
    /// race gold. Each window is skipped when its amount is zero or there is no race. Waits are
    /// scaled by timeScale. The footer follows.
    /// </summary>
    private IEnumerator DelayedShowRewards()
    {
        bool showExp = earnedExp > 0;
        bool showAffinity = earnedAffinity > 0;
        bool showRaceRewards = lastRace != null;
        bool showCashReward = showRaceRewards && lastRace.softReward > 0;
        bool showGoldReward = showRaceRewards && playerWins && lastRace.hardReward > 0;
        bool showPerformanceReward = earnedCashByPerformance > 0;

        // Running cash shown as the starting total of each cash window. It starts from the
        // snapshot.
        int prevCash = oldSaveGame.cash;

        // Unscaled times. Windows slide for 0.5 s, and a money window takes 0.2 + 1.0 = 1.2 s
        // before the next one.
        float defaultAnimTime = ANIMATION_TIME * 0.5f;
        float defaultDoubleAnimTime = defaultAnimTime + defaultAnimTime;
        float defaultDelay = DELAY_STEP_TIME;
        float defaultDoubleDelay = defaultDelay + defaultDelay;

        float moneyTime = defaultDoubleDelay + defaultDoubleAnimTime;

        float animTime = defaultAnimTime * timeScale;
        float delay = defaultDelay * timeScale;

        int showRewards = 0;

        #region Exp
        if (showExp)
        {
            showRewards++;
            // The bar and label start from the snapshot level and percent, and DelayedAddExp
            // advances them to the saved values.
            previousLevel = oldSaveGame.level;
            levelLbl.text = Localization.Get("_level") + " " + previousLevel;
            expBarSp.fillAmount = oldSaveGame.GetExpPercent();

            int newExp = saveGame.totalExperience - oldSaveGame.totalExperience;
            ShowRewardWindow(levelGrp, animTime);

            yield return new WaitForSeconds(animTime);

            // Half a second per bar fill. Going from level 3 to level 5 needs three fills, so 1.5
            // s.
            float expTime = (saveGame.level - previousLevel + 1) * defaultAnimTime;
           
            StartCoroutine(DelayedAddExp(expBarSp, addExpLbl, defaultDelay, expTime, newExp, saveGame.GetExpPercent()));
            yield return new WaitForSeconds((defaultDoubleDelay + expTime) * timeScale);
        }
        #endregion
        animTime = defaultAnimTime * timeScale;
        delay = defaultDelay * timeScale;
        #region Affinity
        if (showAffinity)
        {
            showRewards++;
            affinityBarSp.fillAmount = oldSaveGame.GetCopilotAffinityPercent();

            int newAffinity = saveGame.GetCopilotAffinity() - oldSaveGame.GetCopilotAffinity();
            ShowRewardWindow(affinityGrp, animTime);

            yield return new WaitForSeconds(animTime);

            StartCoroutine(DelayedAddAffinity(affinityBarSp, addAffinityLbl, defaultDelay, defaultAnimTime, newAffinity, saveGame.GetCopilotAffinityPercent()));
            yield return new WaitForSeconds((defaultDoubleDelay + defaultAnimTime) * timeScale);
        }
        #endregion
        #region Performance
        if (showPerformanceReward)
        {
            showRewards++;
            // The multiplier is applied and the cash added to the save here, after the video
            // choice. With the 451 example and a watched video, 902 is added.
            earnedCashByPerformance *= multiplicator;
            saveGame.ModifyMoney(earnedCashByPerformance);
            StartCoroutine(DoRewardTween("Performance", true, "_performance", defaultAnimTime, defaultDelay, prevCash, earnedCashByPerformance, multiplicator == 2));
            yield return new WaitForSeconds(moneyTime * timeScale);
            // The next cash window then starts from the total after performance cash.
            prevCash += earnedCashByPerformance;
        }
        #endregion
        #region Race Cash
        if (showCashReward)
        {
            showRewards++;

            // The fourth window shifts the grid by one cell and pivots it right, then waits a
            // frame for the reposition. Only the race cash or race gold window can be fourth.
            if (showRewards == 4)
            {
                rewardsParentGrid.transform.localPosition = new Vector3(rewardsParentGrid.cellWidth, 0f, 0f);
                rewardsParentGrid.pivot = UIWidget.Pivot.Right;
                rewardsParentGrid.Reposition();
                yield return new WaitForEndOfFrame(); //Wait a frame to reposition the grid
            }

            StartCoroutine(DoRewardTween("Race Cash", true, "_raceReward", defaultAnimTime, defaultDelay, prevCash, lastRace.softReward));
            yield return new WaitForSeconds(moneyTime * timeScale);
        }
        #endregion
        #region Race Gold
        if (showGoldReward)
        {
            showRewards++;

            if (showRewards == 4)
            {
                rewardsParentGrid.transform.localPosition = new Vector3(rewardsParentGrid.cellWidth, 0f, 0f);
                rewardsParentGrid.pivot = UIWidget.Pivot.Right;
                rewardsParentGrid.Reposition();
                yield return new WaitForEndOfFrame(); //Wait a frame to reposition the grid
            }

            // Gold starts from the snapshot gold, since only this window shows gold.
            StartCoroutine(DoRewardTween("Race Gold", false, "_raceReward", defaultAnimTime, defaultDelay, oldSaveGame.gold, lastRace.hardReward));
            yield return new WaitForSeconds(moneyTime * timeScale);
        }
        #endregion
        // From here on, a shop request from the fuel popup opens the shop.
        fuelPopup.showShopSinceMoneyIsntEnough += ShowShopIfNotFuel;
        StartCoroutine(DelayedShowBottom());
    }



    /// <summary>
    /// Spawns a reward window, marks performance windows with a green or red x2 label depending on
    /// the video, slides the window in, then counts its money up.
    /// </summary>
    private IEnumerator DoRewardTween(string _rewardName, bool _isCash, string _windowName, float _animTime, float _delay, int _prevMoney, int _addMoney, bool videoMulti = false)
    {
        float animTime = _animTime * timeScale;
        // The window is created under the grid's parent. ShowRewardWindow then moves it into the
        // grid.
        GameObject reward = NGUITools.AddChild(rewardsParentGrid.transform.parent.gameObject, rewardGrp);
        rewardsParentGrid.Reposition();
        reward.name = _rewardName + " " + reward.name;
        EndGameRewardWindow window = reward.GetComponent<EndGameRewardWindow>();
        window.Setup(_isCash, _windowName);
        window.totalMoneyLbl.text = _prevMoney.ToString("n0");
        if (videoMulti)
        {
            FindInAllChildren(reward.transform, "x2Icon", Color.green, "Video Bonus Applied (x2)");
            window.earnedMoneyLbl.color = Color.green;
        }
        else if (_windowName == "_performance")
        {
            FindInAllChildren(reward.transform, "x2Icon", Color.red, "Video Bonus NOT Applied (x2)");
        }

        ShowRewardWindow(reward, animTime);

        yield return new WaitForSeconds(animTime);

        StartCoroutine(DelayedAddMoney(window.totalMoneyLbl, window.earnedMoneyLbl, _delay * timeScale, _animTime * timeScale, _addMoney, _prevMoney));
    }

    /// <summary>
    /// Searches depth first for a child with the given name. At each level, a direct match is
    /// activated and recoloured and that branch stops, while a level without a match recurses into
    /// every child.
    /// </summary>
    private void FindInAllChildren(Transform t, string name, Color color, string text)
    {
        Transform x2Icon = t.FindChild(name);
        if (x2Icon != null)
        {
            x2Icon.gameObject.SetActive(true);
            UILabel label = x2Icon.GetComponent<UILabel>();
            label.color = color;
            label.text = text;
        }
        else
        {
            for (int i = 0; i < t.childCount; i++)
            {
                FindInAllChildren(t.GetChild(i), name, color, text);
            }

        }
    }

    /// <summary>
    /// Slides in the footer: share on a win, retry on a loss. The retry group shown depends on the
    /// fuel left. The bottom tween's completion calls TweenFinish.
    /// </summary>
    private IEnumerator DelayedShowBottom()
    {
        yield return new WaitForSeconds(ANIMATION_TIME * 0.2f * timeScale);

        lineSeparatorSp.gameObject.SetActive(true);
        bottomGrp.SetActive(true);

        shareFbBtn.SetActive(playerWins);
        retryBtn.SetActive(!playerWins);

        if (!playerWins)
        {
            retryOkGrp.SetActive(isFuelEnough);
            retryNoFuelGrp.SetActive(!isFuelEnough);
        }

        float animTime = ANIMATION_TIME * timeScale;

        PlayAudio(movementClip);
        HOTween.From(lineSeparatorSp, animTime, new TweenParms().Prop("width", 0));
        HOTween.From(bottomGrp.transform, animTime, new TweenParms().Prop("localPosition", bottomGrp.transform.localPosition + new Vector3(0f, SCREEN_BOTTOM, 0f)).Ease(EaseType.EaseOutBack).OnComplete(TweenFinish));

        // After a skip, TweenFinish runs at once. Its canSkip guard ignores the second call when
        // the tween completes later.
        if (timeScale != 1f)
        {
            TweenFinish();
        }
    }

    /// <summary>
    /// Fades out the total and rewards, pops in the closed chest after 0.5 s, spins the two flares
    /// forever in opposite directions (5 s and 3 s per turn), and makes the chest clickable once
    /// the pop-in ends.
    /// </summary>
    private IEnumerator ShowChest(float _delay)
    {
        yield return new WaitForSeconds(_delay);

        chestRewardLbl.gameObject.SetActive(true);
        chestCloseTex.gameObject.SetActive(true);

        float delay = DELAY_STEP_TIME * 5f * timeScale;
        float time = ANIMATION_TIME * 0.5f * timeScale;

        #region Animate Normal content
        HOTween.To(totalScoreGrp.GetComponent<UIWidget>(), time, new TweenParms().Prop("alpha", 0f).OnComplete(delegate
        {
            totalScoreGrp.SetActive(false);
        }));
        HOTween.To(rewardsParentGrid.GetComponent<UIWidget>(), time, new TweenParms().Prop("alpha", 0f).OnComplete(delegate
        {
            rewardsParentGrid.gameObject.SetActive(false);
        }));
        #endregion

        HOTween.From(chestRewardLbl, time, new TweenParms().Delay(delay).Prop("alpha", 0f));
        HOTween.From(chestCloseTex.transform, time, new TweenParms().Delay(delay).Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutBack));
        HOTween.From(chestCloseTex, time, new TweenParms().Delay(delay).Prop("alpha", 0f).Ease(EaseType.EaseOutBack));

        HOTween.To(closedFlare1Tex.transform, 5, new TweenParms().Prop("localEulerAngles", new Vector3(0, 0, 360)).Ease(EaseType.Linear).Loops(-1, LoopType.Restart));
        HOTween.To(closedFlare2Tex.transform, 3, new TweenParms().Prop("localEulerAngles", new Vector3(0, 0, -360)).Ease(EaseType.Linear).Loops(-1, LoopType.Restart));

        PlayAudio(showChestClip);
        yield return new WaitForSeconds(time);

        chestCloseTex.collider.enabled = true;
        UIEventListener.Get(chestCloseTex.gameObject).onClick += HandleOnChestClick;
    }

    /// <summary>
    /// Disables and unsubscribes the chest so it opens only once. It then cross-fades to the open
    /// chest, stops the flare loops when the fade ends, and opens the reward popup 0.75 s in.
    /// </summary>
    private void HandleOnChestClick(GameObject _target)
    {
        chestCloseTex.collider.enabled = false;

        UIEventListener.Get(chestCloseTex.gameObject).onClick -= HandleOnChestClick;

        PlayAudio(openChestClip);

        // Particles are placed at the open chest's world position with z set to -5.
        ParticleSystemManager.Instance.Play(particleChest, new Vector3(chestOpenTex.transform.position.x, chestOpenTex.transform.position.y, -5), true);

        chestOpenTex.gameObject.SetActive(true);

        float animTime = ANIMATION_TIME;
        HOTween.To(chestCloseTex, animTime, new TweenParms().Prop("alpha", 0f).OnComplete(delegate
        {
            HOTween.Kill(closedFlare1Tex.transform);
            HOTween.Kill(closedFlare2Tex.transform);
            chestCloseTex.gameObject.SetActive(false);
        }));

        HOTween.From(chestOpenTex, animTime, new TweenParms().Prop("alpha", 0f));
        HOTween.From(openFlareTex.transform, animTime, new TweenParms().Delay(animTime * 0.25f).Prop("localScale", Vector3.zero));

        StartCoroutine(GivePresent(animTime * 0.75f));
    }

    private IEnumerator GivePresent(float _delay)
    {
        yield return new WaitForSeconds(_delay);

        PlayAudio(chestRewardClip);

        // The popup gets the reward's index in the manager's list, which is -1 if it is not there.
        ShowChestPopup(rewardsManager.chestRewards.IndexOf(chestReward));
    }

    /// <summary>
    /// Ends the animation phase. It clears the skip state so sound plays again, then either shows a
    /// chest on a win or goes straight to EndGameFinal.
    /// </summary>
    private void TweenFinish()
    {
        // After a skip the bottom tween also completes on a later frame; the finish runs once.
        if (!canSkip)
        {
            return;
        }

        skipAnimation = false;
        canSkip = false;
        timeScale = 1f;

        PlayAudio(finalCongratsClip);

        if (playerWins)
        {
            // A null chest on a win goes straight to the final step, the same as a loss.
            chestReward = rewardsManager.RandomChest();
            if (chestReward != null)
            {
                GameObject.FindWithTag("HudCamera").GetComponent<CameraFade>().ScreenFlash(Color.white, 0.1f, 0.05f, 0.6f);

                StartCoroutine(ShowChest(0.1f));
                return;
            }
        }

        EndGameFinal();
    }

    /// <summary>
    /// Runs once. It subscribes to fuel changes, shows the level-up popup if the level changed, and
    /// enables the buttons. Outside the forced path it then sends one tracking event with the
    /// reward differences and race statistics.
    /// </summary>
    private void EndGameFinal()
    {
        if (endFinalOnce)
        {
            return;
        }

        saveGame.onFuelChange += OnFuelChange;

        // Level Up
        if (saveGame.level != oldSaveGame.level)
        {
            // The level-up event is sent before the popup opens.
            new EventTracker.LevelUpEvent(saveGame.level);
            ShowLevelUpPopup();
        }

        endFinalOnce = true;
        #region Buttons
        fuelBtn.collider.enabled = true;
        shareFbBtn.collider.enabled = true;
        retryBtn.collider.enabled = true;
        nextBtn.collider.enabled = true;
        #endregion

        if (isHacked)
        {
            return;
        }

        // Differences from the snapshot include performance cash, race prize and gold.
        int addedCash = saveGame.cash - oldSaveGame.cash;
        int addedGold = saveGame.gold - oldSaveGame.gold;

        float timeRacing = GameMode.Instance.raceEndState.RaceTime;
        float playerHealth = GameMode.Instance.PlayerVehicle.LifeModule.GetPercentage();
        // Enemy health is 0 when there is no initialized enemy car.
        float enemyHealth = GameMode.Instance.EnemyVehicle.IsInitialized()
                            ? GameMode.Instance.EnemyVehicle.LifeModule.GetPercentage()
                            : 0f;

        float playerPriAttDmg = GameMode.Instance.PrimaryDamageDoneAtTier1();
        float playerPriAttAcc = GameMode.Instance.GetPlayerPrimaryAccuaracy();
        float playerPrAttUse = GameMode.Instance.PrimaryWeaponUsage();
        float playerSecAttDmg = GameMode.Instance.SecondaryDamageDoneAtTier1();
        float playerSeAttAcc = GameMode.Instance.GetPlayerSecondaryAccuaracy();
        float playerSecAttUse = GameMode.Instance.SecondaryWeaponUsage();

        float playerCoPriAttDmg = GameMode.Instance.CopilotPrimaryDamageDoneAtTier1();
        float playerCoPriAttAcc = GameMode.Instance.GetPlayerCopilotPrimaryAccuaracy();
        float playerCoPrAttUse = GameMode.Instance.CopilotPrimaryWeaponUsage();
        float playerCoSecAttDmg = GameMode.Instance.CopilotSecondaryDamageDoneAtTier1();
        float playerCoSeAttAcc = GameMode.Instance.GetPlayerCopilotSecondaryAccuaracy();
        float playerCoSecAttUse = GameMode.Instance.CopilotSecondaryWeaponUsage();

        float damageTakenPrimaryAttacking = GameMode.Instance.PrimaryDamageReceived();
        float damageTakenSecondaryAttacking = GameMode.Instance.SecondaryDamageReceived();
        float damageDoneCharging = GameMode.Instance.DamageDoneCharging();
        float damageTakenCharging = GameMode.Instance.DamageReceivedCharging();

        int playWSwitches = ((PlayerVehicle)GameMode.Instance.PlayerVehicle).WeaponSwitches;
        // "None" when no power-up was available this race.
        string powerUpThisRace = "None";
        if (GameMode.Instance.AvailablePowerUp != null)
        {
            powerUpThisRace = GameMode.Instance.AvailablePowerUp.nameKey;
        }
        string gameModeLost = GameMode.Instance.LatestGameModeBeforeEnd.GetType().ToString();

        bool winRace = playerWins;

        float timeDef = GameMode.Instance.defenseState.TimeDefending;
        float timeAtt = GameMode.Instance.attackingState.TimeAttacking;
        float timeCha = GameMode.Instance.chargingState.TimeCharging;
        float timeCurve = GameMode.Instance.curveState.TimeInCurve;

        string countDownResult = GameMode.Instance.countdownState.ActionQuality.ToString();

        new EventTracker.EndRaceTrackingInfo(CampaignManager.LatestPlayedRace,
                                             chestReward,
                                             totalScore, addedCash, addedGold, coinsByScore, coinsByPrize, hardCoinsByPrize,
                                             timeRacing, playerHealth, enemyHealth,
                                             playerPriAttDmg, playerPriAttAcc, playerPrAttUse,
                                             playerSecAttDmg, playerSeAttAcc, playerSecAttUse,
                                             playerCoPriAttDmg, playerCoPriAttAcc, playerCoPrAttUse,
                                             playerCoSecAttDmg, playerCoSeAttAcc, playerCoSecAttUse,
                                             damageTakenPrimaryAttacking,
                                             damageTakenSecondaryAttacking, damageDoneCharging, damageTakenCharging,
                                             playWSwitches, powerUpThisRace, gameModeLost, winRace, timeDef, timeAtt, timeCha,
                                             timeCurve, countDownResult);
    }

    /// <summary>
    /// Keeps the retry groups in step with fuel bought after the screen finished.
    /// </summary>
    private void OnFuelChange(int _totalFuel, bool _isEmpty, bool _isFull)
    {
        retryOkGrp.SetActive(isFuelEnough);
        retryNoFuelGrp.SetActive(!isFuelEnough);
    }
    #endregion
    #endregion

    #region Public functions
    /// <summary>
    /// Winner rows get green and the _WIN text, loser rows red and _LOSE, applied to the name,
    /// result label and arrow.
    /// </summary>
    private void SetWinnerLoser(UILabel _nameLbl, UILabel _resultLbl, UISprite _arrow, bool _wins)
    {
        Color auxCol = greenCol;
        string tradStr = "_WIN";

        if (!_wins)
        {
            auxCol = redCol;
            tradStr = "_LOSE";
        }

        _resultLbl.text = Localization.Get(tradStr);
        _nameLbl.color = auxCol;
        _resultLbl.color = auxCol;
        _arrow.color = auxCol;
    }

    /// <summary>
    /// Maps a quality to a text key and colour: EXCELLENT to _PERFECT in green, GOOD or FAIR to
    /// _GOOD in blue, FAIL, TOO_EARLY or TOO_LATE to _BAD in red.
    /// </summary>
    private void SetStatActionQuality(EndGameStat _stat, string _quality)
    {
        string tradStr;
        Color auxCol;
        if (_quality == PlayerActionQuality.EXCELLENT.ToString())
        {
            tradStr = "_PERFECT";
            auxCol = greenCol;
        }
        else if (_quality == PlayerActionQuality.GOOD.ToString() || _quality == PlayerActionQuality.FAIR.ToString())
        {
            tradStr = "_GOOD";
            auxCol = blueCol;
        }
        else if (_quality == PlayerActionQuality.FAIL.ToString() || _quality == PlayerActionQuality.TOO_EARLY.ToString() || _quality == PlayerActionQuality.TOO_LATE.ToString())
        {
            tradStr = "_BAD";
            auxCol = redCol;
        }
        else
        {
            // Any other string, such as "30%" in the forced data, is passed to Localization as it
            // is and shown in white.
            tradStr = _quality;
            auxCol = whiteCol;
        }

        _stat.rightLbl.text = Localization.Get(tradStr);
        _stat.rightLbl.color = auxCol;
    }

    /// <summary>
    /// Activates the row after its stagger delay and spins it into place with an exponential
    /// ease-out.
    /// </summary>
    private IEnumerator DelayedShowStat(EndGameStat _stat, float _delay, float _animTime, Vector3 _rot)
    {
        yield return new WaitForSeconds(_delay);

        _stat.gameObject.SetActive(true);
        PlayAudio(labelRotationClip);
        HOTween.From(_stat.transform, _animTime, new TweenParms().Prop("localEulerAngles", _rot).Ease(EaseType.EaseOutExpo));
    }

    /// <summary>
    /// Replaces the row's quality text with its score, adds the score to the running total label,
    /// and pulses the total label 10 units taller before easing it back to the title height over
    /// 0.2 s.
    /// </summary>
    private IEnumerator DelayedChangeStatValue(EndGameStat _stat, float _delay, int _value)
    {
        yield return new WaitForSeconds(_delay);

        PlayAudio(addScoreClip);
        _stat.rightLbl.text = _value.ToString("n0");

        addingScore += _value;
        scoreAmountLbl.text = addingScore.ToString("n0");

        // Kill stops an earlier pulse before the height is raised again.
        HOTween.Kill(scoreAmountLbl);
        scoreAmountLbl.height += 10;
        HOTween.To(scoreAmountLbl, ANIMATION_TIME * 0.2f, new TweenParms().Prop("height", scoreLbl.height));
    }
    #endregion


    #region Add Rewards
    /// <summary>
    /// Parks the window twice the right bound away, then parents it into the reward grid.
    /// </summary>
    private void ShowRewardWindow(GameObject _window, float _animTime)
    {
        PlayAudio(movementClip);

        Vector3 newPos = rewardsParentGrid.transform.localPosition;
        newPos.x -= _window.GetComponent<UIWidget>().width * 1.1f;

        _window.SetActive(true);
        _window.transform.localPosition = new Vector3(SCREEN_RIGHT + SCREEN_RIGHT, 0f, 0f);
        rewardsParentGrid.AddChild(_window.transform);
    }

    /// <summary>
    /// Fills the bar once per level gained and once more to the final percent. Each fill has a
    /// travelling particle and a looping sound, and the level label goes up after each full fill.
    /// From level 3 to level 5 ending at 40%, the fills are 0 to 1 (label 4), 0 to 1 (label 5),
    /// then 0 to 0.4.
    /// </summary>
    private IEnumerator DelayedAddExp(UISprite _bar, UILabel _addedLbl, float _appearTime, float _increaseBarTime, int _addedValue, float _barProgress)
    {
        float appearTime = _appearTime * timeScale;
        // Splits the total time evenly over the fills, so each one takes the same time.
        _increaseBarTime /= saveGame.level - previousLevel + 1;

        _addedLbl.gameObject.SetActive(true);
        _addedLbl.text = "+" + _addedValue.ToString("n0");
        HOTween.From(_addedLbl, appearTime, new TweenParms().Prop("alpha", 0f));
        yield return new WaitForSeconds(appearTime);

        // The particle track is 10 units narrower than the bar sprite.
        float barWidth = _bar.width - 10;

        bool done = false;
        while (!done)
        {
            float increaseBarTime = _increaseBarTime * timeScale;
            // Fills to 1 while the saved level is still above previousLevel, otherwise to the
            // final percent.
            float goToProgress = saveGame.level == previousLevel ? _barProgress : 1f;

            // A bar left full from a previous run starts again from 0.
            if (_bar.fillAmount == 1f)
            {
                _bar.fillAmount = 0f;
            }

            // Particle x runs from the current fill to the target fill. On a 200-unit track, going
            // from 0.25 to 1 moves it from -50 to +100.
            Vector3 particlesInitialPos = new Vector3(barWidth * (_bar.fillAmount - MIDDLE_POS), 0f, 1f);
            Vector3 particlesFinalPos = new Vector3(barWidth * (goToProgress - MIDDLE_POS), 0f, 1f);

            GameObject particles = Instantiate(addExpParticles) as GameObject;
            particles.SetActive(false);
            particles.transform.parent = expBarSp.transform;
            particles.transform.localPosition = particlesInitialPos;
            particles.SetActive(true);
            particlesArray.Add(particles);

            StartCoroutine(DestroyParticles(increaseBarTime, particles));

            HOTween.To(particles.transform, increaseBarTime, new TweenParms().Prop("localPosition", particlesFinalPos).Ease(EaseType.EaseOutBounce));
            HOTween.To(_bar, increaseBarTime, new TweenParms().Prop("fillAmount", goToProgress).Ease(EaseType.EaseOutBounce));

            AudioSource audioSource = PlayAudio(increaseBarClip, true);
            yield return new WaitForSeconds(increaseBarTime);

            if (audioSource != null)
            {
                audioSource.Stop();
            }
            // Emission stops at the end of the fill. DestroyParticles removes the object 2 s
            // later.
            particles.GetComponent<ParticleSystem>().enableEmission = false;

            // previousLevel goes up one per completed fill until it matches the saved level, which
            // ends the loop.
            if (saveGame.level > previousLevel)
            {
                _bar.fillAmount = 0f;
                PlayAudio(levelUpClip);
                previousLevel++;
                levelLbl.text = Localization.Get("_level") + " " + previousLevel;
            }
            else
            {
                done = true;
            }
        }
    }

    /// <summary>
    /// Affinity gets a single fill with no level loop, unlike DelayedAddExp.
    /// </summary>
    private IEnumerator DelayedAddAffinity(UISprite _bar, UILabel _addedLbl, float _appearTime, float _increaseBarTime, int _addedValue, float _barProgress)
    {
        float appearTime = _appearTime * timeScale;
        _addedLbl.gameObject.SetActive(true);

        // The bar fill only animates when the affinity is full. Otherwise only the "+value" label
        // is shown and the coroutine ends.
        bool isAffinityFull = _barProgress >= 1f;
        _addedLbl.text = isAffinityFull ? Localization.Get("_COMPLETE") : "+" + _addedValue.ToString("n0");
        HOTween.From(_addedLbl, appearTime, new TweenParms().Prop("alpha", 0f));

        if (!isAffinityFull)
        {
            yield break;
        }

        yield return new WaitForSeconds(appearTime);

        float increaseBarTime = _increaseBarTime * timeScale;

        AudioSource audioSource = PlayAudio(increaseBarClip, true);

        HOTween.To(_bar, increaseBarTime, new TweenParms().Prop("fillAmount", _barProgress).Ease(EaseType.EaseOutBounce));
        yield return new WaitForSeconds(increaseBarTime);

        if (audioSource != null)
        {
            audioSource.Stop();
        }
    }

    /// <summary>
    /// Shows the old total and the added amount, fades the amount in, then sets the total to their
    /// sum. For example, 1200 plus 451 gives "1,651", with a height bounce from 10 units taller.
    /// </summary>
    private IEnumerator DelayedAddMoney(UILabel _moneyLbl, UILabel _addedLbl, float _appearTime, float _increaseTime, int _addedMoney, int _totalMoney)
    {
        _addedLbl.gameObject.SetActive(true);
        
        _moneyLbl.text = _totalMoney.ToString("n0");
        _addedLbl.text = "+" + _addedMoney.ToString("n0");

        HOTween.From(_addedLbl, _appearTime, new TweenParms().Prop("alpha", 0f));
        yield return new WaitForSeconds(_appearTime);

        PlayAudio(addMoneyClip);
        _moneyLbl.text = (_totalMoney + _addedMoney).ToString("n0");
        HOTween.From(_moneyLbl, _increaseTime, new TweenParms().Prop("height", _moneyLbl.height + 10).Ease(EaseType.EaseOutBounce));
    }

    /// <summary>
    /// Waits 2 s past the fill so emitted particles can fade, then kills the tweens, removes the
    /// object from the list and destroys it.
    /// </summary>
    private IEnumerator DestroyParticles(float _delay, GameObject _particles)
    {
        yield return new WaitForSeconds(_delay + 2f);
        HOTween.Kill(_particles.transform);
        particlesArray.Remove(_particles);
        DestroyImmediate(_particles);
    }
    #endregion  
    /// <summary>
    /// Plays a clip after a delay, still through PlayAudio, so a skip mutes it.
    /// </summary>
    private IEnumerator DelayedPlaySound(float _delay, AudioClip _clip)
    {
        yield return new WaitForSeconds(_delay);
        PlayAudio(_clip);
    }



}
