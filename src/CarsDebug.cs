/*
 * In debug builds only, draws an IMGUI overlay for a race; in other builds the component removes
 * itself in Awake. Nothing is drawn until SceneInitializer's OnInitialize fires and showDebugInfo
 * is set. OnGUI then offers a button that deals huge damage to the enemy vehicle and a toggle that
 * reveals columns of race, car, weapon, copilot and modifier stats. DrawCommonStuff and
 * CopilotStats pass weapon arrays to WeaponStats, which reads most figures from the first weapon
 * and sums DPS across all of them.
 */
using UnityEngine;

public class CarsDebug : MonoBehaviour {
	public bool showDebugInfo;
	private bool initialized;
	private bool show;
	
	void Awake() {
		// Destroy(this) removes only this component, not its GameObject, and the initialize
		// handler is subscribed only in debug builds.
		if (!Debug.isDebugBuild) {
			Destroy(this);
		}
		else {
			SceneInitializer sceneInit = FindObjectOfType<SceneInitializer>();
			// This subscription is the only place initialized becomes true, so until the event
			// fires OnGUI reads nothing from the vehicles.
			sceneInit.OnInitialize += HandleOnInitialize;
		}
	}
	
	private void HandleOnInitialize() {
		initialized = true;
	}
	
	private void OnGUI(){
		if (!showDebugInfo || !initialized) {
			return;
		}
    
		// Applies 1,000,000,000 damage with the player vehicle's GameObject credited as killer and
		// zero hit position and normal.
		if (GUILayout.Button("KILL ENEMY FAST")) {
			(GameMode.Instance.EnemyVehicle as EnemyVehicle).LifeModule.ApplyDamage(1000000000f, GameMode.Instance.PlayerVehicle.gameObject, null, Vector3.zero, Vector3.zero, true, LifeModule.DamageTypes.NONE);
		}
		// show keeps its value across OnGUI calls, so the button works as an on/off switch for
		// everything below.
		if (GUILayout.Button("SHOW INFO")) {
			show = !show;
		}
		if (!show) {
			return;
		}
		
		Race _race = CampaignManager.SelectedRace;
		if (_race != null) {
			GUILayout.Label("Race Type: " + _race.raceType + " Index: " + _race.levelOrIndex);
			// The paths definition id exists only on SeasonMissionRace, so the type check guards
			// the cast.
			if (_race is SeasonMissionRace) {
				SeasonMissionRace _seasonMissionRace = _race as SeasonMissionRace;
				if (_seasonMissionRace != null) {
					GUILayout.Label("Paths id: " + _seasonMissionRace.missionInfo.pathsDefinitionId);
				}
			}
		}
		
		// Lays out five side-by-side columns: player car, enemy car, player copilot, enemy copilot
		// and mission modifiers; each Begin call needs its matching End for the IMGUI layout to
		// stay balanced.
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		if (_race != null) {
			GUILayout.Label("Car Level: " + _race.playerLevel);
		}
		PlayerVehicle _playerVehicle = GameMode.Instance.PlayerVehicle as PlayerVehicle;
		DrawCommonStuff(_playerVehicle);
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		if (_race != null) {
			GUILayout.Label("Car Level: " + _race.enemyLevel);
		}
		EnemyVehicle _enemyVehicle = GameMode.Instance.EnemyVehicle as EnemyVehicle;
		DrawCommonStuff(_enemyVehicle);
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		CopilotStats(_playerVehicle.Copilot);
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		CopilotStats(_enemyVehicle.Copilot);
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		// The cast relies on a SeasonMission race type always coming with a SeasonMissionRace
		// instance.
		if (_race != null && _race.raceType == RaceType.SeasonMission) {
			SeasonMissionRace _seasonMissionRace = _race as SeasonMissionRace;
			
			GUILayout.Label("Player Modifiers");
			foreach (RaceModifiers _modifier in _seasonMissionRace.missionInfo.playerRaceModifiers) {
				GUILayout.Label(_modifier.name + " " + _modifier.modifier + " " + _modifier.multiplier);
			}
			GUILayout.Label("Enemy Modifiers");
			foreach (RaceModifiers _modifier in _seasonMissionRace.missionInfo.enemyRaceModifiers) {
				GUILayout.Label(_modifier.name + " " + _modifier.modifier + " " + _modifier.multiplier);
			}
		}
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
	}
	
	private void DrawCommonStuff(VehicleFSM _vehicleFSM) {
		// A vehicle that is not yet initialized gets an empty column apart from the car level
		// label drawn by OnGUI.
		if (!_vehicleFSM.IsInitialized()) {
			return;
		}
    	string _carName = _vehicleFSM.CarTransform.name;
    	// The tier comes from looking up the car transform's name in the CarBuilder on the
    	// Blackboard, so that name must match a garage car entry.
    	CarBuilder.GarageCar _carDefinition = Blackboard.Instance.GetComponent<CarBuilder>().GetCar(_carName);
    	GUILayout.Label(_carName + " Tier: " + _carDefinition.tier);
    	GUILayout.Label("Life: " + _vehicleFSM.LifeModule.maxLife);
    	GUILayout.Space(10);
    	// Only the first definition's prefab name is shown, even when the group mounts several
    	// weapons.
    	GUILayout.Label("Weapon: " + _vehicleFSM.Weapons.mainWeaponsDefinition[0].weaponPrefab.name);
    	WeaponStats(_vehicleFSM.Weapons.MainWeapons);
    	GUILayout.Space(10);
    	GUILayout.Label("Weapon: " + _vehicleFSM.Weapons.secondaryWeaponsDefinition[0].weaponPrefab.name);
    	WeaponStats(_vehicleFSM.Weapons.SecondaryWeapons);
	}
	
	private void WeaponStats(Weapon[] _weapons) {
		GUILayout.Label("Qty: " + _weapons.Length);
    	// Damage, fire rate, spread, ammo and reload are read from element 0 as representative of
    	// the group; an empty array fails here.
    	GUILayout.Label("Damage: " + _weapons[0].weaponDamage);
    	GUILayout.Label("Firerate: " + _weapons[0].fireRate);
    	GUILayout.Label("Spread Min Max: " + _weapons[0].minSpread + " " + _weapons[0].maxSpread);
    	GUILayout.Label("Ammo: " + _weapons[0].GetMaxMagazineCapacity());
    	GUILayout.Label("Reload: " + _weapons[0].reloadTime);
    	// DPS is summed over every weapon: two weapons with GetDps of 12.5 each show 25.
    	float _dps = 0;
    	foreach(Weapon _weapon in _weapons) {
    		_dps += _weapon.GetDps();
    	}
    	GUILayout.Label("Weapon DPS: " + _dps);
	}
	
	private void CopilotStats(CopilotController _copilot) {
		// A null copilot leaves its column empty.
		if (_copilot != null) {
    		GUILayout.Label("Copilot: " + _copilot.name);
    		GUILayout.Space(10);
    		GUILayout.Label("Weapon: " + _copilot.weaponCollection.mainWeaponsDefinition[0].weaponPrefab.name);
    		WeaponStats(_copilot.weaponCollection.MainWeapons);
    		GUILayout.Space(10);
    		GUILayout.Label("Weapon: " + _copilot.weaponCollection.secondaryWeaponsDefinition[0].weaponPrefab.name);
    		WeaponStats(_copilot.weaponCollection.SecondaryWeapons);
		}
	}
}
