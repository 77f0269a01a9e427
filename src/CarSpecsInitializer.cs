using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// In the race scene: sets how strong the race cars are, and keeps what the player's weapons deal
/// per shot at tier 1 with the player's upgrades.
/// A race level is a car value (CarSpecs.GetCarValue). A tier-1 car without upgrades is worth the
/// base value, and its weapons and life are those of its prefab; a car of another level has its
/// weapons' damage and its life scaled by level / base value. The player's copilot weapons deal
/// their upgrade level's multiplier more (CopilotWeaponSpecs). A season mission's race modifiers
/// then multiply the part whose CarSpecs.SpecType they name: PRIMARY_WEAPON, SECONDARY_WEAPON or
/// ARMOR, the life.
/// </summary>
public class CarSpecsInitializer : MonoBehaviour
{
	private float primaryDamage;
	private float secondaryDamage;
	private float copilotPrimaryDamage;
	private float copilotSecondaryDamage;

	/// <summary>
	/// Runs once both cars are initialized; the enemy may be left uninitialized. Without a race the
	/// player's equipped values are used.
	/// </summary>
	public void Initialize(VehicleFSM _player, VehicleFSM _enemy, Race _race)
	{
		DRSaveGame save = SaveGame<DRSaveGame>.LoadedSaveGame;
		string carName = _player.CarTransform.name;
		CarSpecs specs = Blackboard.carBuilder.GetCar(carName).specs;
		float baseValue = specs.GetCarValue(CarSpecs.GetDefaultSpecs(), 0);
		float tier1 = specs.GetCarValue(save.GetSpecsLevels(carName), 0) / baseValue;
		primaryDamage = _player.Weapons.MainWeapons[0].weaponDamage * tier1;
		secondaryDamage = _player.Weapons.SecondaryWeapons[0].weaponDamage * tier1;

		int playerLevel = _race == null || _race.playerLevel == -1 ? save.GetCarValue(carName) : _race.playerLevel;
		float playerScale = playerLevel / baseValue;
		Scale(_player, playerScale, playerScale, playerScale);

		if (_player.Copilot != null)
		{
			int copilotIndex = _race != null && _race.playerCopilot >= 0 ? _race.playerCopilot : save.copilotIndex;
			CopilotManager.Copilot copilot = Blackboard.copilotManager.GetCopilot(copilotIndex);
			List<int> levels = save.GetCopilotWeaponLevels(copilotIndex);
			WeaponCollection weapons = _player.Copilot.weaponCollection;
			weapons.MultMainDamage(GetUpgrade(copilot.weapon1, levels[0]));
			weapons.MultSecondaryDamage(GetUpgrade(copilot.weapon2, levels[1]));
			copilotPrimaryDamage = weapons.MainWeapons[0].weaponDamage;
			copilotSecondaryDamage = weapons.SecondaryWeapons[0].weaponDamage;
		}

		if (_enemy.IsInitialized())
		{
			float enemyScale = _race.enemyLevel / baseValue;
			Scale(_enemy, enemyScale, enemyScale, enemyScale);
		}

		SeasonMissionRace mission = _race as SeasonMissionRace;
		if (mission != null)
		{
			Modify(_player, mission.missionInfo.playerRaceModifiers);
			if (_enemy.IsInitialized())
			{
				Modify(_enemy, mission.missionInfo.enemyRaceModifiers);
			}
		}
	}

	private static float GetUpgrade(CopilotWeaponSpecs _weapon, int _level)
	{
		return _level == 0 ? 1f : 1f + _weapon.GetUpgradingLevel(_level).multiplier;
	}

	private static void Modify(VehicleFSM _vehicle, RaceModifiers[] _modifiers)
	{
		foreach (RaceModifiers modifier in _modifiers)
		{
			// An unknown name reads as ENGINE, which changes nothing.
			CarSpecs.SpecType part;
			Enum.TryParse(modifier.modifier, out part);
			switch (part)
			{
				case CarSpecs.SpecType.PRIMARY_WEAPON:
					Scale(_vehicle, modifier.multiplier, 1f, 1f);
					break;
				case CarSpecs.SpecType.SECONDARY_WEAPON:
					Scale(_vehicle, 1f, modifier.multiplier, 1f);
					break;
				case CarSpecs.SpecType.ARMOR:
					Scale(_vehicle, 1f, 1f, modifier.multiplier);
					break;
				default:
					Debug.LogWarning("Race modifier " + modifier.name + " changes nothing in a race: " + modifier.modifier);
					break;
			}
		}
	}

	// The life is set without events: the race has not started.
	private static void Scale(VehicleFSM _vehicle, float _primary, float _secondary, float _life)
	{
		_vehicle.Weapons.MultMainDamage(_primary);
		_vehicle.Weapons.MultSecondaryDamage(_secondary);
		_vehicle.LifeModule.maxLife *= _life;
		_vehicle.LifeModule.SetLifeSilently(_vehicle.LifeModule.maxLife);
	}

	public float PrimaryDamageAtTier1WithUpgrades()
	{
		return primaryDamage;
	}

	public float SecondaryDamageAtTier1WithUpgrades()
	{
		return secondaryDamage;
	}

	public float CopilotPrimaryDamageAtTier1WithUpgrades()
	{
		return copilotPrimaryDamage;
	}

	public float CopilotSecondaryDamageAtTier1WithUpgrades()
	{
		return copilotSecondaryDamage;
	}
}
