using UnityEngine;

// Tests of the campaign and the race derive from this: the selected and latest races are static and
// outlive the engine's reset, so they are cleared after each test.
public abstract class RaceTest : EngineTest
{
	public override void Dispose()
	{
		CampaignManager.DebugSelectRace(null);
		foreach (string name in new[] { "LatestWonRace", "LatestPlayedRace" })
		{
			typeof(CampaignManager).GetProperty(name).GetSetMethod(true).Invoke(null, new object[] { null });
		}
		base.Dispose();
	}
}

// The race scene, built with the engine stand-in as the scene file would hold it; the cars come from
// their prefabs (Resources/Cars) through the game's own SceneInitializer and CarBuilder.
// Use: RaceScene.StartGame() (the program's own start-up, a profile past the tutorial that owns and
// drives the default car, and what the menu leaves for the race: the tutorial manager and the music),
// select a race (CampaignManager.GetRace, or DebugSelectRace; a player without a copilot cannot
// defend), RaceScene.Build(), change scene values or add objects (Add, Track) while nothing is awake,
// then Wake(): the scene and its HUD wake and the intro begins. Launch() presses the start in the
// countdown; Mode() drives the cars through the transition and mode triggers, which the engine does
// not do by itself; Cross() and Collide() send a single trigger or collision.
// The track: a floor, a straight start track of 40 m from the start point along +z, and from its end
// a right-hand loop ("Loop", radius 40) that leads to itself; both have a CircuitWidth and a
// PathSelector that offers the loop in every mode. The cars' CarIA are held (controEnabled off) until
// the race starts them.
public class RaceScene
{
	public GameObject root;
	public GameMode mode;
	public SceneInitializer initializer;
	public PlayerVehicle player;
	public EnemyVehicle enemy;
	public CameraController camera;
	public DistanceController distance;
	public StartPoint startPoint;
	public Circuit startTrack;
	public Circuit loop;
	public StartLights lights;
	public TransitionTrigger transition;
	public GameModeTrigger modeTrigger;


	public static void StartGame()
	{
		EngineTest.Boot();
		Random.seed = 1;
		DRSaveGame save = Blackboard.saveGame;
		save.ForceOwnCar(Blackboard.Instance.defaultCar);
		save.EquipCar(Blackboard.Instance.defaultCar);
		TutorialManager tutorial = new GameObject("TutorialManager").AddComponent<TutorialManager>();
		tutorial.activeStage = TutorialManager.Stages.ENDED;
		GameObject music = new GameObject("Music");
		music.AddComponent<AudioSource>();
		music.AddComponent<MusicManager>();
	}

	public bool Ready
	{
		get { return mode.Fsm != null && mode.Fsm.GetCurrentState() != null; }
	}

	// The scene wakes on the first step, as a loaded scene does; the cars are built in
	// SceneInitializer's Start.
	public static RaceScene Build()
	{
		RaceScene s = new RaceScene();
		s.root = new GameObject("Scene");
		s.root.SetActive(false);

		GameObject floor = s.Add("Floor");
		floor.layer = LayerMask.NameToLayer("Floor");
		floor.tag = "FloorTarmac";
		floor.AddComponent<BoxCollider>().size = new Vector3(2000f, 1f, 2000f);
		floor.transform.position = new Vector3(0f, -0.5f, 0f);

		GameObject cam = s.Add("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<DepthOfFieldScatter>();
		cam.AddComponent<DoFController>();
		cam.AddComponent<HitDistortionEffect>().enabled = false;
		s.camera = cam.AddComponent<CameraController>();
		s.camera.castMask = LayerMask.GetMask("Enemy", "Floor");
		GameObject hudCamera = s.Add("HudCamera");
		hudCamera.tag = "HudCamera";
		hudCamera.AddComponent<Camera>();
		s.Add("TransformBetweenCars").tag = "TransformBetweenCars";
		s.Add("ShadersCooker").AddComponent<ShadersCooker>();

		GameObject powerUps = s.Add("PowerUps");
		foreach (System.Type type in new[] { typeof(PowerUpArmorPlates), typeof(PowerUpExtraDamage), typeof(PowerUpArmorAndDamage), typeof(PowerUpExtraAmmo), typeof(PowerUpXRay) })
		{
			((PowerUps)powerUps.AddComponent(type)).duration = 10f;
		}

		s.startTrack = s.Track("StartTrack", Vector3.zero, Vector3.zero, new Vector3(0f, 0f, 13f), new Vector3(0f, 0f, 27f), new Vector3(0f, 0f, 40f));
		s.loop = s.Track("Loop", new Vector3(0f, 0f, 40f), Loop(40f, 0f, 90f, 180f, 270f, 330f));
		s.loop.isSegment = false;
		foreach (Circuit c in new[] { s.startTrack, s.loop })
		{
			c.gameObject.AddComponent<CircuitWidth>().fixedOffset = 2f;
			PathSelector selector = c.gameObject.AddComponent<PathSelector>();
			selector.nextPossiblePaths = new[] { s.loop };
			selector.nextPossiblePathsCharge = new[] { s.loop };
			selector.nextPossiblePathsCurve = new[] { s.loop };
		}

		s.modeTrigger = s.Add("ModeTrigger", new Vector3(0f, 0f, 30f)).AddComponent<GameModeTrigger>();
		s.modeTrigger.possibleGameModes = new[] { GameModeTypes.ATTACK, GameModeTypes.DEFENSE };
		s.transition = s.Add("TransitionTrigger", new Vector3(0f, 0f, 20f)).AddComponent<TransitionTrigger>();
		s.transition.nextModeTrigger = s.modeTrigger;

		GameObject start = s.Add("StartPoint");
		s.startPoint = start.AddComponent<StartPoint>();
		s.startPoint.accelerationTrack = s.startTrack;
		s.startPoint.playerPosition = s.Add("PlayerPosition", new Vector3(-2f, 0f, 4f), start.transform).transform;
		s.startPoint.enemyPosition = s.Add("EnemyPosition", new Vector3(2f, 0f, 4f), start.transform).transform;

		GameObject lights = s.Add("StartLights");
		lights.tag = "StartLights";
		s.lights = lights.AddComponent<StartLights>();
		s.lights.redLight = s.Add("Red", Vector3.zero, lights.transform).transform;
		s.lights.yellowLight = s.Add("Yellow", Vector3.zero, lights.transform).transform;
		s.lights.greenLight = s.Add("Green", Vector3.zero, lights.transform).transform;

		GameObject distance = s.Add("DistanceController");
		s.distance = distance.AddComponent<DistanceController>();
		s.distance.accelerationCurve = new AnimationCurve(new Keyframe(-0.3f, -1f), new Keyframe(0.3f, 1f));
		s.distance.distanceOffsetMinMax = new MinMax { min = 0f, max = 2f };
		s.distance.timeForRandomOffset = new MinMax { min = 2f, max = 4f };
		s.Add("CarSpecsInitializer").AddComponent<CarSpecsInitializer>();

		GameObject game = s.Add("GameMode");
		s.mode = game.AddComponent<GameMode>();
		s.initializer = game.AddComponent<SceneInitializer>();
		s.initializer.primaryWeaponAimingIa = s.Add("PrimaryAim", Vector3.zero, game.transform).AddComponent<AimingIA>();
		s.initializer.secondaryWeaponAimingIa = s.Add("SecondaryAim", Vector3.zero, game.transform).AddComponent<AimingIA>();
		s.initializer.primaryCopilotAimingIa = s.Add("CopilotPrimaryAim", Vector3.zero, game.transform).AddComponent<AimingIA>();
		s.initializer.secondaryCopilotAimingIa = s.Add("CopilotSecondaryAim", Vector3.zero, game.transform).AddComponent<AimingIA>();
		game.AddComponent<DRScoreSystem>();
		game.AddComponent<RagdollController>();
		s.mode.countdownState.excellentScore = 100;
		s.mode.countdownState.goodScore = 50;
		s.mode.countdownState.tooEarlyScore = -20;
		s.mode.countdownState.tooLateScore = -10;
		s.mode.chargingState.scoreWhenExcellent = 100;
		s.mode.chargingState.scoreWhenGood = 50;
		s.mode.chargingState.scoreWhenEarly = -20;
		s.mode.chargingState.scoreWhenLate = -10;

		GameObject playerIa = s.Add("PlayerIA", Vector3.zero, game.transform);
		s.player = playerIa.AddComponent<PlayerVehicle>();
		s.player.bulletsLayer = "PlayerBullet";
		CarIA ia = playerIa.AddComponent<CarIA>();
		ia.nextPointDist = 0.5f;
		ia.controEnabled = false;
		GameObject enemyIa = s.Add("EnemyIA", Vector3.zero, game.transform);
		s.enemy = enemyIa.AddComponent<EnemyVehicle>();
		s.enemy.bulletsLayer = "Projectile";
		ia = enemyIa.AddComponent<CarIA>();
		ia.nextPointDist = 0.5f;
		ia.controEnabled = false;

		GameObject labels = s.Add("FloatingLabelManager");
		s.Add("UICamera", Vector3.zero, labels.transform).AddComponent<Camera>();
		GameObject label = s.Add("FloatingLabel", Vector3.zero, labels.transform);
		label.SetActive(false);
		label.AddComponent<FloatingLabel>().myLabel = label.AddComponent<UILabel>();
		labels.AddComponent<FloatingLabelManager>().floatingLabel = label.GetComponent<FloatingLabel>();
		return s;
	}

	// Wakes the scene, then steps until the race has begun (the intro).
	public RaceScene Wake()
	{
		root.SetActive(true);
		for (int i = 0; i < 30 && !Ready; i++)
		{
			EngineLoop.Step(1f / 60f);
		}
		return this;
	}

	// A car (the player's by default) enters the trigger: the engine sends no trigger messages.
	public void Cross(Component _trigger, VehicleFSM _car = null)
	{
		_trigger.SendMessage("OnTriggerEnter", (_car != null ? _car : player).CarTransform.GetComponent<Collider>());
	}

	// The player's car passes the transition trigger announcing the mode, then, half a second on,
	// both cars pass the mode trigger.
	public void Mode(GameModeTypes _mode, bool _isRight = false)
	{
		modeTrigger.newMode = _mode;
		modeTrigger.isRight = _isRight;
		Cross(transition);
		Step(0.5f);
		Cross(modeTrigger);
		if (enemy.IsInitialized())
		{
			Cross(modeTrigger, enemy);
		}
	}

	// Waits out the intro and presses the start in the middle of the countdown's best window.
	public void Launch()
	{
		Until(() => mode.Fsm.GetCurrentState() == mode.countdownState);
		Step(1.5f);
		Tap();
	}

	// Steps until the condition holds, for at most _seconds, and asserts it.
	public static void Until(System.Func<bool> _condition, float _seconds = 10f)
	{
		for (float t = 0f; t < _seconds && !_condition(); t += 1f / 60f)
		{
			EngineLoop.Step(1f / 60f);
		}
		Xunit.Assert.True(_condition());
	}

	// The car is hit: the engine sends no collision messages.
	public static void Collide(Transform _car)
	{
		_car.SendMessage("OnCollisionEnter", new Collision { contacts = new[] { new ContactPoint { point = _car.position, normal = Vector3.right } } });
	}

	// A tap on the HUD: the button is down during the next frame and up during the one after.
	public static void Tap(DRButtonKey _key = DRButtonKey.SECONDARY_ATTACK)
	{
		DRInput.Instance.SetTouch(_key, true);
		EngineLoop.Step(1f / 60f);
		DRInput.Instance.SetTouch(_key, false);
		EngineLoop.Step(1f / 60f);
	}

	public static void Step(float _seconds)
	{
		for (float t = 0f; t < _seconds - 1e-4f; t += 1f / 60f)
		{
			EngineLoop.Step(1f / 60f);
		}
	}

	// A scene object, before Wake, under the scene root.
	public GameObject Add(string _name, Vector3 _position = default(Vector3), Transform _parent = null)
	{
		GameObject go = new GameObject(_name);
		go.transform.parent = _parent != null ? _parent : root.transform;
		go.transform.localPosition = _position;
		return go;
	}

	// A circuit through the spline's points, the position its origin.
	public Circuit Track(string _name, Vector3 _position, params Vector3[] _points)
	{
		GameObject go = Add(_name, _position);
		BezierSplineComponent spline = go.AddComponent<BezierSplineComponent>();
		spline.Spline.points = _points;
		Circuit circuit = go.AddComponent<Circuit>();
		circuit.circuitSplines = new[] { spline };
		circuit.divs = 4;
		return circuit;
	}

	// A right-hand loop of radius r from the local origin, heading +z, in Bezier arcs between the
	// angles given in degrees round its centre at (r, 0, 0).
	public static Vector3[] Loop(float r, params float[] angles)
	{
		Vector3[] points = new Vector3[angles.Length * 3 - 2];
		for (int i = 0; i < angles.Length; i++)
		{
			float a = angles[i] * Mathf.Deg2Rad;
			Vector3 tangent = new Vector3((float)System.Math.Sin(a), 0f, (float)System.Math.Cos(a));
			points[i * 3] = new Vector3(r - r * tangent.z, 0f, r * tangent.x);
			if (i > 0)
			{
				points[i * 3 - 1] = points[i * 3] - tangent * Handle(r, angles[i] - angles[i - 1]);
			}
			if (i < angles.Length - 1)
			{
				points[i * 3 + 1] = points[i * 3] + tangent * Handle(r, angles[i + 1] - angles[i]);
			}
		}
		return points;
	}

	private static float Handle(float r, float degrees)
	{
		return 4f / 3f * (float)System.Math.Tan(degrees * Mathf.Deg2Rad / 4f) * r;
	}
}
