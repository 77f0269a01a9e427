/*
 * Runs one race as a finite state machine, as a scene-wide singleton. Awake sets up sound, the
 * scene's controllers and the score entries. Initialize then takes the two vehicles and an
 * optional path definition, subscribes to their lap and life events, and registers ten nested
 * state objects with an FSM. The nested states reach the shared race data through myOwner
 * (vehicles, camera and distance controllers, score system, power-up) and mark themselves played,
 * so the scoring methods average only the phases that actually ran. Lap events route each car to
 * its next circuit and keep the two cars apart when they share one, while the life-change handlers
 * tally damage by type. Pause, resume, reset and quit manage Time.timeScale, audio and scene
 * loading, and RaceEndState turns the tallies into save-game totals, a campaign result and a
 * leaderboard post.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;
using UnityEngine.SocialPlatforms;

// Clase principal que controla el juego, utiliza el patrón FSM con estados que tiene componentes anidados
public class GameMode : MonoBehaviour
{
    // El GameMode está formado por estados
    public GameModeTypes[] gameModesSequence;
    /// <summary>
    /// Circuits handed to the player car's AI in order, one each time it reaches the end of a path,
    /// tracked by playerTrackIndex; once the index reaches the array length the circuit's
    /// PathSelector chooses instead. Initialize replaces this array with the path definition's
    /// player paths when one is passed.
    /// </summary>
    public Circuit[] playerCircuits;
    /// <summary>
    /// The same scheme for the enemy car, indexed by enemyTrackIndex.
    /// </summary>
    public Circuit[] enemyCircuits;

    /// <summary>
    /// State instances serialized with the scene; Initialize registers these ten with the FSM, and
    /// each state's Init casts its owner back to this GameMode to reach the shared race data.
    /// </summary>
    public IntroState introState;
    public CountdownState countdownState;
    public AccelerationState accelerationState;
    public ChargingState chargingState;
    public RaceEndState raceEndState;
    public BulletTimeState bulletTimeState;
    public CurveState curveState;
    public DefenseState defenseState;
    public AttackingState attackingState;
    public TransitionIntroState transitionIntroState;

    /// <summary>
    /// Raised by ResumeTutorial and PauseTutorial and directly by IntroState; every raise is
    /// preceded by a null check, so having no subscriber is allowed.
    /// </summary>
    public event TutorialResume OnTutorialResume;
    public event TutorialPause OnTutorialPause;
    private CameraController cameraController;
    private DistanceController distanceController;
    private CarSpecsInitializer carSpecsInitializer;
    /// <summary>
    /// Advanced by ChangeMode for each concrete mode and wrapped to 0 when it equals
    /// gameModesCount; with a count of 3, successive calls leave it at 1, 2, 0, 1.
    /// </summary>
    private int gameModesSequenceIndex = 0;
    /// <summary>
    /// Next slot of playerCircuits to hand out; it is only ever incremented, so each scripted
    /// circuit is used once per race.
    /// </summary>
    private int playerTrackIndex = 0;
    private int enemyTrackIndex = 0;
    /// <summary>
    /// Candidate circuits that the next car to reach a path end must take. A single field serves
    /// both cars, so a circuit chosen for one car can be forced on the other. It is cleared once
    /// the arriving car is already on one of the candidates.
    /// </summary>
    private Circuit[] forcedPaths;

    // Estadísticas generales de daño que ha hecho el jugador y al que está sometido
    private float damageDoneWithPrimary = 0;
    private float damageDoneWithSecondary = 0;
    /// <summary>
    /// These damage totals add newLife minus oldLife from the life-change handlers, so life that is
    /// lost accumulates as a negative sum.
    /// </summary>
    private float damageReceivedWithPrimary = 0;
    private float damageReceivedWithSecondary = 0;
    private float damageReceivedCharging = 0;
    private float damageDoneCharging = 0;
    [Tooltip("Min time to change between Attack and Defense")]
    public float minToChangeBetweenCombatModes = 20f;

    // Serie de propiedades que irá rellenando cada estado
    public VehicleFSM PlayerVehicle { get; private set; }
    /// <summary>
    /// Can hold a vehicle that is not initialized, which marks a race without an opponent; much of
    /// this class checks EnemyVehicle.IsInitialized() before touching the enemy's modules.
    /// </summary>
    public VehicleFSM EnemyVehicle { get; private set; }
    public DRScoreSystem ScoreSystem { get; private set; }
    public DRSaveGame PreviousSaveGame { get; private set; }
    public PowerUps AvailablePowerUp { get; private set; }
    /// <summary>
    /// Filled by BulletTimeState.Enter with the state that was active before bullet time, or by
    /// RaceEndState.Enter with the previous state if it is still null by then.
    /// </summary>
    public FSM.FSMState LatestGameModeBeforeEnd { get; private set; }
    public FSM Fsm { get; private set; }
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; CleanCamera also reaches this object through it.
    /// </summary>
    public static GameMode Instance { get; private set; }

    private int gameModesCount = 0;
    /// <summary>
    /// Mode the player will enter when the current transition ends. TransitionIntroState.Enter
    /// writes it from its trigger, ChangeMode clears it to NONE, and path routing reads it while
    /// the FSM reports no mode.
    /// </summary>
    private GameModeTypes gameModeAfterTransition = GameModeTypes.NONE;
    /// <summary>
    /// The enemy's mode exists only as this stored value: ChangeModeForEnemy writes it, and
    /// GetCurrentGameMode and GetModeAfterTransition return it for Enemy-tagged targets.
    /// </summary>
    private GameModeTypes enemyGameMode = GameModeTypes.NONE;
    /// <summary>
    /// Lateral offset given to both cars when they share a circuit during a charge, in place of the
    /// circuit's fixedOffset.
    /// </summary>
    private static readonly float CHARGE_FIXED_OFFSET = 2.7f;
    /// <summary>
    /// Time scale saved by PauseGame and restored by ResumeGame.
    /// </summary>
    private float previousTimeScale;
    /// <summary>
    /// Physics step captured in Start; ChargingState, BulletTimeState and OnDestroy write it back.
    /// </summary>
    private float originalFixedDeltaTime;
    /// <summary>
    /// Level time at which AccelerationState begins. RaceEndState subtracts it to get RaceTime, and
    /// EnablePowerUp subtracts it to get the tracked usage time.
    /// </summary>
    private float raceStartTime;

    /// <summary>
    /// Set by EnablePowerUp; if it is still false at race end, RaceEndState tracks the power-up as
    /// unused.
    /// </summary>
    private bool powerUpUsed;

    /// <summary>
    /// Runs before any Start. It publishes the singleton, readies Blackboard and audio from the
    /// saved sound and music flags, looks up the scene's camera, distance and car-spec components,
    /// and registers the score entries that the states later increase.
    /// </summary>
    private void Awake()
    {
        // Singleton step 1, set the instance of the game mode with the current object
        Instance = this;
        // Blackboard is initialized before its saveGame flags are read on the next lines.
        Blackboard.Instance.Initialize();
        SoundManager.Instance.PrepareAudioSources();
        Blackboard.Instance.SetSound(Blackboard.saveGame.sound, true);
        Blackboard.Instance.SetMusic(Blackboard.saveGame.music, true);

        // Obtenemos los esquemas necesarios de la escena
        cameraController = FindObjectOfType<CameraController>();
        // FindObjectOfType returns null when no such component exists. Only the camera controller
        // is checked below, although the states and the tier-1 damage methods use all three.
        distanceController = FindObjectOfType<DistanceController>();
        carSpecsInitializer = FindObjectOfType<CarSpecsInitializer>();

        if (cameraController == null)
        {
            Debug.LogError("[ERROR] Couln't find Camera Controller");
        }

        // Caps rendering at 60 frames per second. The time scale starts from the Blackboard
        // default because pausing and slow motion change it during play.
        Application.targetFrameRate = 60;
        Time.timeScale = Blackboard.Instance.defaultTimeScale;

        // Creamos todos aquellos elementos que nos hagan falta para poder incializar el juego antes de que entre en funcionamiento
        ScoreSystem = GetComponent<DRScoreSystem>();

        // Each score type starts at 0 with the same unit measure. CountdownState adds to EXIT,
        // ChargingState to CHARGE and CHARGE_MAX, and CurveState to CURVE and CURVE_MAX.
        DRScore exitScore = new DRScore(ScoreTypes.EXIT, BravoScore<ScoreTypes>.MeasureTypeEnum.UNIT, 0, true);
        DRScore chargeScore = new DRScore(ScoreTypes.CHARGE, BravoScore<ScoreTypes>.MeasureTypeEnum.UNIT, 0, true);
        DRScore maxChargeScore = new DRScore(ScoreTypes.CHARGE_MAX, BravoScore<ScoreTypes>.MeasureTypeEnum.UNIT, 0, true);
        DRScore normalDamageScore = new DRScore(ScoreTypes.NORMAL_DAMAGE, BravoScore<ScoreTypes>.MeasureTypeEnum.UNIT, 0, true);
        DRScore heavyDamageScore = new DRScore(ScoreTypes.HEAVY_DAMAGE, BravoScore<ScoreTypes>.MeasureTypeEnum.UNIT, 0, true);
        DRScore criticalDamageScore = new DRScore(ScoreTypes.CRITICAL_DAMAGE, BravoScore<ScoreTypes>.MeasureTypeEnum.UNIT, 0, true);
        DRScore curveScore = new DRScore(ScoreTypes.CURVE, BravoScore<ScoreTypes>.MeasureTypeEnum.UNIT, 0, true);
        DRScore maxCurveScore = new DRScore(ScoreTypes.CURVE_MAX, BravoScore<ScoreTypes>.MeasureTypeEnum.UNIT, 0, true);

        // The two max entries hold the denominators for the charge and curve normalizations, and
        // are marked not available to the score system's calculate-all.
        maxChargeScore.availableToCalculateAll = false;
        maxCurveScore.availableToCalculateAll = false;

        // Registration here comes before Initialize and before any state runs; every state
        // increases and reads these entries by score type.
        ScoreSystem.RegisterScore(exitScore,
                                  chargeScore,
                                  maxChargeScore,
                                  normalDamageScore,
                                  heavyDamageScore,
                                  criticalDamageScore,
                                  curveScore,
                                  maxCurveScore);
    }

    /// <summary>
    /// Stops the music, snapshots the save game, stores the physics step and prepares an
    /// interstitial ad.
    /// </summary>
    private void Start()
    {
        MusicManager.Instance.Stop();
        // Recopilamos el anterior estado del DRSaveGame
        string encodedSaveGame = JsonMapper.ToJson(SaveGame<DRSaveGame>.LoadedSaveGame);
        // Serializing and parsing the loaded save game produces a separate object.
        // PreviousSaveGame therefore keeps the values from before this race, while RaceEndState
        // and ResetGame modify LoadedSaveGame.
        PreviousSaveGame = JsonMapper.ToObject<DRSaveGame>(encodedSaveGame);

        // Taken before any state changes the physics step, so every later restore returns to this
        // value.
        originalFixedDeltaTime = Time.fixedDeltaTime;
        AdManager.Instance.CacheIntersitial();
        // Constructing the tracker object is the whole call; the instance is not kept.
        EventTracker.GameStarted eventTracker = new EventTracker.GameStarted();
    }

    private void OnDestroy()
    {
        // Clearing the singleton stops code from reaching a destroyed GameMode through Instance.
        // The physics step also returns to its Start value, even if a state that changed it was
        // active.
        Instance = null;
        Time.fixedDeltaTime = originalFixedDeltaTime;
    }

    // Maneja la pausa y el resume que necesite el tutorial
    private void Update()
    {
        // Reads the tutorial stage every frame; while any explanation stage is showing, pause
        // input is ignored and the tutorial keeps control of pausing.
        TutorialManager.Stages currentStage = TutorialManager.Instance.activeStage;
        bool isCurrentStageTutorial = (currentStage == TutorialManager.Stages.CHARGE_EXPLANATION ||
                                       currentStage == TutorialManager.Stages.COMBAT_EXPLANATION ||
                                       currentStage == TutorialManager.Stages.CURVE_EXPLANATION ||
                                       currentStage == TutorialManager.Stages.DEFESE_EXPLANATION ||
                                       currentStage == TutorialManager.Stages.POWERUP_EXPLANATION ||
                                       currentStage == TutorialManager.Stages.SECONDARY_EXPLANATION ||
                                       currentStage == TutorialManager.Stages.SECONDARY_EXPLANATION ||
                                       currentStage == TutorialManager.Stages.SECONDARY_EXPLANATION2 ||
                                       currentStage == TutorialManager.Stages.START_EXPLANATION);
        // Controlamos que sólo funcione si no estamos en el tutorial
        if (!isCurrentStageTutorial)
        {
            // Receta exclusiva para el EX2, para pausar y despausar con el boton de pausa
            if (DRInput.Instance.GetTouchUp(DRButtonKey.PAUSE) || Input.GetKeyDown(KeyCode.Escape))
            {
                // Fsm is null until Initialize runs, and pausing is refused during race end and
                // bullet time.
                if (Fsm != null && Fsm.GetCurrentState() != raceEndState && Fsm.GetCurrentState() != bulletTimeState)
                {
                    PauseGame();
                }
            }
        }
    }

    /// <summary>
    /// When the application comes back from the background (_paused false) in one of the six listed
    /// states, and no TutorialWindowManager exists in the scene, the pause window opens instead of
    /// play continuing straight away.
    /// </summary>
    private void OnApplicationPause(bool _paused)
    {
        if (!_paused && Fsm != null && (Fsm.GetCurrentState() == chargingState
                                        || Fsm.GetCurrentState() == attackingState
                                        || Fsm.GetCurrentState() == defenseState
                                        || Fsm.GetCurrentState() == transitionIntroState
                                        || Fsm.GetCurrentState() == countdownState
                                        || Fsm.GetCurrentState() == curveState) && FindObjectOfType<TutorialWindowManager>() == null)
        {
            PauseGame();
        }
    }

    /// <summary>
    /// Call once after Awake with the scene's vehicles. It wires the lap and life events,
    /// optionally loads circuits from a path definition, then builds the FSM. The FSM is created
    /// last, so code that reads Fsm before this call has to handle null, as Update and
    /// OnApplicationPause do.
    /// </summary>
    public void Initialize(VehicleFSM _player, VehicleFSM _enemy, PathsCollection.PathDefinition _paths = null)
    {
        if (_player == null)
        {
            Debug.LogError("[ERROR] Player null, there msut be a player set");
        }

        PlayerVehicle = _player;
        EnemyVehicle = _enemy;

        // A path definition overrides the inspector circuit arrays and sets gameModesCount to its
        // number of mode triggers; without one, gameModesCount stays 0.
        if (_paths != null)
        {
            gameModesCount = _paths.gameModeTriggers.Count;
            playerCircuits = _paths.playerPaths.ToArray();
            enemyCircuits = _paths.enemyPaths.ToArray();
        }

        // Both cars share HandleIAReachPathEnd, which tells them apart by the tag of the AI's
        // target transform.
        PlayerVehicle.Ia.OnLap += HandleIAReachPathEnd;
        // Player y Enemy implementan la interfaz ILifeController entonces también les suscribimos
        PlayerVehicle.LifeModule.OnLifeChange += HandlePlayerLifeChange;

        // An uninitialized enemy gets no subscriptions, so the damage-done tallies stay 0 in races
        // without an opponent.
        if (EnemyVehicle.IsInitialized())
        {
            EnemyVehicle.Ia.OnLap += HandleIAReachPathEnd;
            EnemyVehicle.LifeModule.OnLifeChange += HandleEnemyLifeChange;
        }

        Fsm = FSM.CreateFSM(this);
        Fsm.OnStateChange += HandleOnStateChange;
        // Every state that ChangeState can reach must be added here. The owner passed to CreateFSM
        // is the object each state's Init casts to GameMode.
        Fsm.AddFSMState(introState, countdownState, accelerationState, chargingState,
                        curveState, attackingState, defenseState, raceEndState, transitionIntroState, bulletTimeState);
    }

    // Obtiene la puntuación de la carrera de forma normalizada
    public int GetRaceScore()
    {
        // Uses the unnormalized overload: the sum of the played components times 100, floored. For
        // example, a played countdown at 0.8 and a curve at 0.5 give 130.
        return Mathf.FloorToInt(GetRaceScore(false));
    }

    // Obtiene la puntuación de la carrera no normalizada
    private float GetRaceScore(bool _normalized)
    {
        // Adds up to five normalized components, each only when its phase ran: countdown, accuracy
        // (attack or defense played), health (attack, defense or charge played), curve and charge.
        // Normalized mode averages them; otherwise the sum is scaled by 100. Example: countdown
        // 0.8, accuracy 0.6 and health 0.7 give 0.7 normalized, or 210 unnormalized.
        float finalRaceScore = 0;
        int numberOfElements = 0;

        // Sumamos todos los conceptos por separado contemplando aquellos que se hayan jugado y aquellos que no
        if (countdownState.played)
        {
            finalRaceScore += countdownState.GetNormalizedScore();
            numberOfElements++;
        }

        if (attackingState.played || defenseState.played)
        {
            finalRaceScore += GetAccuracyNormalizedScore();
            numberOfElements++;
        }

        if (attackingState.played || defenseState.played || chargingState.played)
        {
            finalRaceScore += GetHealthNormalizedScore();
            numberOfElements++;
        }

        if (curveState.played)
        {
            finalRaceScore += curveState.GetNormalizedScore();
            numberOfElements++;
        }

        if (chargingState.played)
        {
            finalRaceScore += chargingState.GetNormalizedScore();
            numberOfElements++;
        }

        // Evaluamos si nos han pedido que la devolvamos de forma normalizada o no
        if (_normalized)
        {
            // This mode is what RaceEndState passes to CampaignManager.EndRace.
            return finalRaceScore / numberOfElements;
        }
        else
        {
            // The scaled sum feeds GetRaceScore() and the accumulated save-game score in
            // RaceEndState.
            return finalRaceScore * 100;
        }
    }

    /// <summary>
    /// Returns the localized win or lose text, chosen by the flag.
    /// </summary>
    public string GetRaceQuality(bool _playerWins)
    {
        string raceQuality;
        if (_playerWins)
        {
            raceQuality = Localization.Get("_PLAYER_WINS");
        }
        else
        {
            raceQuality = Localization.Get("_PLAYER_LOSES");
        }

        return raceQuality;
    }

    // Obtiene la puntuación después del start line
    public int GetStartLineScore()
    {
        // Floors the EXIT score total built by CountdownState; 0 when the countdown never ran.
        return Mathf.FloorToInt(countdownState.GetAverageScore());
    }

    // Obtiene la calidad del resultado del estado del start line
    public string GetStartLineQuality()
    {
        // Name of the countdown's quality, or NONE when the countdown never ran.
        return countdownState.GetAverageQuality().ToString();
    }

    // Obtiene la puntuación de la precisión normalizada
    public float GetAccuracyNormalizedScore()
    {
        // Averages the player's primary, secondary and copilot accuracies. A component equal to -1
        // is dropped from both the sum and the denominator; GetPlayerAccuracyCopilot returns -1
        // when there is no copilot or none of its weapons fired. Example: primary 0.6, secondary
        // 0.4 and copilot -1 give (0.6 + 0.4) / 2 = 0.5.
        if (!attackingState.played && !defenseState.played)
        {
            return 0;
        }
        float playerPrimaryAccuracy = GetPlayerPrimaryAccuaracy();
        float playerSecondaryAccuracy = GetPlayerSecondaryAccuaracy();
        float copilotAccuracy = GetPlayerAccuracyCopilot();
        // If the copilot is not present we have to avoid add him to the average numerator and deincrement the denominator
        int denominator = 3;
        if (playerPrimaryAccuracy == -1)
        {
            denominator--;
            playerPrimaryAccuracy = 0;
        }

        if (playerSecondaryAccuracy == -1)
        {
            denominator--;
            playerSecondaryAccuracy = 0;
        }

        if (copilotAccuracy == -1)
        {
            denominator--;
            copilotAccuracy = 0;
        }

        float raceAccuracy = 0;
        // With all three components dropped the result stays at 0 rather than dividing by zero.
        if (denominator != 0)
        {
            raceAccuracy = (playerPrimaryAccuracy + playerSecondaryAccuracy + copilotAccuracy) / denominator;
        }

        // Results at or below 0 are reported as 0.
        if (raceAccuracy <= 0)
            return 0;

        return raceAccuracy;
    }

    // Obtiene la puntuación de la precisión de forma no normalizada
    public int GetAccuracyScore()
    {
        // The fraction as a floored percentage; for example, 0.537 becomes 53.
        return Mathf.FloorToInt(GetAccuracyNormalizedScore() * 100);
    }

    /// <summary>
    /// Averages GetAccuracy over the copilot's main and secondary weapons that fired at least one
    /// shot, skipping unfired ones so they don't pull the mean down. Example: a main weapon at 0.8
    /// and a secondary at 0.4 that both fired, plus one unfired weapon, give 0.6.
    /// </summary>
    public float GetPlayerAccuracyCopilot()
    {
        float copilotAccuracy = 0f;
        int numberOfWeapons = 0;

        if (PlayerVehicle.Copilot != null)
        {
            foreach (Weapon card in PlayerVehicle.Copilot.weaponCollection.MainWeapons)
            {
                if (card.GetTotalShots() != 0)
                {
                    copilotAccuracy += card.GetAccuracy();
                    numberOfWeapons++;
                }
            }

            foreach (Weapon card in PlayerVehicle.Copilot.weaponCollection.SecondaryWeapons)
            {
                if (card.GetTotalShots() != 0)
                {
                    copilotAccuracy += card.GetAccuracy();
                    numberOfWeapons++;
                }
            }
        }

        // -1 marks no data (no copilot, or no shots) for GetAccuracyNormalizedScore to drop.
        if (numberOfWeapons == 0)
            return -1;

        return copilotAccuracy / numberOfWeapons;
    }

    // Obtiene la calidad de la puntuación de la precisión
    public string GetAccuracyQuality()
    {
        // NONE when no combat phase ran; otherwise the floored percentage followed by a percent
        // sign, such as 53%.
        if (!attackingState.played && !defenseState.played)
        {
            return PlayerActionQuality.NONE.ToString();
        }

        return GetAccuracyScore() + "%";
    }

    // Obtiene la puntuación de la precisión pasada a una medida con la que puntuaremos la partida
    public int GetAccuracyScoreValue()
    {
        // Maps the whole-number accuracy percentage to points on a piecewise linear scale. The
        // band ends are 10→200, 20→300, 30→400, 40→600, 50→700, 60→800, 70→900, 80→1000, 90→1250
        // and 100→1500. Each branch interpolates inside its 10-point band: 35 gives (35 - 30) *
        // 0.1 * 200 + 400 = 500.
        float accuracy = GetAccuracyScore();

        int result = 0;

        // Zero accuracy, which includes no combat played, scores 0.
        if (accuracy != 0)
        {
            if (accuracy <= 10) // 10%
            {
                result = Mathf.FloorToInt(accuracy * 0.1f * 200);
            }
            else if (accuracy <= 20) // 20%
            {
                result = Mathf.FloorToInt((accuracy - 10) * 0.1f * 100 + 200);
            }
            else if (accuracy <= 30) // 30%
            {
                result = Mathf.FloorToInt((accuracy - 20) * 0.1f * 100 + 300);
            }
            else if (accuracy <= 40) // 40%
            {
                result = Mathf.FloorToInt((accuracy - 30) * 0.1f * 200 + 400);
            }
            else if (accuracy <= 50) // 50%
            {
                result = Mathf.FloorToInt((accuracy - 40) * 0.1f * 100 + 600);
            }
            else if (accuracy <= 60) // 60%
            {
                result = Mathf.FloorToInt((accuracy - 50) * 0.1f * 100 + 700);
            }
            else if (accuracy <= 70) // 70%
            {
                result = Mathf.FloorToInt((accuracy - 60) * 0.1f * 100 + 800);
            }
            else if (accuracy <= 80) // 80%
            {
                result = Mathf.FloorToInt((accuracy - 70) * 0.1f * 100 + 900);
            }
            else if (accuracy <= 90) // 90%
            {
                // The last two bands climb 250 per 10 points, against 100 in most others; 95 gives
                // 5 * 0.1 * 250 + 1250 = 1375.
                result = Mathf.FloorToInt((accuracy - 80) * 0.1f * 250 + 1000);
            }
            else if (accuracy <= 100) // 100%
            {
                result = Mathf.FloorToInt((accuracy - 90) * 0.1f * 250 + 1250);
            }
        }

        return result;
    }

    // Obtiene la puntuación de la vida normalizada
    public float GetHealthNormalizedScore()
    {
        // Fraction of life left, or 0 when no phase that deals damage ran; GetHealthQuality
        // multiplies this same value by 100 to print it.
        if (!attackingState.played && !defenseState.played && !chargingState.played)
        {
            return 0;
        }

        return PlayerVehicle.LifeModule.GetPercentage();
    }

    // Obtiene la puntuación de la vida de forma no normalizada
    public int GetHealthScore()
    {
        if (!attackingState.played && !defenseState.played && !chargingState.played)
        {
            return 0;
        }

        // Current life as a percentage of maxLife; 45 of 100 gives 45.
        float life = PlayerVehicle.LifeModule.GetCurrentLife() / PlayerVehicle.LifeModule.maxLife * 100;

        int result = 0;
        // Band ends are 10→300, 20→400 and so on in steps of 100 up to 80→1000, then 90→1250 and
        // 100→1500. For example, 45% gives (45 - 40) * 0.1 * 100 + 600 = 650.
        if (life <= 10)
        {
            result = Mathf.FloorToInt(life * 0.1f * 300);
        }
        else if (life <= 20)
        {
            result = Mathf.FloorToInt((life - 10) * 0.1f * 100 + 300);
        }
        else if (life <= 30)
        {
            result = Mathf.FloorToInt((life - 20) * 0.1f * 100 + 400);
        }
        else if (life <= 40)
        {
            result = Mathf.FloorToInt((life - 30) * 0.1f * 100 + 500);
        }
        else if (life <= 50)
        {
            result = Mathf.FloorToInt((life - 40) * 0.1f * 100 + 600);
        }
        else if (life <= 60)
        {
            result = Mathf.FloorToInt((life - 50) * 0.1f * 100 + 700);
        }
        else if (life <= 70)
        {
            result = Mathf.FloorToInt((life - 60) * 0.1f * 100 + 800);
        }
        else if (life <= 80)
        {
            result = Mathf.FloorToInt((life - 70) * 0.1f * 100 + 900);
        }
        else if (life <= 90)
        {
            result = Mathf.FloorToInt((life - 80) * 0.1f * 250 + 1000);
        }
        else if (life <= 100)
        {
            result = Mathf.FloorToInt((life - 90) * 0.1f * 250 + 1250);
        }

        return result;
    }

    // Obtiene la calidad de la puntuación de la salud
    public string GetHealthQuality()
    {
        if (!attackingState.played && !defenseState.played && !chargingState.played)
        {
            return PlayerActionQuality.NONE.ToString();
        }

        // Rounded to the nearest whole percent; 0.456 prints 46%.
        return Mathf.RoundToInt(PlayerVehicle.LifeModule.GetPercentage() * 100) + "%";
    }

    // Obtiene la puntuación de de curva
    public int GetCurveScore()
    {
        // Fixed points per average curve quality: 1000, 500 and 200, and 100 for anything else,
        // which includes FAIL and the NONE of an unplayed curve phase.
        PlayerActionQuality score = curveState.GetAverageQuality();
        if (score == PlayerActionQuality.EXCELLENT)
        {
            return 1000;
        }
        else if (score == PlayerActionQuality.GOOD)
        {
            return 500;
        }
        else if (score == PlayerActionQuality.FAIR)
        {
            return 200;
        }
        else
        {
            return 100;
        }
    }

    // Obtiene la calidad de curva de forma no normalizada
    public string GetCurveQuality()
    {
        return curveState.GetAverageQuality().ToString();
    }

    // Obtiene la puntuación de carga de forma no normalizada
    public int GetChargeScore()
    {
        // The same table applied to the charging quality; the NONE of an unplayed charge phase
        // lands in the 100 branch.
        PlayerActionQuality score = chargingState.GetAverageQuality();
        if (score == PlayerActionQuality.EXCELLENT)
        {
            return 1000;
        }
        else if (score == PlayerActionQuality.GOOD)
        {
            return 500;
        }
        else if (score == PlayerActionQuality.FAIR)
        {
            return 200;
        }
        else
        {
            return 100;
        }
    }

    // Obtiene la calidad de carga de forma no normalizada
    public string GetChargeQuality()
    {
        return chargingState.GetAverageQuality().ToString();
    }

    // Maneja el lap de la IA
    private void HandleIAReachPathEnd(CarIA _ia)
    {
        // Lap handler for both cars' AI, called when a car reaches the end of its circuit. The
        // next circuit comes from, in order: the scripted list for that car's tag while entries
        // remain, a random pick from forcedPaths, or the circuit's PathSelector. The chosen
        // circuit is then assigned and the lateral offsets rechecked.
        PathSelector selector = _ia.GetCircuit().GetComponent<PathSelector>();

        // A circuit with no PathSelector has no successor: this car's AI control is turned off and
        // both cars' steering is zeroed, so they keep driving straight.
        if (selector == null)
        {
            Debug.LogError("No path selector for the path: " + _ia.GetCircuit().name + " cars will continue straight until death");
            _ia.controEnabled = false;
            PlayerVehicle.Controller.Steering = 0;
            EnemyVehicle.Controller.Steering = 0;
        }
        else
        {
            // Buscamos el mejor camino siguiente, primero comprabamos si estan en la lista de circuitos player o enemy y cogiamos el siguiente de esa lista, sino, seleccionamos con el selector de circuitos
            Circuit nextCircuit = null;

            // The AI's target is the car transform, so its tag tells which scripted list applies.
            // The index check makes each list run out, after which the later branches choose.
            if (playerCircuits != null && playerCircuits.Length > 0 && _ia.GetTarget().CompareTag("Player") && playerTrackIndex < playerCircuits.Length)
            {
                nextCircuit = playerCircuits[playerTrackIndex];
                playerTrackIndex++;
            }
            else if (enemyCircuits != null && enemyCircuits.Length > 0 && _ia.GetTarget().CompareTag("Enemy") && enemyTrackIndex < enemyCircuits.Length)
            {
                nextCircuit = enemyCircuits[enemyTrackIndex];
                enemyTrackIndex++;
            }
            else
            {
                // A forced set carried over from an earlier pick. If the arriving car is already
                // on one of those circuits it has met the constraint, so the set is cleared and
                // the selector chooses; otherwise a random member is taken.
                if (forcedPaths != null && forcedPaths.Length > 0)
                {
                    bool pathsContainsCurrentCircuit = false;
                    foreach (Circuit path in forcedPaths)
                    {
                        pathsContainsCurrentCircuit = (_ia.GetCircuit() == path ? true : false);
                        if (pathsContainsCurrentCircuit)
                            break;
                    }

                    if (pathsContainsCurrentCircuit)
                    {
                        forcedPaths = null;
                    }
                    else
                    {
                        // The integer overload of Random.Range excludes its upper bound, so any
                        // index of the array can be drawn.
                        nextCircuit = forcedPaths[UnityEngine.Random.Range(0, forcedPaths.Length)];
                    }
                }

                // Reached when no scripted or forced circuit applied.
                if (nextCircuit == null)
                {
                    nextCircuit = selector.SelectNewPath(_ia.GetTarget());

                    // During a transition the FSM reports NONE for the player, so the mode
                    // announced by the transition trigger decides instead.
                    GameModeTypes currentGameMode = GetCurrentGameMode(_ia.GetTarget());
                    if (currentGameMode == GameModeTypes.NONE)
                    {
                        currentGameMode = gameModeAfterTransition;
                    }

                    // In charge mode the chosen circuit becomes the only forced path, so the other
                    // car's next lap end routes it onto the same circuit and both cars end up on
                    // one circuit. Otherwise the circuit's own forcePaths, if it has any, become
                    // the set.
                    if (currentGameMode == GameModeTypes.CHARGE)
                    {
                        forcedPaths = new Circuit[] { nextCircuit };
                    }
                    else if (nextCircuit.forcePaths != null && nextCircuit.forcePaths.Length > 0)
                    {
                        forcedPaths = nextCircuit.forcePaths;
                    }
                }
            }

            // AssignNewPath activates the circuit's object and gives the circuit to the car picked
            // by tag.
            AssignNewPath(nextCircuit, _ia.GetTarget());

            // Outside a charge the offsets are re-randomized here; ChargingState.Enter runs its
            // own check.
            if (GetCurrentGameMode() != GameModeTypes.CHARGE)
            {
                SamePathCheckAndCorrection(_ia);
            }
        }
    }

    // Registra el poder que hemos seleccionado
    public void RegisterPowerUp(PowerUps _powerupToRegister)
    {
        // Replaces any earlier power-up, initializes it and binds the HUD reload display to it.
        AvailablePowerUp = _powerupToRegister;
        AvailablePowerUp.Init();
        DRHud.Instance.powerUpReload.Initialize(AvailablePowerUp);
    }

    // Máneja la muerte de los vehículos
    public void VehicleDeath(bool _isPlayer)
    {
        // During bullet time the kill sequence ends the race itself, so a death reported then is
        // ignored. The flag names the car that died, so the player wins exactly when it is false.
        // EndLap false makes RaceEndState zoom on the destroyed car when an opponent exists.
        if (Fsm.GetCurrentState() != bulletTimeState)
        {
            Fsm.ChangeState(raceEndState, new Hashtable() { { "HasPlayerWin", !_isPlayer }, { "EndLap", false } });
        }
    }

    // Cambia el nombre de la aplicación al entrar en un nuevo estado para poder analizar la ubicación
    private void HandleOnStateChange(FSM.FSMState _oldState, FSM.FSMState _newState)
    {
        // Records the new state's name in Blackboard.applicationPlace on every state change.
        Blackboard.applicationPlace = _newState.ToString();
    }

    // Hace que entre en el intro de transición
    public void TransitionIntro(TransitionTrigger _trigger)
    {
        // The trigger travels under the key transitionTrigger, which TransitionIntroState.Enter
        // reads.
        Fsm.ChangeState(transitionIntroState, new Hashtable() { { "transitionTrigger", _trigger } });
    }

    // Asigna un nuevo camino dependiendo de si es el enemigo o el jugador
    private void AssignNewPath(Circuit _newCircuit, Transform _target)
    {
        // Turns the circuit's GameObject on before use, then sets the circuit on the AI of the car
        // whose tag matches the target.
        VehicleFSM vFSM = null;
        // Activamos lo necesario para pintar el camino y desactivamos lo necesario
        _newCircuit.gameObject.SetActive(true);

        // Cambiamos el camino a los IAs
        if (_target.CompareTag("Player"))
        {
            vFSM = PlayerVehicle;
        }
        else if (_target.CompareTag("Enemy"))
        {
            vFSM = EnemyVehicle;
        }

        vFSM.Ia.SetNewCircuit(_newCircuit);
    }

    // Comprueba y corrige en caso de que haya un problema que hace que ambos coches compartan camino
    private void SamePathCheckAndCorrection(CarIA _target)
    {
        // Sets the arriving car's random lateral offset from the circuit's CircuitWidth, or 0
        // without one. If both cars now share a circuit, each car's offset sign follows its side
        // of the circuit's first point. Any equal pair of offsets is then split by flipping the
        // car laterally closer to that point, so the two cars take opposite sides. Nothing happens
        // in races without an opponent.
        if (!EnemyVehicle.IsInitialized())
            return;

        // Esto es un check, para evitar el bug que conduce a que si ambos coches cogen el mismo camino, se queden con el offset opuesto,
        // éste bug se debe a que la lógica del randomizador de si se va por izquierda o derecha al salir de un camino es 50/50.
        // Por ello a continuación lo que se hace es comprobar que no estan en el mismo circuito, y sino re-randomizar el offset lateral
        // para que no puedan salir en en filas contrarias (el offset para la fila A será negativo y para la fila B será positivo.
        CarIA playerIA = PlayerVehicle.Ia;
        CarIA enemyIA = EnemyVehicle.Ia;

        CircuitWidth w = _target.GetCircuit().GetComponent<CircuitWidth>();
        if (w != null)
        {
            _target.randomLateralOffset = w.randomOffset;
        }
        else
        {
            _target.randomLateralOffset = 0;
        }

        // Si los coches no estan en el mismo circuito podemos salir de el método porque no pueden colisionar
        if (playerIA.GetCircuit() != enemyIA.GetCircuit())
        {
            // Cars on different circuits cannot collide, so the arriving car's fixed offset is
            // simply zeroed.
            _target.lateralOffset = 0;
            return;
        }

        // Each car's position relative to the circuit's first point, expressed in that car's own
        // local axes; a positive x means the car is to the right of the point in its own frame.
        Vector3 p0 = playerIA.GetCircuit().GetPoints()[0];

        Vector3 playerCarVector = playerIA.GetTarget().position - p0;
        Vector3 enemyCarVector = enemyIA.GetTarget().position - p0;

        Vector3 playerCarVectorRelLocal = playerIA.GetTarget().InverseTransformDirection(playerCarVector);
        Vector3 enemyCarVectorRelLocal = enemyIA.GetTarget().InverseTransformDirection(enemyCarVector);
        if (w != null)
        {
            playerIA.lateralOffset = w.fixedOffset;
            enemyIA.lateralOffset = w.fixedOffset;

            // During a charge both cars use the fixed charge offset instead of the circuit's.
            if (GetCurrentGameMode(_target.GetTarget()) == GameModeTypes.CHARGE)
            {
                playerIA.lateralOffset = CHARGE_FIXED_OFFSET;
                enemyIA.lateralOffset = CHARGE_FIXED_OFFSET;
            }

            // Si se da la situación inversa de si el vehículo está a la izquierda/derecha del puntoRuta entonces se invierte el offset
            if (playerCarVectorRelLocal.x > 0)
            {
                // A car to the right of the first point takes negated offsets. Example: with
                // fixedOffset 2, a player at local x 1.5 and an enemy at -0.8 end up with -2 and
                // 2.
                playerIA.lateralOffset *= -1;
                playerIA.randomLateralOffset *= -1;
            }

            if (enemyCarVectorRelLocal.x > 0)
            {
                enemyIA.lateralOffset *= -1;
                enemyIA.randomLateralOffset *= -1;
            }
        }
        else
        {
            Debug.LogError("Player and Enemy are in the same path but there isn't CircuitWidth component attached to the circuit");
        }

        // Offsets still match when both cars lie on the same side. The random and fixed pairs are
        // tested separately, so only the pair that matches is flipped.
        if (playerIA.lateralOffset == enemyIA.lateralOffset || playerIA.randomLateralOffset == enemyIA.randomLateralOffset)
        {
            // Cogemos la distancia de los coches a la línea central de la derecha
            float playerLocalDistance = Mathf.Abs(playerCarVectorRelLocal.x);
            float enemyLocalDistance = Mathf.Abs(enemyCarVectorRelLocal.x);

            // The car laterally closer to the first point flips, and a tie goes to the player.
            // Example: both at -2, with the player at |x| 0.5 and the enemy at 1.2, moves the
            // player to 2.
            if (Mathf.Min(playerLocalDistance, enemyLocalDistance) == playerLocalDistance)
            {
                if (playerIA.lateralOffset == enemyIA.lateralOffset)
                    playerIA.lateralOffset *= -1;

                if (playerIA.randomLateralOffset == enemyIA.randomLateralOffset)
                    playerIA.randomLateralOffset *= -1;
            }
            else
            {
                if (playerIA.lateralOffset == enemyIA.lateralOffset)
                    enemyIA.lateralOffset *= -1;

                if (playerIA.randomLateralOffset == enemyIA.randomLateralOffset)
                    enemyIA.randomLateralOffset *= -1;
            }
        }
    }

    /// <summary>
    /// Does nothing when no power-up is registered; the curve, transition, bullet time and race end
    /// states call it.
    /// </summary>
    public void DisablePowerUp()
    {
        if (AvailablePowerUp != null)
        {
            AvailablePowerUp.Toggle(false);
        }
    }

    /// <summary>
    /// Turns the registered power-up on, marks it as used, and tracks its name, the seconds since
    /// the race started and the player's current mode.
    /// </summary>
    public void EnablePowerUp()
    {
        if (AvailablePowerUp != null)
        {
            AvailablePowerUp.Toggle(true);
            powerUpUsed = true;
            EventTracker.UsedPowerUpTrackingInfo eventTracker = new EventTracker.UsedPowerUpTrackingInfo(AvailablePowerUp.nameKey, Time.timeSinceLevelLoad - raceStartTime, true, GetCurrentGameMode().ToString());
        }
    }

    /// <summary>
    /// Mean accuracy over the main weapons that fired, or 0 when none did. Example: two weapons at
    /// 0.5 and 0.7 that fired and a third unfired give 0.6.
    /// </summary>
    public float GetPlayerPrimaryAccuaracy()
    {
        float result = 0;
        int numberOfWeapons = 0;
        foreach (Weapon x in PlayerVehicle.Weapons.MainWeapons)
        {
            if (x.GetTotalShots() != 0)
            {
                result += x.GetAccuracy();
                numberOfWeapons++;
            }
        }
        if (numberOfWeapons == 0)
            return 0;
        return (result / numberOfWeapons);
    }

    /// <summary>
    /// Uses the enemy's first main weapon only; 0 without an initialized enemy.
    /// </summary>
    public float GetEnemyPrimaryAccuaracy()
    {
        if (EnemyVehicle.IsInitialized())
            return EnemyVehicle.Weapons.MainWeapons[0].GetAccuracy();
        else
            return 0;
    }

    /// <summary>
    /// The same mean, over the secondary weapons.
    /// </summary>
    public float GetPlayerSecondaryAccuaracy()
    {
        float result = 0;
        int numberOfWeapons = 0;
        foreach (Weapon x in PlayerVehicle.Weapons.SecondaryWeapons)
        {
            if (x.GetTotalShots() != 0)
            {
                result += x.GetAccuracy();
                numberOfWeapons++;
            }
        }
        if (numberOfWeapons == 0)
            return 0;
        return (result / numberOfWeapons);
    }

    public float GetEnemySecondaryAccuaracy()
    {
        if (EnemyVehicle.IsInitialized())
            return EnemyVehicle.Weapons.SecondaryWeapons[0].GetAccuracy();
        else
            return 0;
    }

    /// <summary>
    /// The first copilot main weapon's accuracy; 0 without a copilot.
    /// </summary>
    public float GetPlayerCopilotPrimaryAccuaracy()
    {
        if (PlayerVehicle.Copilot != null)
            return PlayerVehicle.Copilot.weaponCollection.MainWeapons[0].GetAccuracy();
        else
            return 0;
    }

    public float GetPlayerCopilotSecondaryAccuaracy()
    {
        if (PlayerVehicle.Copilot != null)
            return PlayerVehicle.Copilot.weaponCollection.SecondaryWeapons[0].GetAccuracy();
        else
            return 0;
    }

    /// <summary>
    /// Routes the player's life changes into the damage-received tallies, after the early-mission
    /// assist below.
    /// </summary>
    private void HandlePlayerLifeChange(GameObject _killer, Transform _hitPart, Vector3 _hitPosition, Vector3 _hitNormal, float _oldLife, float _newLife, LifeModule.DamageTypes _damageTypes)
    {
        // Assist for early season missions. While the tutorial has not passed WAITFORMENU3
        // and life is under 30%, damageModifier is halved again on every life change, so it
        // compounds: 0.5, 0.25, 0.125.
        if (TutorialManager.Instance.activeStage <= TutorialManager.Stages.WAITFORMENU3
            && CampaignManager.SelectedRace != null
            && CampaignManager.SelectedRace.raceType == RaceType.SeasonMission &&
            PlayerVehicle.LifeModule.GetPercentage() < 0.3f)
        {
            PlayerVehicle.LifeModule.damageModifier *= 0.5f;
        }

        // HEAVY damage counts as secondary fire, NORMAL as primary and COLLISION as charging;
        // other damage types are not tallied.
        if (_damageTypes == LifeModule.DamageTypes.HEAVY)
        {
            damageReceivedWithSecondary += (_newLife - _oldLife);
        }
        else if (_damageTypes == LifeModule.DamageTypes.NORMAL)
        {
            damageReceivedWithPrimary += (_newLife - _oldLife);
        }
        else if (_damageTypes == LifeModule.DamageTypes.COLLISION)
        {
            damageReceivedCharging += (_newLife - _oldLife);
        }
    }

    /// <summary>
    /// Mirror of the player handler, filling the damage-done tallies from the enemy's life changes.
    /// </summary>
    private void HandleEnemyLifeChange(GameObject _killer, Transform _hitPart, Vector3 _hitPosition, Vector3 _hitNormal, float _oldLife, float _newLife, LifeModule.DamageTypes _damageTypes)
    {
        if (_damageTypes == LifeModule.DamageTypes.HEAVY)
        {
            damageDoneWithSecondary += (_newLife - _oldLife);
        }
        else if (_damageTypes == LifeModule.DamageTypes.NORMAL)
        {
            damageDoneWithPrimary += (_newLife - _oldLife);
        }
        else if (_damageTypes == LifeModule.DamageTypes.COLLISION)
        {
            damageDoneCharging += (_newLife - _oldLife);
        }
    }

    /// <summary>
    /// Damage dealt by the player's main weapons as a fraction of the enemy's maxLife, clamped to
    /// 0-1, so 150 against 100 gives 1. Returns 0 without an initialized enemy.
    /// </summary>
    public float PrimaryWeaponUsage()
    {
        float totalDamageDone = 0;
        foreach (Weapon weapon in PlayerVehicle.Weapons.MainWeapons)
        {
            totalDamageDone += weapon.GetDamageDone();
        }

        if (EnemyVehicle.IsInitialized())
            return Mathf.Clamp01(totalDamageDone / EnemyVehicle.LifeModule.maxLife);
        else
            return 0;
    }

    /// <summary>
    /// The same ratio for the secondary weapons.
    /// </summary>
    public float SecondaryWeaponUsage()
    {
        float totalDamageDone = 0;
        foreach (Weapon weapon in PlayerVehicle.Weapons.SecondaryWeapons)
        {
            totalDamageDone += weapon.GetDamageDone();
        }

        if (EnemyVehicle.IsInitialized())
            return Mathf.Clamp01(totalDamageDone / EnemyVehicle.LifeModule.maxLife);
        else
            return 0;
    }

    /// <summary>
    /// The same ratio over the copilot's main weapons; 0 without a copilot.
    /// </summary>
    public float CopilotPrimaryWeaponUsage()
    {
        float totalDamageDone = 0;
        if (PlayerVehicle.Copilot == null)
            return totalDamageDone;

        foreach (Weapon weapon in PlayerVehicle.Copilot.weaponCollection.MainWeapons)
        {
            totalDamageDone += weapon.GetDamageDone();
        }

        if (EnemyVehicle.IsInitialized())
            return Mathf.Clamp01(totalDamageDone / EnemyVehicle.LifeModule.maxLife);
        else
            return 0;
    }

    public float CopilotSecondaryWeaponUsage()
    {
        float totalDamageDone = 0;
        if (PlayerVehicle.Copilot == null)
            return totalDamageDone;

        foreach (Weapon weapon in PlayerVehicle.Copilot.weaponCollection.SecondaryWeapons)
        {
            totalDamageDone += weapon.GetDamageDone();
        }

        if (EnemyVehicle.IsInitialized())
            return Mathf.Clamp01(totalDamageDone / EnemyVehicle.LifeModule.maxLife);
        else
            return 0;
    }

    /// <summary>
    /// Shots fired times the upgraded tier-1 per-shot damage from CarSpecsInitializer, summed over
    /// the main weapons; 40 shots at 2.5 gives 100.
    /// </summary>
    public float PrimaryDamageDoneAtTier1()
    {
        float totalDamageDone = 0;
        foreach (Weapon weapon in PlayerVehicle.Weapons.MainWeapons)
        {
            totalDamageDone += weapon.GetTotalShots() * carSpecsInitializer.PrimaryDamageAtTier1WithUpgrades();
        }

        return totalDamageDone;
    }

    public float SecondaryDamageDoneAtTier1()
    {
        float totalDamageDone = 0;
        foreach (Weapon weapon in PlayerVehicle.Weapons.SecondaryWeapons)
        {
            totalDamageDone += weapon.GetTotalShots() * carSpecsInitializer.SecondaryDamageAtTier1WithUpgrades();
        }

        return totalDamageDone;
    }

    /// <summary>
    /// Copilot variant; 0 without a copilot.
    /// </summary>
    public float CopilotPrimaryDamageDoneAtTier1()
    {
        float totalDamageDone = 0;
        if (PlayerVehicle.Copilot != null)
        {
            foreach (Weapon weapon in PlayerVehicle.Copilot.weaponCollection.MainWeapons)
            {
                totalDamageDone += weapon.GetTotalShots() * carSpecsInitializer.CopilotPrimaryDamageAtTier1WithUpgrades();
            }
        }
        return totalDamageDone;
    }

    public float CopilotSecondaryDamageDoneAtTier1()
    {
        float totalDamageDone = 0;
        if (PlayerVehicle.Copilot != null)
        {
            foreach (Weapon weapon in PlayerVehicle.Copilot.weaponCollection.SecondaryWeapons)
            {
                totalDamageDone += weapon.GetTotalShots() * carSpecsInitializer.CopilotSecondaryDamageAtTier1WithUpgrades();
            }
        }
        return totalDamageDone;
    }

    // Devuelve el porcentaje de daño hecho a la vida total
    public float DamageDoneCharging()
    {
        // The charging damage-done total divided by the player's maxLife. Because the total adds
        // newLife minus oldLife, lost life gives a negative result; -25 over 100 is -0.25.
        return damageDoneCharging / PlayerVehicle.LifeModule.maxLife;
    }

    // Devuelve el porcentaje de daño hecho por primaryWeapon a la vida total
    public float PrimaryDamageReceived()
    {
        // The same ratio over the damage-received-with-primary total.
        return damageReceivedWithPrimary / PlayerVehicle.LifeModule.maxLife;
    }

    // Devuelve el porcentaje de daño hecho por la secondaryWeapon a la vida total
    public float SecondaryDamageReceived()
    {
        return damageReceivedWithSecondary / PlayerVehicle.LifeModule.maxLife;
    }

    // Devuelve el porcentaje de daño hecho por carga a la vida total
    public float DamageReceivedCharging()
    {
        return damageReceivedCharging / PlayerVehicle.LifeModule.maxLife;
    }

    // Cambia entre modos de juego
    public void ChangeMode(GameModeTypes _newType, bool _isRight = false)
    {
        // Clears the pending transition mode, since from here on the FSM state itself reports the
        // player's mode.
        gameModeAfterTransition = GameModeTypes.NONE;

        switch (_newType)
        {
            case GameModeTypes.ATTACK:
                Fsm.ChangeState(attackingState);
                break;
            case GameModeTypes.DEFENSE:
                Fsm.ChangeState(defenseState);
                break;
            case GameModeTypes.CURVE:
                // CurveState.Enter reads isRight to set the curve direction.
                Fsm.ChangeState(curveState, new Hashtable { { "isRight", _isRight } });
                break;
            case GameModeTypes.CHARGE:
                Fsm.ChangeState(chargingState);
                break;
            // Other values only log; the label is hidden and the index logic below runs as for any
            // call.
            default:
                Debug.LogError("Wrong new game mode: " + _newType);
                break;
        }

        // Hides the game-mode label that TransitionIntroState showed.
        DRHud.Instance.gameModeLabel.Hide(0);

        // The sequence index only advances for concrete game modes
        if (_newType != GameModeTypes.NONE && _newType != GameModeTypes.DEFINED_BY_SEQUENCE)
            gameModesSequenceIndex++;

        // Wraps after the last trigger of the path definition; with gameModesCount 3 the index
        // goes 1, 2, 0.
        if (gameModesSequenceIndex == gameModesCount)
            gameModesSequenceIndex = 0;
    }

    public void ChangeModeForEnemy(GameModeTypes _newType)
    {
        // Only records the enemy's mode for GetCurrentGameMode and GetModeAfterTransition; no
        // state changes.
        enemyGameMode = _newType;
    }

    public void EndGame(bool _isPlayer)
    {
        // Only a player finish ends the race here: a win with EndLap true, so the camera zooms on
        // the finishing car. Calls with false do nothing.
        if (_isPlayer)
            Fsm.ChangeState(raceEndState, new Hashtable { { "HasPlayerWin", true }, { "EndLap", true } });
    }

    // Nos dice en qué modo de juego está en este momento
    public GameModeTypes GetCurrentGameMode(Transform _target = null)
    {
        // Enemy targets get the stored enemy mode. Otherwise the FSM's current state is mapped to
        // a mode, and the intro, countdown, acceleration, bullet time, race end and transition
        // states all report NONE. With no target, the player's car is used.
        GameModeTypes currentMode = GameModeTypes.NONE;
        if (_target == null)
            _target = PlayerVehicle.CarTransform;

        // Si el target es el enemigo devolvemos su modo de juego
        if (_target.CompareTag("Enemy"))
        {
            currentMode = enemyGameMode;
        }
        // Si es el jugador, el modo depende del estado actual de la FSM
        else if (Fsm.GetCurrentState() == attackingState)
        {
            currentMode = GameModeTypes.ATTACK;
        }
        else if (Fsm.GetCurrentState() == defenseState)
        {
            currentMode = GameModeTypes.DEFENSE;
        }
        else if (Fsm.GetCurrentState() == curveState)
        {
            currentMode = GameModeTypes.CURVE;
        }
        else if (Fsm.GetCurrentState() == chargingState)
        {
            currentMode = GameModeTypes.CHARGE;
        }
        else if (Fsm.GetCurrentState() == transitionIntroState)
        {
            currentMode = GameModeTypes.NONE;
        }

        return currentMode;
    }

    public GameModeTypes GetModeAfterTransition(Transform _target)
    {
        // Player gets the pending transition mode, Enemy its stored mode, and any other tag NONE.
        if (_target.CompareTag("Player"))
        {
            return gameModeAfterTransition;
        }
        if (_target.CompareTag("Enemy"))
        {
            return enemyGameMode;
        }

        return GameModeTypes.NONE;
    }

    public void MultiplyCameraNoise(float _multiplier)
    {
        // Scales the noise speed that each combat state copies to the camera on its next Enter, so
        // calls compound: multipliers of 2 and then 3 give 6 times the original.
        attackingState.noiseChangeVelocity *= _multiplier;
        defenseState.noiseChangeVelocity *= _multiplier;
    }

    public void PostScores(int _score, string _leaderBoardId)
    {
        // Posts through Unity's Social API only when the local user is authenticated; the result
        // is only logged.
        if (Social.localUser.authenticated)
        {
            Social.ReportScore(_score, _leaderBoardId, (bool success) =>
            {
                // handle success or failure
                if (success)
                {
                    Debug.Log("[SCORES] Succes posting scores: " + _score);
                }
                else
                {
                    Debug.LogError("[SCORES]  Error posting scores: " + _score);
                }
            });
        }
        else
        {
            Debug.LogWarning("Skipping post scores because user isn't authenticated: " + _score);
        }
    }

    public void ResumeTutorial()
    {
        // Raises OnTutorialResume when anything is subscribed; CountdownState and ChargingState
        // call this when the player presses.
        if (OnTutorialResume != null)
        {
            OnTutorialResume();
        }
    }

    public void PauseTutorial()
    {
        // Raises OnTutorialPause; the countdown and charge states call it every frame once their
        // timing window is reached without a press.
        if (OnTutorialPause != null)
        {
            OnTutorialPause();
        }
    }

    /// <summary>
    /// Opens the pause window, mutes sound, saves the time scale and disables the FSM. A disabled
    /// FSM means a pause is already active, so a second call returns early instead of overwriting
    /// previousTimeScale with the paused value.
    /// </summary>
    public void PauseGame()
    {
        // La verdad es que esto no me fío mucho, pero al menos funciona!!
        if (Fsm != null && !Fsm.enabled)
        {
            return;
        }
        DRHud.Instance.OpenPauseWindow();
        SoundManager.Instance.SetVolume(0f);
        previousTimeScale = Time.timeScale;
        // The scale stays tiny but nonzero; CountdownState and ChargingState divide Time.deltaTime
        // by Time.timeScale.
        Time.timeScale = 0.0001f;
        // The FSM's enabled flag is also the pause marker checked by the guard above.
        Fsm.enabled = false;
    }

    public void ResumeGame()
    {
        // Undoes PauseGame: re-enables the FSM, restores the saved time scale, re-centers the
        // accelerometer, and restores sound and music only where the save game has them turned on.
        Fsm.enabled = true;
        Time.timeScale = previousTimeScale;
        DRInput.Instance.RefreshAccelerometerCenterPosition();
        if (Blackboard.saveGame.sound)
        {
            SoundManager.Instance.SetVolume(SoundManager.Instance.defaultVolume);
        }
        if (Blackboard.saveGame.music)
        {
            MusicManager.Instance.SetVolume(MusicManager.Instance.defaultVolume, 1f);
        }

    }

    public void ResetGame()
    {
        // Acts only when a campaign race is selected. Fuel is charged when above 0, season
        // missions count a retry for their path definition, and the scene reloads after the camera
        // and vehicles are cleaned up.
        if (CampaignManager.SelectedRace != null)
        {
            if (SaveGame<DRSaveGame>.LoadedSaveGame.fuel <= 0)
            {
                Debug.LogWarning("Fuel is 0!");
            }
            else
            {
                Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Retry);
            }

            if (CampaignManager.SelectedRace.raceType == RaceType.SeasonMission)
            {
                SeasonMissionRace currentRace = CampaignManager.SelectedRace as SeasonMissionRace;
                // A missing key is added with 0 first, so the increment below always has an entry.
                if (!SaveGame<DRSaveGame>.LoadedSaveGame.storyRetries.ContainsKey(currentRace.missionInfo.pathsDefinitionId))
                {
                    SaveGame<DRSaveGame>.LoadedSaveGame.storyRetries.Add(currentRace.missionInfo.pathsDefinitionId, 0);
                }
                SaveGame<DRSaveGame>.LoadedSaveGame.storyRetries[currentRace.missionInfo.pathsDefinitionId]++;
            }

            // Restores the default scale, which pausing or slow motion may have changed.
            Time.timeScale = Blackboard.Instance.defaultTimeScale;
            CleanCamera();
            // Loading the current level name restarts this race; the save and the Blackboard place
            // and detail follow the load request.
            SceneLoader.LoadScene(Application.loadedLevelName);
            Blackboard.Instance.Save();
            Blackboard.applicationPlace = "LOADING";
            Blackboard.applicationQuitDetail = string.Empty;
        }
    }

    public void QuitGame()
    {
        Debug.LogError("AAA: 1");
        // Sends the menu to the car-upgrade screen unless the tutorial is unfinished and the last
        // race was a season mission.
        if (TutorialManager.Instance.activeStage >= TutorialManager.Stages.ENDED
            || CampaignManager.LatestPlayedRace.raceType != RaceType.SeasonMission)
        {
            Blackboard.Instance.menuInitialState = MenuStates.UPGRADE_CAR;
        }
        Debug.LogError("AAA: 2");
        // The default time scale, camera cleanup and save all come before the ad attempt and the
        // main-menu load.
        Time.timeScale = Blackboard.Instance.defaultTimeScale;

        CleanCamera();

        Debug.LogError("AAA: 3");
        Blackboard.Instance.Save();

        AdManager.Instance.TryToShowCacheIntersitial();
        SceneLoader.LoadScene("MainMenu");
        Blackboard.applicationPlace = "LOADING";
        Blackboard.applicationQuitDetail = string.Empty;
    }

    /// <summary>
    /// Tears down the race before a scene load: disables the main camera's controller, destroys
    /// every vehicle controller's GameObject, and disables all MonoBehaviours under GameMode.
    /// </summary>
    private void CleanCamera()
    {
        // Disable Camera before destry vehicles
        var cam = Camera.main;
        if (cam != null)
        {
            cam.GetComponent<CameraController>().enabled = false;
        }
        var vehiclesControllers = FindObjectsOfType<VehicleController>();
        foreach (var controller in vehiclesControllers)
        {
            Destroy(controller.gameObject);
        }
        // GetComponentsInChildren includes the components on GameMode's own object, so this also
        // disables GameMode itself and stops its Update.
        foreach (var compoment in GameMode.Instance.GetComponentsInChildren<MonoBehaviour>())
        {
            compoment.enabled = false;
        }
    }

    /// <summary>
    /// Opening state: it switches the camera to its intro, starts start-line effects on both cars
    /// and focuses depth of field, then times tutorial resumes in Update against the camera intro's
    /// timings. Exit stops every coroutine on the GameMode and closes the power-up shop.
    /// </summary>
    [Serializable]
    public class IntroState : FSM.FSMState
    {
        private float currentTime = 0;
        private GameMode myOwner;

        public override void Init()
        {
            base.Init();
            myOwner = owner as GameMode;
        }

        public override void Enter(Hashtable _parameters)
        {
            // Pone la cámara en Intro
            Transform enemyCar = myOwner.PlayerVehicle.CarTransform;

            myOwner.cameraController.Fsm.ChangeState(myOwner.cameraController.introState);
            myOwner.PlayerVehicle.CarTransform.GetComponent<FXController>().StartLineFX(true);
            // si existe el enemigo, configuramos sus FX
            if (myOwner.EnemyVehicle.IsInitialized())
            {
                myOwner.EnemyVehicle.CarTransform.GetComponent<FXController>().StartLineFX(true);
            }
            // Restarts the timer that Update compares with the camera intro's times.
            currentTime = 0;

            // START DOF AT FOCUS
            Camera.main.GetComponent<DoFController>().ChangeDoF(2.5f, DoFController.DOF_CONFIGS.Focus, false);
        }

        public override void Update()
        {
            base.Update();
            currentTime += Time.deltaTime;

            if (Camera.main == null)
                return;

            // On the start-popup tutorial stage the tutorial resumes from 0.2 s before the camera
            // intro ends, and the call repeats every frame after that.
            if (TutorialManager.Instance.activeStage == TutorialManager.Stages.WAITFORSTARTPOPUP)
            {
                if (currentTime >= Camera.main.GetComponent<CameraController>().introState.GetIntroTime() - 0.2f)
                {
                    if (myOwner.OnTutorialResume != null)
                        myOwner.OnTutorialResume();
                }
            }

            // On the power-up popup stage, the HUD camera is limited to the UIDialog layer once
            // the camera intro's enemy time is reached, and the tutorial resumes half a second
            // later.
            if (TutorialManager.Instance.activeStage == TutorialManager.Stages.WAITFORPOWERUPPOPUP)
            {
                var introState = Camera.main.GetComponent<CameraController>().introState;
                if (currentTime >= introState.GetEnemyTime() + 0.5f)
                {
                    if (myOwner.OnTutorialResume != null)
                        myOwner.OnTutorialResume();
                }
                else if (currentTime >= introState.GetEnemyTime())
                {
                    GameObject.FindWithTag("HudCamera").GetComponent<Camera>().cullingMask = LayerMask.GetMask("UIDialog");
                }
            }
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);

            // Coroutines that other states started on the owner are stopped as well, since every
            // state starts its coroutines on the same GameMode.
            myOwner.StopAllCoroutines();
            DRHud.Instance.TogglePowerUpsShop(false);
        }
    }

    /// <summary>
    /// Three-step countdown and start-line timing test. Enter shows 3, Update shows 2 at one second
    /// and 1 at two seconds, and Exit shows index 0. A SECONDARY_ATTACK press is graded against the
    /// perfect window and moves to acceleration. With no press, the state leaves on its own at
    /// countDownSeconds plus a short grace and is graded TOO_LATE.
    /// </summary>
    [Serializable]
    public class CountdownState : FSM.FSMState
    {
        /// <summary>
        /// Listeners receive the index after it was decremented: 2, 1 and 0 in turn.
        /// </summary>
        public delegate void CountDownStep(int _index);
        public event CountDownStep OnCountDown;
        private GameMode myOwner;
        [HideInInspector]
        public bool played = false;
        public float minPerfectExit = 1f;
        public float maxPerfectExit = 2f;
        public AudioClip countDownClip;
        public AudioClip goClip;
        public float countDownSeconds = 3;
        /// <summary>
        /// Counts down from 3; each shown step decrements it, and Update uses its value to know
        /// which step is next.
        /// </summary>
        private int countDownIndex = 3;
        public int excellentScore = 0;
        public int goodScore = 0;
        public int tooEarlyScore = 0;
        public int tooLateScore = 0;
        /// <summary>
        /// Grace after countDownSeconds before the automatic exit; also the tail of the start QTE
        /// display.
        /// </summary>
        private float extraTimeBeforeExit = 0.25f;
        /// <summary>
        /// Set by a press; Exit grades TOO_LATE when it is still false.
        /// </summary>
        public bool exitButtonPressed = false;
        public string goKey = "_GO";
        public float currentTime = 0;

        public PlayerActionQuality ActionQuality { get; private set; }

        public override void Init()
        {
            base.Init();
            played = false;
            myOwner = owner as GameMode;
        }

        public override void Enter(Hashtable _parameters)
        {
            played = true;

            currentTime = 0;

            DRHud.Instance.ToggleCountdown(true);
            myOwner.cameraController.Fsm.ChangeState(myOwner.cameraController.countdownState);

            SoundManager.Instance.PlaySound(countDownClip, false);
            DRHud.Instance.ShowCountdown(countDownIndex);
            countDownIndex--;
            if (OnCountDown != null)
            {
                OnCountDown(countDownIndex);
            }

            myOwner.PlayerVehicle.CarTransform.GetComponent<FXController>().StartLineFX(true);
            // si existe el enemigo, configuramos sus FX
            if (myOwner.EnemyVehicle.IsInitialized())
            {
                myOwner.EnemyVehicle.CarTransform.GetComponent<FXController>().StartLineFX(true);
            }

            // The QTE bar uses the same windows as the grading: good from minPerfectExit - 0.5,
            // excellent from minPerfectExit to maxPerfectExit, and an end at maxPerfectExit plus
            // the grace. With the defaults these are 0.5, 1, 2 and 2.25.
            DRHud.Instance.startQTE.Initialize(minPerfectExit - 0.5f, minPerfectExit, maxPerfectExit, maxPerfectExit + extraTimeBeforeExit, Vector3.zero);

            CameraPseudoIntro();
        }

        /// <summary>
        /// Focuses depth of field on the StartLights object nearest the main camera, compared by
        /// squared distance since only the ordering matters. With none tagged, the target stays
        /// null.
        /// </summary>
        private void CameraPseudoIntro()
        {
            if (Camera.main == null)
            {
                return;
            }

            float closestDistance = float.MaxValue;
            Transform closestLightGroup = null;
            foreach (GameObject light in GameObject.FindGameObjectsWithTag("StartLights"))
            {
                float distance = (Camera.main.transform.position - light.transform.position).sqrMagnitude;
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestLightGroup = light.transform;
                }
            }

            // START DOF AT FOCUS
            DoFController dofController = Camera.main.GetComponent<DoFController>();
            dofController.SetTarget(closestLightGroup);
            dofController.ChangeDoF(0.3f, DoFController.DOF_CONFIGS.StartLine, false);
        }

        /// <summary>
        /// Finishes the start: plays the go sound, grades TOO_LATE if no one pressed, shows the
        /// last step, ends the start-line effects, starts the music, hides the QTE and clears the
        /// depth-of-field focus.
        /// </summary>
        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);

            SoundManager.Instance.PlaySound(goClip, false);

            if (!exitButtonPressed)
            {
                DRHud.Instance.ShowActionQualityLabel(PlayerActionQuality.TOO_LATE, 1.5f);
                myOwner.ScoreSystem.IncreaseScore(ScoreTypes.EXIT, tooLateScore);
                ActionQuality = PlayerActionQuality.TOO_LATE;
            }

            DRHud.Instance.ShowCountdown(countDownIndex);
            EventTracker.StartLineTrackingInfo eventTracker = new EventTracker.StartLineTrackingInfo(ActionQuality.ToString());
            // Clears the SECONDARY_ATTACK touch that served as the start button before
            // acceleration begins.
            DRInput.Instance.SetTouch(DRButtonKey.SECONDARY_ATTACK, false);
            myOwner.PlayerVehicle.CarTransform.GetComponent<FXController>().StartLineFX(false);
            // si existe el enemigo, configuramos sus FX
            if (myOwner.EnemyVehicle.IsInitialized())
            {
                myOwner.EnemyVehicle.CarTransform.GetComponent<FXController>().StartLineFX(false);
            }

            // To 0 for instant to 1
            MusicManager.Instance.SetVolume(0f, 0f);
            // Volume is set to 0 before Play, so the four-second fade that follows starts from
            // silence when music is enabled.
            MusicManager.Instance.Play();
            if (SaveGame<DRSaveGame>.LoadedSaveGame.music)
            {
                MusicManager.Instance.SetVolume(MusicManager.Instance.defaultVolume, 4f);
            }

            DRHud.Instance.startQTE.Disable(0f);
            DRHud.Instance.PauseToggle = true;
            // The countdown HUD hides 0.35 s later through DelayedExit, which runs on the owner.
            myOwner.StartCoroutine(DelayedExit());

            // END DOF AT FOCUS
            DoFController dofController = Camera.main.GetComponent<DoFController>();
            dofController.SetTarget(null);
            dofController.ChangeDoF(0.3f, DoFController.DOF_CONFIGS.None, false);
        }

        private IEnumerator DelayedExit()
        {
            yield return new WaitForSeconds(0.35f);
            DRHud.Instance.ToggleCountdown(false);
        }

        public override void Update()
        {
            base.Update();

            // The timer counts real seconds: dividing by the time scale undoes slow motion, so
            // 0.008 s at scale 0.5 adds 0.016. During a tutorial pause the plain delta time is
            // used.
            if (TutorialManager.Instance.isPaused)
            {
                currentTime += Time.deltaTime;
            }
            else
            {
                currentTime += Time.deltaTime / Time.timeScale;
            }

            // Steps 2 and 1 appear at one and two seconds; the index check makes each fire once.
            if (currentTime >= 1f && countDownIndex == 2)
            {
                SoundManager.Instance.PlaySound(countDownClip, false);
                DRHud.Instance.ShowCountdown(countDownIndex);
                countDownIndex--;
                if (OnCountDown != null)
                {
                    OnCountDown(countDownIndex);
                }
            }
            else if (currentTime >= 2f && countDownIndex == 1)
            {
                SoundManager.Instance.PlaySound(countDownClip, false);
                DRHud.Instance.ShowCountdown(countDownIndex);
                countDownIndex--;
                if (OnCountDown != null)
                {
                    OnCountDown(countDownIndex);
                }
            }

            DRHud.Instance.startQTE.Refresh(currentTime);

            // Press grading: EXCELLENT inside [minPerfectExit, maxPerfectExit], GOOD in the half
            // second before it, TOO_EARLY earlier and TOO_LATE after. With 1 and 2: a press at 0.7
            // s is GOOD, 1.5 s EXCELLENT, 0.3 s TOO_EARLY and 2.1 s TOO_LATE.
            if (DRInput.Instance.GetTouchDown(DRButtonKey.SECONDARY_ATTACK))
            {
                myOwner.ResumeTutorial();
                DRHud.Instance.startButton.gameObject.SetActive(false);
                exitButtonPressed = true;
                // minPerfectExit itself matches this first test, so a press exactly on it counts
                // as EXCELLENT.
                if (currentTime >= minPerfectExit && currentTime <= maxPerfectExit)
                {
                    DRHud.Instance.ShowActionQualityLabel(PlayerActionQuality.EXCELLENT, 1.5f);
                    myOwner.ScoreSystem.IncreaseScore(ScoreTypes.EXIT, excellentScore);
                    ActionQuality = PlayerActionQuality.EXCELLENT;
                }
                else if (currentTime >= minPerfectExit - 0.5f && currentTime <= minPerfectExit)
                {
                    DRHud.Instance.ShowActionQualityLabel(PlayerActionQuality.GOOD, 1.5f);
                    myOwner.ScoreSystem.IncreaseScore(ScoreTypes.EXIT, goodScore);
                    ActionQuality = PlayerActionQuality.GOOD;
                }
                else if (currentTime < minPerfectExit - 0.5f)
                {
                    DRHud.Instance.ShowActionQualityLabel(PlayerActionQuality.TOO_EARLY, 1.5f);
                    myOwner.ScoreSystem.IncreaseScore(ScoreTypes.EXIT, tooEarlyScore);
                    ActionQuality = PlayerActionQuality.TOO_EARLY;
                }
                else
                {
                    DRHud.Instance.ShowActionQualityLabel(PlayerActionQuality.TOO_LATE, 1.5f);
                    myOwner.ScoreSystem.IncreaseScore(ScoreTypes.EXIT, tooLateScore);
                    ActionQuality = PlayerActionQuality.TOO_LATE;
                }

                ChangeState(myOwner.accelerationState);
            }
            else if (currentTime >= minPerfectExit)
            {
                // Once past the start of the perfect window without a press, the tutorial is
                // paused, every frame, until the player presses.
                myOwner.PauseTutorial();
            }

            // Automatic exit at countDownSeconds plus the grace, 3.25 s with the defaults; Exit
            // then grades the missing press.
            if (currentTime >= countDownSeconds + extraTimeBeforeExit)
            {
                ChangeState(myOwner.accelerationState);
            }
        }

        // Obtiene la puntuación del ejercicio de forma normalizada
        public float GetNormalizedScore()
        {
            if (!played)
            {
                return 0;
            }
            // The EXIT total relative to excellentScore; a GOOD start worth 50 against 100 gives
            // 0.5.
            return GetAverageScore() / excellentScore;
        }

        // Obtiene la puntuación del ejercicio completo dependiendo de lo que hayamos hecho en el Exit
        public float GetAverageScore()
        {
            if (!played)
            {
                return 0;
            }
            return myOwner.ScoreSystem.GetScore(ScoreTypes.EXIT).Value;
        }

        // Obtiene la calidad de la ejecución total del ejercicio empezando el inicio y acelerando la salida
        public PlayerActionQuality GetAverageQuality()
        {
            if (!played)
            {
                return PlayerActionQuality.NONE;
            }
            // Quality set by the press or by Exit; NONE before this state has run.
            return ActionQuality;
        }
    }

    /// <summary>
    /// Launch phase after the countdown: both cars accelerate with the distance controller off,
    /// their lateral offsets are checked, and the race start time is stamped. Leaving it re-centers
    /// the accelerometer and reloads the secondary weapons of the player and the copilot.
    /// </summary>
    [Serializable]
    public class AccelerationState : FSM.FSMState
    {
        private GameMode myOwner;
        public float horizontalDistanceFromSpline = 3;

        public override void Init()
        {
            base.Init();
            myOwner = owner as GameMode;
        }

        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);

            myOwner.cameraController.Fsm.ChangeState(myOwner.cameraController.accelerationState);

            myOwner.distanceController.enabled = false;
            myOwner.PlayerVehicle.Acceleration();
            myOwner.EnemyVehicle.Acceleration();

            myOwner.SamePathCheckAndCorrection(myOwner.PlayerVehicle.Ia);
            myOwner.SamePathCheckAndCorrection(myOwner.EnemyVehicle.Ia);

            DRHud.Instance.ToggleIntro(true);

            myOwner.raceStartTime = Time.timeSinceLevelLoad;
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);
            DRInput.Instance.RefreshAccelerometerCenterPosition();
            myOwner.PlayerVehicle.Weapons.ForceReloadSecondary();
            if (myOwner.PlayerVehicle.Copilot != null)
            {
                myOwner.PlayerVehicle.Copilot.weaponCollection.ForceReloadSecondary();
            }
        }

        public override void Update()
        {
            base.Update();
        }
    }

    /// <summary>
    /// Side-charge duel. A timer that starts at -firstChargeTime counts up, and from 0 the
    /// attacking car (the enemy first, then alternating) charges once the distance controller
    /// reports the cars side by side and its steering is small. A QTE then grades a
    /// SECONDARY_ATTACK press by timing. On the resulting collision, a good or excellent grade
    /// damages the enemy and an early or late one damages the player. Enter swaps in charge physics
    /// for both cars and Exit puts it back.
    /// </summary>
    [Serializable]
    public class ChargingState : FSM.FSMState
    {
        private GameMode myOwner;
        public bool debugNoCharging = false;
        public int scoreWhenEarly = 0;
        public int scoreWhenLate = 0;
        public int scoreWhenGood = 0;
        public int scoreWhenExcellent = 0;
        [HideInInspector]
        public bool played = false;
        public float TimeCharging { get; private set; }

        /// <summary>
        /// Delay before the first charge; later delays are random between minTimeToCharge and
        /// maxTimeToCharge.
        /// </summary>
        public float firstChargeTime = 3;
        public float minTimeToCharge = 3;
        public float maxTimeToCharge = 4.5f;
        /// <summary>
        /// Negative countdown to the next charge; once it reaches 0 or above, a charge may start.
        /// </summary>
        private float timeToCharge = 0;
        public float timeToLaunchQTE = 1f;
        public float timeSinceQteLaunched = 0;
        /// <summary>
        /// QTE thresholds in real seconds after launch: before good is TOO_EARLY, then GOOD until
        /// excellenet, EXCELLENT until late, and TOO_LATE after. A press is accepted until late +
        /// 0.2.
        /// </summary>
        public float good = 0.4f;
        public float excellenet = 0.9f;
        public float late = 1.1f;
        public float damageToPlayerWhenEarly = 10;
        public float damageToPlayerWhenLate = 20;
        public float damageToEnemyWhenGood = 7;
        public float damageToEnemyWhenExcellent = 15;
        private bool chargeInitialised = false;
        private bool qteLaunched = false;
        /// <summary>
        /// Which side attacks next; every evaluation flips it.
        /// </summary>
        private bool enemyAttack = true;
        private VehicleFSM whoAttack;
        private VehicleFSM whoDefend;
        public bool slowMotion = true;
        /// <summary>
        /// Grade of the current charge. It resets to NONE when a charge starts, so a collision
        /// before any press counts as TOO_LATE.
        /// </summary>
        public PlayerActionQuality lastEvaluation = PlayerActionQuality.NONE;
        private float timeWhenEnter;
        /// <summary>
        /// Saved on Enter from the player's car and written back to both cars on Exit.
        /// </summary>
        private float originalLateralDrag;
        private float originalIANextPointDistance;
        private float originalEngineForce;
        private float originalLongitudinalDrag;
        private float originalFixedThrottle;
        private float originalSteeringSmooth;

        public override void Init()
        {
            base.Init();
            played = false;
            myOwner = owner as GameMode;

            // Outside debug builds the no-charging switch is forced off.
            if (!Debug.isDebugBuild)
            {
                debugNoCharging = false;
            }
        }

        /// <summary>
        /// Enter order: the camera follows the point between the cars, the distance controller aims
        /// for side by side, the first delay is armed, the flags reset, the offsets are checked,
        /// and then charge physics is applied.
        /// </summary>
        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);

            played = true;

            Transform target = GameObject.FindGameObjectWithTag("TransformBetweenCars").transform;
            myOwner.cameraController.FollowCar(target, Vector3.forward * -4.5f + Vector3.up * 2.5f, Vector3.up * 0.5f, true, 1f);
            PrepareCarDistances();
            // With firstChargeTime 3, the first charge can start 3 s after entry.
            timeToCharge = -firstChargeTime;
            ResetVars();

            DRHud.Instance.ToggleCharge(true);

            // Every charge phase opens with the enemy attacking.
            enemyAttack = true;

            myOwner.SamePathCheckAndCorrection(myOwner.PlayerVehicle.Ia);

            timeWhenEnter = Time.timeSinceLevelLoad;

            DRHud.Instance.TogglePowerUp(true, myOwner.AvailablePowerUp);

            // SET PHYSICS
            originalLateralDrag = myOwner.PlayerVehicle.Controller.lateralDragCoeficent;
            // The player's original values are saved first. Both cars then get the same lateral
            // drag, engine force, longitudinal drag, AI look-ahead and steering smoothing, and the
            // distance controller a fixed throttle of 0.8.
            myOwner.PlayerVehicle.Controller.lateralDragCoeficent = 1f;
            myOwner.EnemyVehicle.Controller.lateralDragCoeficent = 1f;
            originalEngineForce = myOwner.PlayerVehicle.Controller.engineForce;
            originalLongitudinalDrag = myOwner.PlayerVehicle.Controller.longitudinalDrag;
            myOwner.PlayerVehicle.Controller.engineForce = 4.3f;
            myOwner.PlayerVehicle.Controller.longitudinalDrag = 0.002f;
            myOwner.EnemyVehicle.Controller.engineForce = 4.3f;
            myOwner.EnemyVehicle.Controller.longitudinalDrag = 0.002f;

            originalFixedThrottle = myOwner.distanceController.fixedThrottle;
            myOwner.distanceController.fixedThrottle = 0.8f;

            originalIANextPointDistance = myOwner.PlayerVehicle.Ia.nextPointDist;
            myOwner.PlayerVehicle.Ia.nextPointDist = 0.2f;
            myOwner.EnemyVehicle.Ia.nextPointDist = 0.2f;

            originalSteeringSmooth = myOwner.PlayerVehicle.Controller.steeringSmooth;
            myOwner.PlayerVehicle.Controller.steeringSmooth = 100;
            myOwner.EnemyVehicle.Controller.steeringSmooth = 100;

            // After one second, if the camera is still in its transition state, the follow command
            // is issued again.
            myOwner.StartCoroutine(CameraBugChecker());
        }

        private IEnumerator CameraBugChecker()
        {
            yield return new WaitForSeconds(1);
            if (myOwner.cameraController.Fsm.GetCurrentState() == myOwner.cameraController.transitionState)
            {
                Transform target = GameObject.FindGameObjectWithTag("TransformBetweenCars").transform;
                myOwner.cameraController.FollowCar(target, Vector3.forward * -4.5f + Vector3.up * 2.5f, Vector3.up * 0.5f, true, 1f);
            }
        }

        /// <summary>
        /// Leaves slow motion if it is active, unhooks the collision handlers from both cars, hides
        /// the charge HUD, restores the physics step, adds the time spent to TimeCharging, and
        /// writes the saved physics values back.
        /// </summary>
        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);

            if (slowMotion && Time.timeScale != 1)
                myOwner.cameraController.SlowMotion(1f, 0.3f);
            // Both cars are unhooked because either one may have been the attacker with a handler
            // still attached.
            myOwner.EnemyVehicle.CarTransform.GetComponent<CollisionNotificator>().OnCollision -= HandleOnCollision;
            myOwner.PlayerVehicle.CarTransform.GetComponent<CollisionNotificator>().OnCollision -= HandleOnCollision;
            DRHud.Instance.ToggleCharge(false);
            DRHud.Instance.TogglePowerUp(false, myOwner.AvailablePowerUp);
            DRHud.Instance.chargeQTE.gameObject.SetActive(false);
            Time.fixedDeltaTime = myOwner.originalFixedDeltaTime;

            TimeCharging += Time.timeSinceLevelLoad - timeWhenEnter;

            // UNSET PHYSICS
            myOwner.PlayerVehicle.Controller.lateralDragCoeficent = originalLateralDrag;
            // The enemy receives the player's saved values, since Enter saved only the player's.
            myOwner.EnemyVehicle.Controller.lateralDragCoeficent = originalLateralDrag;
            myOwner.PlayerVehicle.Controller.engineForce = originalEngineForce;
            myOwner.EnemyVehicle.Controller.engineForce = originalEngineForce;
            myOwner.PlayerVehicle.Controller.longitudinalDrag = originalLongitudinalDrag;
            myOwner.EnemyVehicle.Controller.longitudinalDrag = originalLongitudinalDrag;
            myOwner.distanceController.fixedThrottle = originalFixedThrottle;

            myOwner.PlayerVehicle.Ia.nextPointDist = originalIANextPointDistance;
            myOwner.EnemyVehicle.Ia.nextPointDist = originalIANextPointDistance;
            myOwner.PlayerVehicle.Controller.steeringSmooth = originalSteeringSmooth;
            myOwner.EnemyVehicle.Controller.steeringSmooth = originalSteeringSmooth;
        }

        public override void Update()
        {
            base.Update();

            // Debug switch that leaves the cars running with no charges at all.
            if (debugNoCharging)
            {
                return;
            }

            // Scaled time, so slow motion stretches the wait between charges.
            timeToCharge += Time.deltaTime;
            if (timeToCharge >= 0)
            {
                if (enemyAttack)
                {
                    whoAttack = myOwner.EnemyVehicle;
                    whoDefend = myOwner.PlayerVehicle;
                }
                else
                {
                    whoAttack = myOwner.PlayerVehicle;
                    whoDefend = myOwner.EnemyVehicle;
                }

                // A charge starts once per cycle, when the attacker is not already charging, the
                // distance controller reports the cars side by side, and the attacker's steering
                // magnitude is under 0.3.
                if (whoAttack.Fsm.GetCurrentState() != whoAttack.chargingState
                    && myOwner.distanceController.IsNearAtSide() && Mathf.Abs(whoAttack.Controller.Steering) < 0.3f
                    && !chargeInitialised)
                {
                    whoAttack.Charge(whoDefend.CarTransform);
                    // Only the attacker's collisions are watched, and the handler unhooks itself
                    // on the first one.
                    whoAttack.CarTransform.GetComponent<CollisionNotificator>().OnCollision += HandleOnCollision;
                    chargeInitialised = true;
                    lastEvaluation = PlayerActionQuality.NONE;
                }
                else if (chargeInitialised)
                {
                    // The QTE opens once timeToCharge passes timeToLaunchQTE, and only once per
                    // charge.
                    if (timeToCharge > timeToLaunchQTE && !qteLaunched)
                    {
                        if (slowMotion)
                        {
                            // Slow-motion strength follows the lateral distance: cars 9 units
                            // apart pass 0.2 to SlowMotion, and closer cars a smaller value.
                            float dist = Mathf.Abs(myOwner.distanceController.GetLateralDistanceFromPlayer()) / 45;
                            myOwner.cameraController.SlowMotion(dist, -1);
                        }
                        Vector3 position = GetQTEPosition(myOwner.PlayerVehicle.CarTransform, myOwner.EnemyVehicle.CarTransform);
                        DRHud.Instance.chargeQTE.Initialize(good, excellenet, late, late + 0.2f, position);
                        qteLaunched = true;
                    }

                    // Each frame the QTE marker follows the midpoint between the cars and its fill
                    // follows the elapsed time.
                    if (qteLaunched)
                    {
                        Vector3 position = GetQTEPosition(myOwner.PlayerVehicle.CarTransform, myOwner.EnemyVehicle.CarTransform);
                        DRHud.Instance.chargeQTE.SetPosition(position);
                        DRHud.Instance.chargeQTE.Refresh(timeSinceQteLaunched);
                        // Presses count until late plus 0.2 s; past that, the charge is graded
                        // TOO_LATE without one.
                        if (timeSinceQteLaunched < late + 0.2f)
                        {
                            if (DRInput.Instance.GetTouchDown(DRButtonKey.SECONDARY_ATTACK))
                            {
                                // Force the charge for charge tutorial
                                if (TutorialManager.Instance.activeStage != TutorialManager.Stages.CHARGE_TUTORIAL || TutorialManager.Instance.isPaused)
                                {
                                    // In the charge tutorial stage a press counts only while the
                                    // tutorial is paused. That pause starts at the excellent
                                    // threshold, so the tutorial press lands at or after it.
                                    myOwner.ResumeTutorial();
                                    EvaluateCharge(GetQualityBasedOnTime(timeSinceQteLaunched));
                                }
                            }
                            else if (timeSinceQteLaunched >= excellenet)
                            {
                                // Still unpressed past the excellent threshold, the tutorial
                                // pauses, every frame.
                                myOwner.PauseTutorial();
                            }
                        }
                        else
                        {
                            EvaluateCharge(PlayerActionQuality.TOO_LATE);
                        }

                        // Real-time counting as in the countdown, with plain delta time during a
                        // tutorial pause.
                        if (TutorialManager.Instance.isPaused)
                        {
                            timeSinceQteLaunched += Time.deltaTime;
                        }
                        else
                        {
                            timeSinceQteLaunched += Time.deltaTime / Time.timeScale;
                        }
                    }
                }
            }
        }

        // Obtiene la puntuación del ejercicio de forma normalizada
        public float GetNormalizedScore()
        {
            if (!played)
            {
                return 0;
            }

            // The CHARGE total over CHARGE_MAX, which grows by scoreWhenExcellent per evaluated
            // charge. With excellent worth 100 and good 50, one charge of each gives 150 / 200 =
            // 0.75.
            return GetAverageScore() / myOwner.ScoreSystem.GetScore(ScoreTypes.CHARGE_MAX).Value;
        }

        // Obtiene la puntuación del ejercicio completo acumulada en las cargas
        public float GetAverageScore()
        {
            if (!played)
            {
                return 0;
            }
            return myOwner.ScoreSystem.GetScore(ScoreTypes.CHARGE).Value;
        }

        // Obtiene la calidad de la ejecución total de las cargas
        public PlayerActionQuality GetAverageQuality()
        {
            if (!played)
            {
                return PlayerActionQuality.NONE;
            }
            return GetAverageScoreQuality();
        }

        // Maneja las colisiones
        private void HandleOnCollision(Collision _collision)
        {
            // Cogemos el primer punto de colisión, el normal, y los desuscribimos de ella ya que solo nos interesa el primer punto de colisión
            var hitPoint = _collision.contacts[0].point;
            // Only the first contact point and normal are used.
            var hitNormal = _collision.contacts[0].normal;

            // Unhooking right away keeps later contacts from the same crash from applying damage
            // again.
            whoAttack.CarTransform.GetComponent<CollisionNotificator>().OnCollision -= HandleOnCollision;

            // Si la colisión ocurre antes de que se haya siquiera llamado a EvaluateCharge, se evalúa como muy tarde.
            if (lastEvaluation == PlayerActionQuality.NONE)
            {
                // A crash before any press is graded TOO_LATE and the QTE bar is shown at its late
                // mark.
                EvaluateCharge(PlayerActionQuality.TOO_LATE);
                DRHud.Instance.chargeQTE.Refresh(late);
            }

            // Lo primero que hacemos es comprobar que si el último estado de evaluación es distinto a muy pronto y muy tarde por lo que habrá hecho daño
            if (lastEvaluation != PlayerActionQuality.TOO_EARLY && lastEvaluation != PlayerActionQuality.TOO_LATE)
            {
                float damageToApply = 0;

                // GOOD and EXCELLENT hit the enemy with their damage amounts, credited to the
                // player's car; early and late grades hit the player instead.
                if (lastEvaluation == PlayerActionQuality.EXCELLENT)
                {
                    damageToApply = damageToEnemyWhenExcellent;
                }
                else if (lastEvaluation == PlayerActionQuality.GOOD)
                {
                    damageToApply = damageToEnemyWhenGood;
                }

                // Aplicamos el daño al enemigo que se le impacta desde el lado
                myOwner.EnemyVehicle.LifeModule.ApplyDamage(damageToApply, myOwner.PlayerVehicle.CarTransform.gameObject, myOwner.EnemyVehicle.CarTransform, hitPoint, hitNormal, true, LifeModule.DamageTypes.COLLISION);
            }
            else // Si la evaluación ha sido muy pronto o muy tarde, entonces nos hace el daño a nosotros
            {
                float damageToApply = 0;

                if (lastEvaluation == PlayerActionQuality.TOO_EARLY)
                {
                    damageToApply = damageToPlayerWhenEarly;
                }
                else if (lastEvaluation == PlayerActionQuality.TOO_LATE)
                {
                    damageToApply = damageToPlayerWhenLate;
                }

                myOwner.PlayerVehicle.LifeModule.ApplyDamage(damageToApply, myOwner.EnemyVehicle.CarTransform.gameObject, myOwner.PlayerVehicle.CarTransform, hitPoint, hitNormal, true, LifeModule.DamageTypes.COLLISION);
            }
        }

        // Obtiene la calidad de la ejecución total del charge 
        private PlayerActionQuality GetAverageScoreQuality()
        {
            // Turns the normalized charge score into a quality: exactly 1 is EXCELLENT, above 0
            // GOOD, above -0.75 FAIR, and anything lower FAIL. Negative values need negative
            // per-grade scores.
            float percentage = GetNormalizedScore();

            if (percentage == 1)
            {
                return PlayerActionQuality.EXCELLENT;
            }
            else if (percentage < 1 && percentage > 0)
            {
                return PlayerActionQuality.GOOD;
            }
            else if (percentage <= 0 && percentage > -0.75f)
            {
                return PlayerActionQuality.FAIR;
            }
            else
            {
                return PlayerActionQuality.FAIL;
            }
        }

        // Obtiene la calidad de la ejecución del charge en un momento concreto del tiempo
        private PlayerActionQuality GetQualityBasedOnTime(float _currentTime)
        {
            PlayerActionQuality quality = PlayerActionQuality.NONE;

            // With the defaults, 0.3 s is TOO_EARLY, 0.6 s GOOD, 1.0 s EXCELLENT and 1.2 s
            // TOO_LATE.
            if (_currentTime < good)
            {
                quality = PlayerActionQuality.TOO_EARLY;
            }
            else if (_currentTime >= good && _currentTime < excellenet)
            {
                quality = PlayerActionQuality.GOOD;
            }
            else if (_currentTime >= excellenet && _currentTime < late)
            {
                quality = PlayerActionQuality.EXCELLENT;
            }
            else if (_currentTime > late)
            {
                quality = PlayerActionQuality.TOO_LATE;
            }

            return quality;
        }

        /// <summary>
        /// Applies a grade. It shows the grade and stores it for the collision handler, adds the
        /// grade's points to CHARGE and scoreWhenExcellent to CHARGE_MAX, and on GOOD or EXCELLENT
        /// makes the defender charge back at the attacker. It then re-arms the timer with a random
        /// delay, clears the QTE flags and swaps attacker and defender.
        /// </summary>
        private void EvaluateCharge(PlayerActionQuality _quality)
        {
            DRHud.Instance.ShowActionQualityLabel(_quality, 1.5f);
            lastEvaluation = _quality;
            if (_quality == PlayerActionQuality.TOO_EARLY)
            {
                myOwner.ScoreSystem.IncreaseScore(ScoreTypes.CHARGE, scoreWhenEarly);
            }
            else if (_quality == PlayerActionQuality.GOOD)
            {
                myOwner.ScoreSystem.IncreaseScore(ScoreTypes.CHARGE, scoreWhenGood);
            }
            else if (_quality == PlayerActionQuality.EXCELLENT)
            {
                myOwner.ScoreSystem.IncreaseScore(ScoreTypes.CHARGE, scoreWhenExcellent);
            }
            else if (_quality == PlayerActionQuality.TOO_LATE)
            {
                myOwner.ScoreSystem.IncreaseScore(ScoreTypes.CHARGE, scoreWhenLate);
            }

            myOwner.ScoreSystem.IncreaseScore(ScoreTypes.CHARGE_MAX, scoreWhenExcellent);

            EventTracker.ChargingTrackingInfo eventTracker = new EventTracker.ChargingTrackingInfo(_quality.ToString());

            if (_quality != PlayerActionQuality.TOO_LATE && _quality != PlayerActionQuality.TOO_EARLY)
            {
                whoDefend.Charge(whoAttack.CarTransform);
            }

            DRHud.Instance.chargeQTE.Disable(0.2f);
            if (slowMotion)
            {
                myOwner.cameraController.SlowMotion(1f, 0.3f);
            }
            // The swap only flips enemyAttack. whoAttack and whoDefend are reassigned only when
            // the timer next reaches 0, so a pending collision handler still unhooks the car it
            // was attached to.
            RenewTime();
            ResetVars();
            enemyAttack = !enemyAttack;
        }

        private void ResetVars()
        {
            qteLaunched = false;
            chargeInitialised = false;
            timeSinceQteLaunched = 0;
            // Returns the physics step to its value from Start.
            Time.fixedDeltaTime = myOwner.originalFixedDeltaTime;
        }

        private void RenewTime()
        {
            // A draw of 3.7 stores -3.7, so the next charge waits 3.7 s.
            timeToCharge = -UnityEngine.Random.Range(minTimeToCharge, maxTimeToCharge);
        }

        /// <summary>
        /// Distance controller on, without random variation, aiming for zero distance between the
        /// cars.
        /// </summary>
        public void PrepareCarDistances()
        {
            myOwner.distanceController.enabled = true;
            myOwner.distanceController.ToggleRandom(false);
            myOwner.distanceController.targetDistance = 0;
        }

        // Devuelve la posición del qte que la calculará como el punto medio entre la colisión
        private Vector3 GetQTEPosition(Transform _player, Transform _enemy)
        {
            // Points 2.5 units ahead of each car, 1.2 to the enemy's right and 1.2 to the player's
            // left; the QTE sits at their midpoint.
            Vector3 postionPush = _enemy.position + _enemy.forward * 2.5f + _enemy.right * 1.2f;
            Vector3 positionHit = _player.position + _player.forward * 2.5f + _player.right * -1.2f;

            return (postionPush + positionHit) / 2f;
        }
    }

    /// <summary>
    /// Curve balance test. Each frame the slider's current color is scored 1, 0.5 or 0 and counted;
    /// every 0.4 s these samples are folded into running totals, and every second the target zone
    /// moves opposite the car's lateral speed. On Exit the totals are added to CURVE and CURVE_MAX
    /// and their ratio is graded.
    /// </summary>
    [Serializable]
    public class CurveState : FSM.FSMState
    {
        private GameMode myOwner;
        private float timeCounter = 0;

        /// <summary>
        /// Zone widths handed to the curve slider.
        /// </summary>
        public float greenZone = 0.05f;
        public float yellowZone = 0.25f;
        /// <summary>
        /// 1 for a right curve, -1 for a left one.
        /// </summary>
        private float directionModifer = 0;
        [HideInInspector]
        public bool played = false;

        /// <summary>
        /// Sums of frame scores and frame counts over the whole curve; the elapsed pair holds the
        /// frames since the last fold.
        /// </summary>
        private float totalAccomulatedPerformance = 0.0f;
        private float totalPerfectPerformance;
        private float elapsedAccomulatedPerformace = 0;
        private float elapsedPerfectPerformance = 0;
        private const float PERFECT_SCORE = 1f;
        private const float GOOD_SCORE = 0.5f;
        private const float BAD_SCORE = 0f;
        private PlayerActionQuality lastActionQuality;

        private const float CHANGE_ZONE_POSITION_TIME = 1f;
        private float lastTimeEvaluated = 0f;
        private float changeZonePositionLastTime = 0;

        /// <summary>
        /// Interval between folds into the totals.
        /// </summary>
        private const float EVALUE_CURVE_TIME = 0.4f;
        private float newZonePosition = 0;
        private float currentZonePosition = 0;
        public float TimeInCurve { get; private set; }
        private float timeWhenEnter;
        private float originalAccelerometerSmooth;

        public override void Init()
        {
            base.Init();
            played = false;
            myOwner = owner as GameMode;
            totalPerfectPerformance = 0.0f;
        }

        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);

            played = true;
            myOwner.DisablePowerUp();

            elapsedAccomulatedPerformace = 0;
            elapsedPerfectPerformance = 0;
            totalAccomulatedPerformance = 0.0f;
            totalPerfectPerformance = 0.0f;

            myOwner.cameraController.FollowCar(myOwner.PlayerVehicle.CarTransform, new Vector3(0, 2.5f, -3), new Vector3(0, .5f, 3), true, 1f);
            myOwner.cameraController.referenceLookPosition = myOwner.PlayerVehicle.CarTransform.FindChild("Root");

            myOwner.PlayerVehicle.CurveMode();
            myOwner.EnemyVehicle.CurveMode();

            if ((bool)_parameters["isRight"])
            {
                directionModifer = 1;
            }
            else
            {
                directionModifer = -1;
            }

            totalAccomulatedPerformance = 0.0f;

            currentZonePosition = 0;
            changeZonePositionLastTime = Time.timeSinceLevelLoad;
            // The first target zone is 0.5 toward the curve's side: 0.5 for right, -0.5 for left.
            newZonePosition = 0.5f * directionModifer;
            DRHud.Instance.curveSlider.Setup(currentZonePosition, greenZone, yellowZone, myOwner.PlayerVehicle.CarTransform);
            DRHud.Instance.ToggleCurve(true);
            // false turns the distance controller off for the curve itself.
            PrepareCarDistances(false);
            timeWhenEnter = Time.timeSinceLevelLoad;
            myOwner.StartCoroutine(CameraBugChecker());

            // Change Accelerometer smooth damp
            originalAccelerometerSmooth = DRInput.Instance.accelerometerLerpSmooth;
            // Smoothing is lowered to 2 for the curve and restored on Exit.
            DRInput.Instance.accelerometerLerpSmooth = 2;
        }

        private IEnumerator CameraBugChecker()
        {
            yield return new WaitForSeconds(1);

            if (myOwner.cameraController.Fsm.GetCurrentState() == myOwner.cameraController.transitionState)
            {
                myOwner.cameraController.FollowCar(myOwner.PlayerVehicle.CarTransform, new Vector3(0, 2.5f, -3), new Vector3(0, .5f, 3), true, 1);
                myOwner.cameraController.referenceLookPosition = myOwner.PlayerVehicle.CarTransform.FindChild("Root");
            }
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);

            myOwner.distanceController.enabled = false;
            // The totals join the race-wide scores, so a later GetNormalizedScore covers every
            // curve of the race.
            myOwner.ScoreSystem.IncreaseScore(ScoreTypes.CURVE, totalAccomulatedPerformance);
            myOwner.ScoreSystem.IncreaseScore(ScoreTypes.CURVE_MAX, totalPerfectPerformance);

            // Ratio of earned to perfect frames: 30 green, 20 yellow and 10 other frames give (30
            // + 10) / 60 ≈ 0.67, which is GOOD.
            float curveScore = totalAccomulatedPerformance / totalPerfectPerformance;
            PlayerActionQuality quality = GetQualityAction(curveScore);
            DRHud.Instance.ShowActionQualityLabel(quality, 1.5f);

            EventTracker.CurveTrackingInfo eventTracker = new EventTracker.CurveTrackingInfo(quality.ToString());

            DRHud.Instance.curveSlider.gameObject.SetActive(false);
            DRHud.Instance.TogglePowerUp(false, myOwner.AvailablePowerUp);
            DRHud.Instance.ToggleCurve(false);

            // Reset accelerometer smooth to previous value
            DRInput.Instance.accelerometerLerpSmooth = originalAccelerometerSmooth;

            TimeInCurve += Time.timeSinceLevelLoad - timeWhenEnter;
        }

        public override void Update()
        {
            base.Update();

            // One frame sample: green 1, yellow 0.5, anything else 0.
            float currentColorPerformance = GetQuality(DRHud.Instance.curveSlider.GetCurrentColor());

            elapsedAccomulatedPerformace += currentColorPerformance;
            elapsedPerfectPerformance++;

            // Cada segundo cambiamos el centro de la zona
            if (Time.timeSinceLevelLoad > changeZonePositionLastTime + CHANGE_ZONE_POSITION_TIME)
            {
                // Change the zone position taking the current steering inverted + random.Range, there is a Clamp because sometimes steering surpases the 1 value
                newZonePosition = UnityEngine.Random.Range(0.3f, 0.7f) * -Mathf.Clamp(myOwner.PlayerVehicle.Controller.CurrentSpeed.x, -1, 1);

                // The target just set is a random 0.3-0.7 times the car's lateral speed, clamped
                // to [-1, 1] and negated; a speed of 0.5 with a draw of 0.6 gives -0.3. The
                // timestamp restarts the one-second interval.
                changeZonePositionLastTime = Time.timeSinceLevelLoad;
            }

            // Si ha pasado el tiempo necesario para realizar la evaluación
            if (Time.timeSinceLevelLoad > lastTimeEvaluated + EVALUE_CURVE_TIME)
            {
                // Sacamos el porcentaje correspondiente de la ejecución anterior
                float lastPerformance = elapsedAccomulatedPerformace / elapsedPerfectPerformance;

                // Sumamos la evaluación hecha al total
                totalAccomulatedPerformance += elapsedAccomulatedPerformace;
                totalPerfectPerformance += elapsedPerfectPerformance;
                elapsedAccomulatedPerformace = 0;
                elapsedPerfectPerformance = 0;

                // The slider shows the score of the current frame.
                DRHud.Instance.curveSlider.ShowCurveSliderAddScore(currentColorPerformance);
                lastTimeEvaluated = Time.timeSinceLevelLoad;
            }

            // Moves part of the way toward the target each frame, so the zone glides rather than
            // jumps.
            currentZonePosition = Mathf.SmoothStep(currentZonePosition, newZonePosition, Time.deltaTime * 5f);

            // Actualizamos la posición de las zonas de curva y de la flecha
            DRHud.Instance.curveSlider.UpdateZonesPosition(currentZonePosition);
            DRHud.Instance.curveSlider.UpdateArrow(DRInput.Instance.SmoothAccelerometerXorZ);
        }

        // Consigue la puntuación normalizada
        public float GetNormalizedScore()
        {
            if (!played)
            {
                return 0;
            }

            // Race-wide CURVE over CURVE_MAX; curves of 40/60 and 50/60 give 90 / 120 = 0.75.
            return GetAverageScore() / myOwner.ScoreSystem.GetScore(ScoreTypes.CURVE_MAX).Value;
        }

        // Consigue el score acumulado en el estado curva con el slider
        public float GetAverageScore()
        {
            if (!played)
            {
                return 0;
            }
            return myOwner.ScoreSystem.GetScore(ScoreTypes.CURVE).Value;
        }

        public PlayerActionQuality GetAverageQuality()
        {
            if (!played)
            {
                return PlayerActionQuality.NONE;
            }
            return GetQualityAction(GetNormalizedScore());
        }

        // Obtiene la calidad de la curva dependiendo de la puntuación que hayamos tenido en ella
        private float GetQuality(CurveSlider.CurveColor _col)
        {
            switch (_col)
            {
                case CurveSlider.CurveColor.GREEN:
                    return PERFECT_SCORE;
                case CurveSlider.CurveColor.YELLOW:
                    return GOOD_SCORE;
                default:
                    return BAD_SCORE;
            }
        }

        // Devuelve la calidad que ha tenido la curva teniendo en cuenta la cantidad de tiempo perfecta que hemos estado en ella
        private PlayerActionQuality GetQualityAction(float _performance)
        {
            // Above 0.9 is EXCELLENT, above 0.5 GOOD, above 0.3 FAIR, otherwise FAIL.
            if (_performance > 0.9f)
            {
                return PlayerActionQuality.EXCELLENT;
            }
            if (_performance > 0.5f)
            {
                return PlayerActionQuality.GOOD;
            }
            if (_performance > 0.3f)
            {
                return PlayerActionQuality.FAIR;
            }

            return PlayerActionQuality.FAIL;
        }

        // Prepara las distancias necesarias para que el enemigo esté en paralelo al jugador
        public void PrepareCarDistances(bool _transition)
        {
            // true is used by TransitionIntroState to bring the cars side by side before the curve
            // starts; false, passed from Enter, switches the controller off.
            if (_transition)
            {
                myOwner.distanceController.enabled = true;
                myOwner.distanceController.targetDistance = 0;
                myOwner.distanceController.ToggleRandom(false);
            }
            else
            {
                myOwner.distanceController.enabled = false;
            }
        }
    }

    /// <summary>
    /// Combat phase with the enemy attacking and the player defending, while the distance
    /// controller holds enemyTargetDistance with random variation and collision avoidance. Time
    /// spent accumulates in TimeDefending. Whether the player left while aiming is passed to Defend
    /// on the next entry.
    /// </summary>
    [Serializable]
    public class DefenseState : FSM.FSMState
    {
        /// <summary>
        /// Target distance for the distance controller; AttackingState uses its own value.
        /// </summary>
        public float enemyTargetDistance = -10;
        [HideInInspector]
        public bool played = false;
        private float timeWhenEnter;
        private GameMode myOwner;
        public float noiseChangeVelocity;
        public float TimeDefending { get; private set; }
        /// <summary>
        /// Set on Exit when the player's FSM is in playerAimingState, then passed to Defend on the
        /// next Enter.
        /// </summary>
        private bool onEnterGoToSecondary = false;

        public override void Init()
        {
            base.Init();
            played = false;
            myOwner = owner as GameMode;
        }

        public override void Enter(Hashtable _parameters)
        {
            played = true;

            PrepareCarDistances();

            myOwner.EnemyVehicle.Attack(false);
            myOwner.PlayerVehicle.Defend(onEnterGoToSecondary);

            DRHud.Instance.ToggleDefend(true, myOwner.AvailablePowerUp);

            // The cursor is hidden during combat and shown again on Exit.
            Screen.showCursor = false;
            // Copies this state's noise speed, as scaled by MultiplyCameraNoise, to the camera's
            // follow state.
            myOwner.cameraController.followState.noiseChangeVelocity = noiseChangeVelocity;
            timeWhenEnter = Time.timeSinceLevelLoad;
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);
            DRHud.Instance.ToggleDefend(false, myOwner.AvailablePowerUp);
            Screen.showCursor = true;
            TimeDefending += (Time.timeSinceLevelLoad - timeWhenEnter);

            // Collision avoidance, enabled by PrepareCarDistances, is switched off when leaving.
            myOwner.distanceController.collisionAvoidance = false;

            onEnterGoToSecondary = myOwner.PlayerVehicle.Fsm.GetCurrentState() == (myOwner.PlayerVehicle as PlayerVehicle).playerAimingState;
        }

        public void PrepareCarDistances()
        {
            myOwner.distanceController.enabled = true;
            myOwner.distanceController.collisionAvoidance = true;
            myOwner.distanceController.targetDistance = enemyTargetDistance;
            myOwner.distanceController.ToggleRandom(true);
        }

        /// <summary>
        /// With an opponent, the camera anchors on the CopilotPlayerCamera object and looks at the
        /// enemy, using the anchor's primaryWeaponOffset or (1, 1, -2.4). Without one it looks at
        /// the player's car from (1, 1, -2).
        /// </summary>
        public void SetCameraForState(float _time = 0)
        {
            if (myOwner.EnemyVehicle.IsInitialized())
            {
                GameObject playerCameraTarget = GameObject.FindWithTag("CopilotPlayerCamera");
                CameraAnchorOffsets cao = playerCameraTarget.GetComponent<CameraAnchorOffsets>();

                Transform anchorTransform = null;
                Vector3 positionOffset = Vector3.zero;

                if (playerCameraTarget != null)
                {
                    anchorTransform = playerCameraTarget.transform;
                }
                else
                {
                    Debug.LogError("[ERROR] No game object with tag CopilotPlayerCamera found");
                }

                if (cao != null)
                {
                    positionOffset = cao.primaryWeaponOffset;
                }
                else
                {
                    positionOffset = new Vector3(1, 1, -2.4f);
                }

                myOwner.cameraController.GoDefense(
                anchorTransform,
                myOwner.EnemyVehicle.CarTransform,
                positionOffset,
                new Vector3(0, 1.5f, 0),
                true,
                _time);
            }
            else
            {
                myOwner.cameraController.GoDefense(
                GameObject.FindWithTag("CopilotPlayerCamera").transform,
                myOwner.PlayerVehicle.CarTransform,
                new Vector3(1, 1, -2),
                new Vector3(0, 1.5f, 0),
                false,
                _time);
            }
        }
    }

    /// <summary>
    /// Combat phase mirrored from defense: the enemy defends and the player attacks. Distance,
    /// cursor, camera noise and aiming carry-over are handled the same way, and time spent
    /// accumulates in TimeAttacking.
    /// </summary>
    [Serializable]
    public class AttackingState : FSM.FSMState
    {
        public float enemyTargetDistance = 10;
        [HideInInspector]
        public bool played = false;
        public float TimeAttacking { get; private set; }
        private float timeWhenEnter;
        private GameMode myOwner;
        public float noiseChangeVelocity;
        private bool onEnterGoToSecondary = false;

        public override void Init()
        {
            base.Init();
            played = false;
            myOwner = owner as GameMode;
        }

        public override void Enter(Hashtable _parameters)
        {
            played = true;

            PrepareCarDistances();

            myOwner.EnemyVehicle.Defend(false);
            myOwner.PlayerVehicle.Attack(onEnterGoToSecondary);

            DRHud.Instance.ToggleAttacking(true, myOwner.AvailablePowerUp);

            Screen.showCursor = false;
            myOwner.cameraController.followState.noiseChangeVelocity = noiseChangeVelocity;
            timeWhenEnter = Time.timeSinceLevelLoad;
        }

        public void SetCameraForState(float _time = 0)
        {
            if (myOwner.EnemyVehicle.IsInitialized())
            {
                // Anchors on the player's CameraAnchorOffsets, or on the car itself with offset
                // (2, 1.5, 0) when there is none. Without an opponent the camera looks at the
                // player's car.
                CameraAnchorOffsets cao = (myOwner.PlayerVehicle as PlayerVehicle).CameraAnchorOffsets;
                Vector3 positionOffset = Vector3.zero;
                Transform anchorTransform = null;

                if (cao != null)
                {
                    anchorTransform = cao.transform;
                    positionOffset = cao.primaryWeaponOffset;
                }
                else
                {
                    Debug.LogError("[ERROR] No GameObject with WeaponsCamera tag has been found in the scene");
                    anchorTransform = myOwner.PlayerVehicle.CarTransform;
                    positionOffset = new Vector3(2, 1.5f, 0);
                }

                myOwner.cameraController.GoDefense(
                anchorTransform,
                myOwner.EnemyVehicle.CarTransform,
                positionOffset,
                new Vector3(0, 1.5f, 0),
                true,
                _time);
            }
            else
            {
                myOwner.cameraController.GoDefense(myOwner.PlayerVehicle.CarTransform, myOwner.PlayerVehicle.CarTransform, new Vector3(1.5f, 2, -.5f), new Vector3(0, 1.5f, 0), false, _time);
            }
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);
            DRHud.Instance.ToggleAttacking(false, myOwner.AvailablePowerUp);
            Screen.showCursor = true;
            TimeAttacking += (Time.timeSinceLevelLoad - timeWhenEnter);

            myOwner.distanceController.collisionAvoidance = false;

            onEnterGoToSecondary = myOwner.PlayerVehicle.Fsm.GetCurrentState() == (myOwner.PlayerVehicle as PlayerVehicle).playerAimingState;
        }

        /// <summary>
        /// Sets target distance, randomization, enable and collision avoidance; called on Enter and
        /// by TransitionIntroState ahead of an attack.
        /// </summary>
        public void PrepareCarDistances()
        {
            myOwner.distanceController.targetDistance = enemyTargetDistance;
            myOwner.distanceController.ToggleRandom(true);
            myOwner.distanceController.enabled = true;
            myOwner.distanceController.collisionAvoidance = true;
        }
    }

    /// <summary>
    /// Cinematic lead-in to the next mode. It suspends the power-up, puts both cars in their
    /// running state, reads the upcoming mode from the trigger's next-mode trigger, switches to the
    /// trigger's camera, pre-sets car distances for that mode and shows its label. Exit re-enables
    /// the power-up only if it was on at entry.
    /// </summary>
    [Serializable]
    public class TransitionIntroState : FSM.FSMState
    {
        GameMode myOwner;
        private bool isPowerUpActive;

        public override void Init()
        {
            base.Init();

            myOwner = owner as GameMode;
        }

        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);

            // Default FOV
            myOwner.cameraController.ResetFOV(1);

            // continue on new mode if powerup is not active
            if (myOwner.AvailablePowerUp != null)
            {
                // Whether the power-up was on is saved for Exit before it is disabled.
                isPowerUpActive = myOwner.AvailablePowerUp.IsEnabled();
            }
            myOwner.DisablePowerUp();

            // Pone a los coches en el estado de entrada que tengan configurado
            myOwner.PlayerVehicle.Running();
            myOwner.EnemyVehicle.Running();

            // Le preguntamos por el trigger con las propiedades
            TransitionTrigger tt = _parameters["transitionTrigger"] as TransitionTrigger;

            // Cogemos la cámara del tridder a reproducir
            TransitionTrigger.CinematicCamera ccs = tt.GetCinematicCamera();

            // Pillamos el modo en el que estará el jugador al final del tridder
            myOwner.gameModeAfterTransition = tt.nextModeTrigger.GetNewGameMode();

            // Cogemos el objetivo
            Transform target = GameObject.FindGameObjectWithTag("TransformBetweenCars").transform;

            // Le pasamos al mando la cámara a utilizar
            if (ccs != null)
            {
                Transform followTarget = null;
                // A fixed rotation looks along the anchor's forward with nothing to follow;
                // otherwise the camera tracks the point between the cars.
                if (!ccs.fixedRotation)
                {
                    followTarget = target;
                }
                else
                {
                    myOwner.cameraController.CameraSimpleLookAt(ccs.cameraAnchor.forward);
                }

                myOwner.cameraController.ChangeThirdCamera(ccs.cameraAnchor, followTarget, Vector3.zero, Vector3.zero);
            }

            // Each mode's distance setup runs now, so the cars are already in formation when
            // ChangeMode enters that mode.
            switch (myOwner.gameModeAfterTransition)
            {
                case GameModeTypes.ATTACK:
                    myOwner.attackingState.PrepareCarDistances();
                    break;
                case GameModeTypes.DEFENSE:
                    myOwner.defenseState.PrepareCarDistances();
                    break;
                case GameModeTypes.CHARGE:
                    myOwner.chargingState.PrepareCarDistances();
                    break;
                case GameModeTypes.CURVE:
                    myOwner.curveState.PrepareCarDistances(true);
                    break;
                default:
                    break;
            }

            DRHud.Instance.ToggleIntro(true);
            DRHud.Instance.ShowLabel(DRHud.MESSAGE_TYPE.GAME_MODE, myOwner.gameModeAfterTransition.ToString(), 2, 0.75f);
        }

        public override void Exit(FSM.FSMState _nextState)
        {

            // Restore power up
            if (isPowerUpActive)
            {
                myOwner.EnablePowerUp();
            }
        }
    }

    /// <summary>
    /// Slow-motion finishing shot. Init hooks damage calculation on every player and copilot
    /// weapon. When a hit would kill the enemy, the handler picks the killing weapon, rigs its
    /// weapon set to fire aimed single shots, makes the enemy invulnerable and enters this state.
    /// Update holds the triggers until one bullet is made lethal (the first aimed at the enemy for
    /// heavy weapons, the fourth counted shot for others); the camera follows it and the kill moves
    /// on to RaceEndState. A skip button and a 20 s timeout kill the enemy directly.
    /// </summary>
    [Serializable]
    public class BulletTimeState : FSM.FSMState
    {
        GameMode myOwner;
        /// <summary>
        /// Shots seen by HandleOnBulletShoot, compared against bulletsBeforeFollow for non-heavy
        /// weapons.
        /// </summary>
        private int bulletsCanKillCounter = 0;
        /// <summary>
        /// With 4, the shot at counter 2 slows the fire rate and the shot at counter 3 becomes
        /// lethal.
        /// </summary>
        private readonly static float bulletsBeforeFollow = 4;
        public Bullet bulletForNormalWeapons;
        /// <summary>
        /// Weapon whose hit started bullet time and whose shots are watched; killerWeaponCollection
        /// is its whole set, whose triggers are held.
        /// </summary>
        private Weapon killerWeapon;
        private Weapon[] killerWeaponCollection;
        public float minTime = 3f;
        public AudioClip bulletTimeShootSound;
        public AudioClip lastShootSound;
        public AudioClip flyThroughSound;
        private AudioSource flyThroughAudioSource;
        /// <summary>
        /// After this many seconds in the state, the enemy is killed and the race ends.
        /// </summary>
        private static readonly float SECURITY_MAX_TIME = 20.0f;
        /// <summary>
        /// Set once the lethal bullet is followed; Update then releases the triggers.
        /// </summary>
        private bool killerBulletLuanched = false;
        /// <summary>
        /// Aim helper created in BulletTimeSetup and assigned to every rigged weapon.
        /// </summary>
        private WeaponTargetCaster targetCaster;
        /// <summary>
        /// Aim point, set from the lethal hit and replaced by a point 0.8 above the enemy when the
        /// caster's ray hits nothing.
        /// </summary>
        private Vector3 hitPoint;

        /// <summary>
        /// Camera offsets for non-heavy player weapons; Enter picks one at random for the whole
        /// sequence.
        /// </summary>
        private readonly Vector3[] positionOffsets = new Vector3[] { new Vector3(1.5f, -0.2f, 1.5f),
                                                                     new Vector3(1.5f, -0.2f, 0.5f),
                                                                     new Vector3(0f, 3.5f, -1),
                                                                     new Vector3(0f, 1.3f, -2),
                                                                     new Vector3(1.3f, -0.3f, -2),
                                                                     new Vector3(2.5f, -0.3f, 0)};

        public override void Init()
        {
            base.Init();

            myOwner = owner as GameMode;
            // Subscribing at Init means every damage calculation of the race is checked for a
            // killing hit.
            SuscribeToWeapons();
        }

        private int offsetIndex = 0;
        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);

            myOwner.cameraController.ResetFOV(1);
            DRHud.Instance.ToggleIntro(false);
            myOwner.PlayerVehicle.BulletTime(false);
            myOwner.EnemyVehicle.BulletTime(true);

            offsetIndex = UnityEngine.Random.Range(0, positionOffsets.Length);

            bool isCopilot = false;
            if (myOwner.PlayerVehicle.Copilot != null)
            {
                isCopilot = myOwner.PlayerVehicle.Copilot.gameObject.activeSelf;
            }

            Vector3 positionOffset = GetPositionOffset(killerWeapon, offsetIndex, isCopilot);
            Vector3 rotationOffset = GetRotationOffset(killerWeapon, offsetIndex, isCopilot);
            myOwner.cameraController.BulletTime(null, killerWeapon.shootPoint, myOwner.EnemyVehicle.CarTransform, positionOffset, rotationOffset);

            // Sound pitch is lowered for the slow sequence and reset on Exit.
            SoundManager.Instance.SetPitch(0.7f);

            // Unhooked now so further hits cannot start bullet time again.
            UnsuscribeToWeapons();

            if (Blackboard.saveGame.music)
            {
                MusicManager.Instance.SetVolume(MusicManager.Instance.defaultVolume * 0f, 2f);
            }

            myOwner.cameraController.GetComponent<HitDistortionEffect>().enabled = false;

            // Start Bullettime dof
            if (Camera.main != null)
            {
                Camera.main.GetComponent<DoFController>().ChangeDoF(0.5f, DoFController.DOF_CONFIGS.BulletTime, false);
            }

            // Remembers the state the kill happened in.
            myOwner.LatestGameModeBeforeEnd = fsm.GetPreviousState();
            myOwner.DisablePowerUp();
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);

            // Releases every trigger held during the sequence.
            foreach (Weapon weapon in killerWeaponCollection)
            {
                weapon.ReleaseTrigger();
            }

            (myOwner.EnemyVehicle as EnemyVehicle).ToggleIas(false);
            (myOwner.EnemyVehicle as EnemyVehicle).Weapons.ToggleMainWeapons(false);
            (myOwner.EnemyVehicle as EnemyVehicle).Weapons.ToggleSecondaryWeapon(false);

            if (flyThroughAudioSource != null)
            {
                flyThroughAudioSource.Stop();
            }

            SoundManager.Instance.SetPitch(1f);
            Time.fixedDeltaTime = myOwner.originalFixedDeltaTime;

            if (Camera.main != null)
            {
                Camera.main.GetComponent<DoFController>().SetTarget(myOwner.EnemyVehicle.CarTransform);
                Camera.main.GetComponent<DoFController>().ChangeDoF(0.1f, DoFController.DOF_CONFIGS.None, false);
            }

            // Exit returns the time scale and physics step to their defaults.
            Time.timeScale = Blackboard.Instance.defaultTimeScale;
        }

        /// <summary>
        /// Nothing is hooked without an opponent, so bullet time cannot start in such races.
        /// </summary>
        private void SuscribeToWeapons()
        {
            if (!myOwner.EnemyVehicle.IsInitialized())
                return;

            foreach (var weapon in myOwner.PlayerVehicle.Weapons.MainWeapons)
            {
                weapon.OnDamageCalculated += HandlePrimaryDamageCalculated;
            }
            foreach (var weapon in myOwner.PlayerVehicle.Weapons.SecondaryWeapons)
            {
                weapon.OnDamageCalculated += HandleSecondaryDamageCalculated;
            }

            if (myOwner.PlayerVehicle.Copilot != null)
            {
                foreach (var weapon in myOwner.PlayerVehicle.Copilot.weaponCollection.MainWeapons)
                {
                    weapon.OnDamageCalculated += HandlePrimaryCopilotDamageCalculated;
                }
                foreach (var weapon in myOwner.PlayerVehicle.Copilot.weaponCollection.SecondaryWeapons)
                {
                    weapon.OnDamageCalculated += HandleSecondaryCopilotDamageCalculated;
                }
            }
        }

        private void UnsuscribeToWeapons()
        {
            foreach (var weapon in myOwner.PlayerVehicle.Weapons.MainWeapons)
            {
                weapon.OnDamageCalculated -= HandlePrimaryDamageCalculated;
            }
            foreach (var weapon in myOwner.PlayerVehicle.Weapons.SecondaryWeapons)
            {
                weapon.OnDamageCalculated -= HandleSecondaryDamageCalculated;
            }

            if (myOwner.PlayerVehicle.Copilot != null)
            {
                foreach (var weapon in myOwner.PlayerVehicle.Copilot.weaponCollection.MainWeapons)
                {
                    weapon.OnDamageCalculated -= HandlePrimaryCopilotDamageCalculated;
                }
                foreach (var weapon in myOwner.PlayerVehicle.Copilot.weaponCollection.SecondaryWeapons)
                {
                    weapon.OnDamageCalculated -= HandleSecondaryCopilotDamageCalculated;
                }
            }
        }

        public override void Update()
        {
            base.Update();

            bool isCopilot = false;
            if (myOwner.PlayerVehicle.Copilot != null)
            {
                isCopilot = myOwner.PlayerVehicle.Copilot.gameObject.activeSelf;
            }

            // Mientras no se haya lanzado la bala final mantenemos el gatillo pulsado, después lo soltamos
            if (killerWeaponCollection != null)
            {
                // Triggers stay pressed until the lethal bullet is launched, then are released.
                if (!killerBulletLuanched)
                {
                    foreach (Weapon weapon in killerWeaponCollection)
                    {
                        weapon.PressTrigger();
                    }
                }
                else
                {
                    foreach (Weapon weapon in killerWeaponCollection)
                    {
                        weapon.ReleaseTrigger();
                    }
                }
            }

            if (targetCaster != null)
            {
                RaycastHit hit = targetCaster.GetRaycastHit();
                // A ray that hits nothing falls back to 0.8 above the enemy's origin; a hit leaves
                // hitPoint as it was.
                if (hit.transform == null)
                {
                    hitPoint = myOwner.EnemyVehicle.CarTransform.position + myOwner.EnemyVehicle.CarTransform.up * 0.8f;
                }
                // Points the caster, and through it the rigged weapons, at the aim point; an
                // active copilot aims there too.
                targetCaster.transform.LookAt(hitPoint);
                if (isCopilot)
                {
                    myOwner.PlayerVehicle.Copilot.SetAimingPoint(hitPoint);
                }
            }

            // After minTime the skip button shows. Removing the handler before adding it keeps a
            // single subscription even though this runs every frame.
            if (fsm.GetTimeInCurrentState() >= minTime)
            {
                DRHud.Instance.skipBulletTime.SetActive(true);
                UIEventListener skipListener = DRHud.Instance.skipBulletTime.GetComponent<UIEventListener>();
                skipListener.onClick -= OnSkipTouched;
                skipListener.onClick += OnSkipTouched;
            }

            //Fail Safe Time
            if (fsm.GetTimeInCurrentState() >= SECURITY_MAX_TIME)
            {
                Debug.LogError("Something is wrong, exiting from BulletTime using timeOut");
                // The timeout kills the enemy with 99999 damage and enters race end as a player
                // win.
                myOwner.EnemyVehicle.LifeModule.ApplyDamage(99999f, killerWeapon.gameObject, null, Vector3.zero, Vector3.zero, true, LifeModule.DamageTypes.NONE);
                fsm.ChangeState(myOwner.raceEndState, new Hashtable() { { "HasPlayerWin", true } });
            }
        }

        private float HandlePrimaryDamageCalculated(Weapon _weapon, Transform _target, Vector3 _point, float _damage, LifeModule _lifeModule, HitElementInfo _hitInfo)
        {
            // On a killing hit, instant weapons return 0 damage through the return value, and the
            // rigged bullets deliver the kill instead.
            if (IsGoingToKillEnemy(_damage))
            {
                if (_weapon.instant)
                    _damage = 0;

                // Reset
                killerWeapon = null;

                //Si hay más de un arma principal sólo cogemos la de la derecha, y las demás las anulamos
                if (myOwner.PlayerVehicle.Weapons.MainWeapons.Length > 1)
                {
                    // With several main weapons, the first one at positive local x becomes the
                    // killer and every other one's weaponDamage is set to 0, so only that weapon
                    // deals damage in the sequence.
                    foreach (Weapon weapon in myOwner.PlayerVehicle.Weapons.MainWeapons)
                    {
                        if (weapon.transform.localPosition.x > 0 && killerWeapon == null)
                        {
                            killerWeapon = weapon;
                        }
                        else
                        {
                            weapon.weaponDamage = 0;
                        }
                    }
                }

                // En caso de haber solo una o de haber algún error
                if (killerWeapon == null)
                {
                    // A single weapon, or none at positive x, falls back to the weapon that made
                    // the hit.
                    killerWeapon = _weapon;
                }

                killerWeaponCollection = myOwner.PlayerVehicle.Weapons.MainWeapons;
                BulletTimeSetup(killerWeaponCollection, _point);
            }

            return _damage;
        }

        public void OnSkipTouched(GameObject _sender)
        {
            DRHud.Instance.skipBulletTime.GetComponent<UIEventListener>().onClick -= OnSkipTouched;

            DRHud.Instance.skipBulletTime.SetActive(false);

            // Skip kills the enemy with 99999 damage and passes skipped, so RaceEndState opens the
            // end window at once.
            myOwner.EnemyVehicle.LifeModule.ApplyDamage(99999f, killerWeapon.gameObject, null, Vector3.zero, Vector3.zero, true, LifeModule.DamageTypes.NONE);
            fsm.ChangeState(myOwner.raceEndState, new Hashtable() { { "HasPlayerWin", true }, { "skipped", true } });
        }

        private float HandleSecondaryDamageCalculated(Weapon _weapon, Transform _target, Vector3 _point, float _damage, LifeModule _lifeModule, HitElementInfo _hitInfo)
        {
            if (IsGoingToKillEnemy(_damage))
            {
                if (_weapon.instant)
                    _damage = 0;

                killerWeapon = _weapon;
                killerWeaponCollection = myOwner.PlayerVehicle.Weapons.SecondaryWeapons;
                BulletTimeSetup(killerWeaponCollection, _point);
            }

            return _damage;
        }

        private float HandlePrimaryCopilotDamageCalculated(Weapon _weapon, Transform _target, Vector3 _point, float _damage, LifeModule _lifeModule, HitElementInfo _hitInfo)
        {
            if (IsGoingToKillEnemy(_damage))
            {
                if (_weapon.instant)
                    _damage = 0;

                killerWeapon = _weapon;
                killerWeaponCollection = myOwner.PlayerVehicle.Copilot.weaponCollection.MainWeapons;
                BulletTimeSetup(killerWeaponCollection, _point);
            }

            return _damage;
        }

        private float HandleSecondaryCopilotDamageCalculated(Weapon _weapon, Transform _target, Vector3 _point, float _damage, LifeModule _lifeModule, HitElementInfo _hitInfo)
        {
            if (IsGoingToKillEnemy(_damage))
            {
                if (_weapon.instant)
                    _damage = 0;

                killerWeapon = _weapon;
                killerWeaponCollection = myOwner.PlayerVehicle.Copilot.weaponCollection.SecondaryWeapons;
                BulletTimeSetup(killerWeaponCollection, _point);
            }

            return _damage;
        }

        private bool IsGoingToKillEnemy(float _damage)
        {
            var enemyLifeModule = myOwner.EnemyVehicle.LifeModule;
            // A killing hit means the life module is tagged Enemy and its current life is at or
            // below the damage; life 12 against damage 15 qualifies.
            bool isGoingToKillEnemy = enemyLifeModule.CompareTag("Enemy") && enemyLifeModule.GetCurrentLife() <= _damage;
            return isGoingToKillEnemy;
        }

        /// <summary>
        /// Creates a target caster at the camera, aimed at the hit, with the camera's cast mask and
        /// range, and rigs each weapon in the set. It then makes the enemy invulnerable so rigged
        /// shots cannot kill early, and enters bullet time.
        /// </summary>
        private void BulletTimeSetup(Weapon[] _weaponCollection, Vector3 _hitPosition)
        {
            targetCaster = new GameObject("BulletTime Target Caster", typeof(WeaponTargetCaster)).GetComponent<WeaponTargetCaster>();
            targetCaster.transform.position = myOwner.cameraController.transform.position;
            targetCaster.transform.LookAt(_hitPosition);
            targetCaster.castMask = myOwner.cameraController.castMask;
            targetCaster.maxCastDistance = myOwner.cameraController.maxCastDistance;
            foreach (Weapon weapon in _weaponCollection)
            {
                HackWeapon(weapon, targetCaster);
            }
            myOwner.EnemyVehicle.LifeModule.invulnerable = true;

            hitPoint = _hitPosition;

            killerWeapon.OnBulletShoot += HandleOnBulletShoot;
            ChangeState(myOwner.bulletTimeState);
        }

        private void HackWeapon(Weapon _weapon, WeaponTargetCaster _targetCaster)
        {
            if (_weapon.instant)
            {
                // Instant weapons are turned into projectile weapons so there is a bullet to
                // follow. A SpecialBullet's bullet-time bullet replaces the field and stays there
                // for later weapons.
                if (_weapon.GetComponent<SpecialBullet>() != null)
                {
                    bulletForNormalWeapons = _weapon.GetComponent<SpecialBullet>().bulletForBulletTime;
                }
                _weapon.shootPoint.GetComponent<AudioSource>().loop = false;
                _weapon.shootPoint.GetComponent<AudioSource>().Stop();
                _weapon.bullet = bulletForNormalWeapons;
                _weapon.instant = false;
            }

            // Single, fast, aimed shots with a near-endless magazine and a fixed tight spread,
            // fired on the Projectile layer through the shared caster.
            _weapon.singleShoot = true;
            _weapon.preCalculateDamage = true;
            _weapon.fireRate = 0.02f;
            _weapon.startingTime = 0f;
            _weapon.magazineCapacity = 9999;
            _weapon.ReloadCompleted(true);

            _weapon.shootSound = bulletTimeShootSound;
            _weapon.minSpread = 0.01f;
            _weapon.maxSpread = _weapon.minSpread;
            _weapon.manageSpreadManually = true;
            _weapon.SetSpreadManually(0);

            _weapon.bulletsLayer = "Projectile";

            _weapon.targetCaster = _targetCaster;

            _weapon.PressTrigger();
        }

        /// <summary>
        /// Counts the killer weapon's shots. For heavy weapons, the first bullet aimed at the enemy
        /// gets 100000 damage, the enemy loses invulnerability, and the camera follows after a
        /// short delay. For other weapons, the shot at counter 2 slows the fire rate by 0.005, and
        /// any shot at counter 3 or more becomes lethal and is followed. Shots with no bullet or
        /// target return before counting.
        /// </summary>
        private void HandleOnBulletShoot(Vector3 _shotDirection, Weapon _who, Transform _target)
        {
            Weapon lastShoot = killerWeapon;
            Bullet lastBullet = lastShoot.LastShot;

            if (lastBullet == null || _target == null)
                return;

            Transform lastBulletTarget = lastBullet.GetTarget();
            if (lastShoot != killerWeapon)
                return;

            if (lastBulletTarget.CompareTag("Enemy"))
            {
                if (lastShoot.damageType == LifeModule.DamageTypes.HEAVY)
                {
                    Missile missile = lastBullet as Missile;
                    lastBullet.HackDamage(100000f);
                    myOwner.EnemyVehicle.LifeModule.invulnerable = false;
                    // The delay is 0.45 times the current frame's delta time.
                    myOwner.StartCoroutine(FollowBulletWithDelay(lastBullet, 0.45f * Time.deltaTime));
                }
                else if (lastShoot.damageType != LifeModule.DamageTypes.HEAVY && bulletsCanKillCounter == bulletsBeforeFollow - 2)
                {
                    killerWeapon.fireRate += 0.005f;
                }
                else if (lastShoot.damageType != LifeModule.DamageTypes.HEAVY && bulletsCanKillCounter >= bulletsBeforeFollow - 1)
                {
                    lastBullet.HackDamage(100000f);
                    myOwner.EnemyVehicle.LifeModule.invulnerable = false;
                    FollowBullet(lastBullet);
                    SoundManager.Instance.PlaySound(lastShootSound, false);
                }
            }

            bulletsCanKillCounter++;
        }

        private void FollowBullet(Bullet _bullet)
        {
            bool isCopilot = false;
            if (myOwner.PlayerVehicle.Copilot != null)
            {
                isCopilot = myOwner.PlayerVehicle.Copilot.gameObject.activeSelf;
            }

            Vector3 positionOffset = GetPositionOffset(killerWeapon, offsetIndex, isCopilot);
            Vector3 rotationOffset = GetRotationOffset(killerWeapon, offsetIndex, isCopilot);
            // The camera follows the bullet from its weapon's shoot point to its target, with the
            // same offsets as in Enter.
            myOwner.cameraController.BulletTime(_bullet.transform, _bullet.GetSourceWeapon().shootPoint, _bullet.GetTarget(), positionOffset, rotationOffset);
            // No more shots are watched; from here the enemy's kill event ends the sequence.
            killerWeapon.OnBulletShoot -= HandleOnBulletShoot;
            myOwner.EnemyVehicle.LifeModule.OnKill += HandleOnKill;

            flyThroughAudioSource = SoundManager.Instance.PlaySound(flyThroughSound, true);
            flyThroughAudioSource.pitch = 1;

            killerBulletLuanched = true;
        }

        private IEnumerator FollowBulletWithDelay(Bullet _bullet, float _delay)
        {
            // Set before the wait so the triggers are released during it.
            killerBulletLuanched = true;
            yield return new WaitForSeconds(_delay);
            FollowBullet(_bullet);
        }

        private void HandleOnKill(GameObject _killer, Vector3 _hitPosition, Vector3 _hitNormal)
        {
            // Desuscribimos el kill
            myOwner.EnemyVehicle.LifeModule.OnKill -= HandleOnKill;

            // Unhooked first, so a later kill event cannot start a second race end.
            myOwner.StartCoroutine(DelayedHandleOnKill(0));
        }

        private IEnumerator DelayedHandleOnKill(float _delay)
        {
            yield return new WaitForSeconds(_delay);
            ChangeState(myOwner.raceEndState, new Hashtable() { { "HasPlayerWin", true } });
        }

        private Vector3 GetPositionOffset(Weapon _weapon, int _index, bool _isCopilot)
        {
            Vector3 positionOffset = Vector3.zero;
            if (_isCopilot)
            {
                // Fixed offsets for an active copilot and for heavy weapons; other weapons use the
                // random pick from positionOffsets.
                positionOffset = Vector3.forward * 0.7f + Vector3.up * 1.7f + Vector3.right * 1.9f;
            }
            else if (_weapon.damageType == LifeModule.DamageTypes.HEAVY)
            {
                positionOffset = Vector3.forward * 1.5f + Vector3.right * 1.5f + Vector3.up * -0.2f;
            }
            else
            {
                positionOffset = positionOffsets[_index];
            }

            return positionOffset;
        }

        private Vector3 GetRotationOffset(Weapon _weapon, int _index, bool _isCopilot)
        {
            Vector3 rotationOffset = Vector3.zero;
            if (_isCopilot)
            {
                rotationOffset = Vector3.zero;
            }
            else
            {
                rotationOffset = Vector3.zero;
            }

            return rotationOffset;
        }
    }

    /// <summary>
    /// Final state. It records the win or loss, ends both vehicles' runs, reports to the campaign,
    /// updates the save-game counters and accumulated score, and posts that score. It then either
    /// opens the end window at once (skipped) or after timeToLaunchGameOverWindow with a camera
    /// zoom.
    /// </summary>
    [Serializable]
    public class RaceEndState : FSM.FSMState
    {
        GameMode myOwner;
        private bool endLap;
        bool playerWins;
        bool skipped;
        /// <summary>
        /// Delay before the end window; halved on Enter when there is no opponent, so 6 becomes 3.
        /// </summary>
        public float timeToLaunchGameOverWindow = 6.0f;

        public float RaceTime { get; private set; }

        public override void Init()
        {
            base.Init();

            myOwner = owner as GameMode;
        }

        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);
            DRHud.Instance.PauseToggle = false;

            // Resets camera field of view
            myOwner.cameraController.ResetFOV(1);

            // Every caller in this class passes HasPlayerWin; EndLap is optional and only
            // VehicleDeath and EndGame pass it.
            playerWins = (bool)_parameters["HasPlayerWin"];

            new EventTracker.VehicleKilledTrackingInfo(!playerWins);

            Blackboard.applicationQuitDetail = playerWins ? "WIN" : "LOOSE";

            // Without EndLap, endLap keeps its previous value, which is false on the first entry.
            if (_parameters.ContainsKey("EndLap"))
            {
                endLap = (bool)_parameters["EndLap"];
            }

            // Asignamos a cada estado del vehículo si se ha ganado o no para poder tomar sus propias decisiones
            myOwner.PlayerVehicle.RaceEnds(endLap);
            myOwner.EnemyVehicle.RaceEnds(endLap);

            CampaignManager campaignManager = FindObjectOfType<CampaignManager>();

            if (campaignManager != null)
            {
                // The campaign receives the averaged normalized race score.
                campaignManager.EndRace(CampaignManager.SelectedRace, playerWins, myOwner.GetRaceScore(true));
            }

            if (Blackboard.saveGame.music)
            {
                MusicManager.Instance.SetVolume(MusicManager.Instance.defaultVolume * 0.3f, 2f);
            }

            if (!myOwner.EnemyVehicle.IsInitialized())
            {
                timeToLaunchGameOverWindow /= 2;
            }

            // Race time measured from AccelerationState's start stamp.
            RaceTime = Time.timeSinceLevelLoad - myOwner.raceStartTime;

            if (myOwner.LatestGameModeBeforeEnd == null)
            {
                myOwner.LatestGameModeBeforeEnd = fsm.GetPreviousState();
            }

            // A power-up that was never used is tracked here with the level time and this state's
            // name.
            if (myOwner.AvailablePowerUp != null && !myOwner.powerUpUsed)
            {
                EventTracker.UsedPowerUpTrackingInfo eventTracker = new EventTracker.UsedPowerUpTrackingInfo(myOwner.AvailablePowerUp.nameKey, Time.timeSinceLevelLoad, false, "RaceEndState");
            }
            myOwner.DisablePowerUp();

            if (playerWins)
            {
                SaveGame<DRSaveGame>.LoadedSaveGame.racesWon++;
            }
            else
            {
                SaveGame<DRSaveGame>.LoadedSaveGame.racesLost++;
            }

            // Adds the floored unnormalized race score, such as 210, to the running total that is
            // then posted to the leaderboard.
            SaveGame<DRSaveGame>.LoadedSaveGame.accumulatedScore += Mathf.FloorToInt(myOwner.GetRaceScore(false));
            int accumulatedScore = SaveGame<DRSaveGame>.LoadedSaveGame.accumulatedScore;

            myOwner.PostScores(accumulatedScore, Blackboard.Instance.androidGlobalLeaderboardId);
            // skipped comes from BulletTimeState's skip button, and the end window opens right
            // away.
            if (_parameters.ContainsKey("skipped"))
            {
                OnSkipTouched(null);
            }
            else
            {
                // The bullet-time skip button now opens the end window early; otherwise
                // DelayedEndGame opens it.
                DRHud.Instance.skipBulletTime.GetComponent<UIEventListener>().onClick += OnSkipTouched;
                myOwner.StartCoroutine(DelayedEndGame(timeToLaunchGameOverWindow, playerWins));
                // An end-of-lap finish zooms on the winner; a death zooms on the destroyed car
                // when an opponent exists.
                if (endLap)
                {
                    // Hace un zoom a la entrada del coche que ha ganado
                    Transform deathEntity = playerWins ? myOwner.PlayerVehicle.CarTransform : myOwner.EnemyVehicle.CarTransform;
                    myOwner.cameraController.Fsm.ChangeState(myOwner.cameraController.endLapState, new Hashtable { { "target", deathEntity } });
                }
                else if (myOwner.EnemyVehicle.IsInitialized())
                {
                    // Hace un zoom hacia la entidad que ha muerto
                    Transform deathEntity = playerWins ? myOwner.EnemyVehicle.CarTransform : myOwner.PlayerVehicle.CarTransform;
                    myOwner.cameraController.Fsm.ChangeState(myOwner.cameraController.deathState, new Hashtable { { "target", deathEntity } });
                }
            }
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);
        }

        void OnSkipTouched(GameObject _sender)
        {
            // The flag stops DelayedEndGame from opening the window a second time.
            skipped = true;
            DRHud.Instance.OpenEndGameWindow(playerWins, !myOwner.EnemyVehicle.IsInitialized());
            myOwner.cameraController.Fsm.ChangeState(myOwner.cameraController.idleState);
        }

        private IEnumerator DelayedEndGame(float _delay, bool _playerWins)
        {
            yield return new WaitForSeconds(_delay);
            if (!skipped)
            {
                DRHud.Instance.OpenEndGameWindow(_playerWins, !myOwner.EnemyVehicle.IsInitialized());
            }
        }
    }

    /// <summary>
    /// Delegate types for OnTutorialResume and OnTutorialPause.
    /// </summary>
    public delegate void TutorialResume();

    public delegate void TutorialPause();
}
