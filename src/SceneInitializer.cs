using System.Collections;
using UnityEngine;

/// <summary>
/// Sets up a race scene and raises OnInitialize once it is ready. What the race scene provides, apart from the cars, which CarBuilder builds:
/// - on the GameMode object: GameMode, this component (with the four AimingIA of its fields, the
///   enemy's aimers), DRScoreSystem and RagdollController;
/// - one PlayerVehicle and one EnemyVehicle (the GameMode child "EnemyIA"), each with its CarIA on
///   its own object;
/// - one or more StartPoint, each with its accelerationTrack; a PathsCollection for the missions
///   that name a path definition; a SceneLightningSetup for the time of day;
/// - DistanceController, CarSpecsInitializer, the main camera with CameraController and
///   DoFController and an object tagged "TransformBetweenCars".
/// The HUD (DRHud.Instance, from its prefab unless the scene holds one) is made first of all.
/// A car comes named after its garage car, tagged and layered "Player" or "Enemy"; it carries
/// FXController, whose carCollider the enemy aims at, and the player's car the camera anchors
/// tagged "WeaponsCamera" and "CopilotPlayerCamera", whose copies on the enemy car are untagged.
/// </summary>
public class SceneInitializer : MonoBehaviour
{
	public delegate void InitializeHandler();

	public event InitializeHandler OnInitialize;

	public AimingIA primaryWeaponAimingIa;
	public AimingIA secondaryWeaponAimingIa;
	public AimingIA primaryCopilotAimingIa;
	public AimingIA secondaryCopilotAimingIa;

	/// <summary>
	/// Builds and places the cars of the selected race (without one, the player's equipped car and
	/// no enemy), initializes them and the race, and raises OnInitialize a frame later, once every
	/// Start, the cars' included, has run.
	/// </summary>
	private IEnumerator Start()
	{
		// Made before anything waits, so that the HUD's Start subscribes to OnInitialize in time.
		DRHud hud = DRHud.Instance;
		Race race = CampaignManager.SelectedRace;
		string playerCarName = race != null ? race.playerCar : SaveGame<DRSaveGame>.LoadedSaveGame.currentCar;
		GameObject playerCar = null;
		GameObject enemyCar = null;
		yield return StartCoroutine(Blackboard.carBuilder.CreateCar(car => playerCar = car, null, playerCarName, false,
		                                                            race != null ? race.playerSkin : -1, race != null ? race.playerColor : -1));
		if (playerCar == null)
		{
			Debug.LogError("[ERROR] The player's car could not be built: " + playerCarName);
			yield break;
		}
		SetUpCar(playerCar, playerCarName, "Player");
		if (race != null && !string.IsNullOrEmpty(race.enemyCar))
		{
			yield return StartCoroutine(Blackboard.carBuilder.CreateCar(car => enemyCar = car, null, race.enemyCar, false, race.enemySkin, race.enemyColor));
			if (enemyCar != null)
			{
				SetUpCar(enemyCar, race.enemyCar, "Enemy");
			}
		}

		// A mission's path definition chooses the start point; any other race starts at one at random.
		PathsCollection.PathDefinition paths = FindPaths(race);
		StartPoint[] startPoints = FindObjectsOfType<StartPoint>();
		StartPoint startPoint = paths != null ? paths.startPoint : startPoints[Random.Range(0, startPoints.Length)];
		foreach (StartPoint other in startPoints)
		{
			if (other != startPoint)
			{
				other.DisableStartPoint();
			}
		}
		startPoint.InitializeTriggers();

		PlayerVehicle player = FindObjectOfType<PlayerVehicle>();
		EnemyVehicle enemy = FindObjectOfType<EnemyVehicle>();
		Place(playerCar, startPoint.playerPosition, startPoint.accelerationTrack, 0);
		CarIA playerIa = player.GetComponent<CarIA>();
		playerIa.Initialize(playerCar, startPoint.accelerationTrack);
		player.Initialize(playerCar, playerIa, race != null ? race.playerCopilot : -1, true);
		if (enemyCar != null)
		{
			Place(enemyCar, startPoint.enemyPosition, startPoint.accelerationTrack, 1);
			CarIA enemyIa = enemy.GetComponent<CarIA>();
			enemyIa.Initialize(enemyCar, startPoint.accelerationTrack);
			enemy.Initialize(enemyCar, enemyIa, race.enemyCopilot, false);
			BoxCollider target = playerCar.GetComponent<FXController>().carCollider as BoxCollider;
			primaryWeaponAimingIa.Initialize(target, enemy.Weapons.MainWeapons);
			secondaryWeaponAimingIa.Initialize(target, enemy.Weapons.SecondaryWeapons);
			if (enemy.Copilot != null)
			{
				primaryCopilotAimingIa.Initialize(target, enemy.Copilot.weaponCollection.MainWeapons);
				secondaryCopilotAimingIa.Initialize(target, enemy.Copilot.weaponCollection.SecondaryWeapons);
			}
			FindObjectOfType<DistanceController>().Initialize(player, enemy);
		}
		FindObjectOfType<CarSpecsInitializer>().Initialize(player, enemy, race);

		SetModes(paths);
		SceneLightningSetup lighting = FindObjectOfType<SceneLightningSetup>();
		if (lighting != null && race is SeasonMissionRace)
		{
			lighting.Setup((race as SeasonMissionRace).missionInfo.dayTime);
		}
		GetComponent<GameMode>().Initialize(player, enemy, paths);

		yield return null;
		if (OnInitialize != null)
		{
			OnInitialize();
		}
	}

	// Parts still on the Default layer join the car's layer, as the copilot's do.
	private static void SetUpCar(GameObject _car, string _name, string _side)
	{
		_car.name = _name;
		_car.tag = _side;
		int layer = LayerMask.NameToLayer(_side);
		foreach (Transform part in _car.GetComponentsInChildren<Transform>(true))
		{
			if (part.gameObject.layer == LayerMask.NameToLayer("Default"))
			{
				part.gameObject.layer = layer;
			}
			if (_side == "Enemy" && (part.CompareTag("WeaponsCamera") || part.CompareTag("CopilotPlayerCamera")))
			{
				part.tag = "Untagged";
			}
		}
		_car.layer = layer;
	}

	// On the start point's marker when it has one, else in the slot behind the start of its track.
	private static void Place(GameObject _car, Transform _position, Circuit _track, int _slot)
	{
		if (_position != null)
		{
			_car.transform.position = _position.position;
			_car.transform.rotation = _position.rotation;
		}
		else
		{
			_track.SetTransformOnGoalPos(_car.transform, _slot);
		}
	}

	private static PathsCollection.PathDefinition FindPaths(Race _race)
	{
		SeasonMissionRace mission = _race as SeasonMissionRace;
		PathsCollection collection = FindObjectOfType<PathsCollection>();
		if (mission == null || collection == null)
		{
			return null;
		}
		return collection.SearchPathDefinition(mission.missionInfo.pathsDefinitionId);
	}

	// The path definition gives its mode triggers their modes, in order; a trigger left without a
	// fixed mode gets one at random.
	private static void SetModes(PathsCollection.PathDefinition _paths)
	{
		if (_paths != null)
		{
			for (int i = 0; i < _paths.gameModeTriggers.Count && i < _paths.gameModesSequence.Count; ++i)
			{
				_paths.gameModeTriggers[i].newMode = _paths.gameModesSequence[i];
			}
		}
		foreach (GameModeTrigger trigger in FindObjectsOfType<GameModeTrigger>())
		{
			trigger.SetRandomGameMode();
		}
	}
}
