/*
 * Holds a weapon's base damage-per-second, charger and precision values plus five upgrade levels,
 * and works out the upgraded value and price for a level. Level 0 means the unupgraded weapon;
 * levels 1 to 5 map to lvl1 to lvl5.
 */
using UnityEngine;

[System.Serializable]
public class CopilotWeaponSpecs {

	public enum SpecType {
		DAMAGE_PER_SECOND,
		CHARGER,
		PRECISION
	}

	[System.Serializable]
	public class UpgradingLevel {
		public float multiplier = 0.1f;
		public int cashPrice = 100;
		public int goldPrice = 1;

		public UpgradingLevel () {

		}

		public void Setup (float _multiplier, int _cashPrice, int _goldPrice) {
			multiplier = _multiplier;
			cashPrice = _cashPrice;
			goldPrice = _goldPrice;
		}
	}

	public string name;
	public int dps;
	public int charger;
	public int precision;

	public UpgradingLevel lvl1;
	public UpgradingLevel lvl2;
	public UpgradingLevel lvl3;
	public UpgradingLevel lvl4;
	public UpgradingLevel lvl5;

	public CopilotWeaponSpecs (string _name, int _dps, int _charger, int _precision) {
		name = _name;
		dps = _dps;
		charger = _charger;
		precision = _precision;
		lvl1 = new UpgradingLevel();
		lvl2 = new UpgradingLevel();
		lvl3 = new UpgradingLevel();
		lvl4 = new UpgradingLevel();
		lvl5 = new UpgradingLevel();
	}

	public int GetWeaponSpecValue (SpecType _type, int _lvl) {
		int defaultValue = 0;
		switch (_type) {
			case SpecType.DAMAGE_PER_SECOND:
				defaultValue = dps;
				break;
			case SpecType.CHARGER:
				defaultValue = charger;
				break;
			case SpecType.PRECISION:
				defaultValue = precision;
				break;
			
			default:
				Debug.LogError("Spec type " + _type.ToString() + " doesn't exist!");
				return -1;
		}

		// Level 0 skips the level lookup and returns the base value.
		if(_lvl == 0) {
			return defaultValue;
		}

		// Each level's multiplier applies to the base value on its own, not on top of earlier
		// levels. Example: dps 40 at a level with multiplier 0.1 gives FloorToInt(44.0…) = 44.
		// Levels outside 0 to 5 get null from GetUpgradingLevel, so this access throws.
		return Mathf.FloorToInt(defaultValue * (1f + GetUpgradingLevel(_lvl).multiplier));
	}

	public int GetUpgradePrice (bool _isCash, int _lvl) {
		if(_lvl == 0){
			return 0;
		}
		UpgradingLevel level = GetUpgradingLevel(_lvl);
		// Cash and gold prices are stored per level; level 0 costs nothing in either currency.
		return _isCash? level.cashPrice : level.goldPrice;
	}

	public UpgradingLevel GetUpgradingLevel (int _lvl) {
		switch (_lvl) {
			case 1:
				return lvl1;

			case 2:
				return lvl2;

			case 3:
				return lvl3;

			case 4:
				return lvl4;

			case 5:
				return lvl5;
			
			default:
				Debug.LogError("Requested Spec type level " + _lvl + "!");
				return null;
		}
	}
}
