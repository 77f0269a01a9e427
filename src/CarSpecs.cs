/*
 * Describes a car's seven upgradeable parts plus a set of fixed stat numbers, and computes car
 * values from part levels kept outside the object. Levels come in as a dictionary keyed by the
 * spec type enum names, and GetDefaultSpecs builds one with every part at 0. GetCarValue adds a
 * tier-based base to each part's value, which is its level times five. GetUpgradedSpecCarValue
 * reuses it to preview one part's next level. Each part's five UpgradingLevel entries hold its
 * prices and waiting times, and the stat getters scale raw stat numbers into 0 to 1.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CarSpecs {

	public enum SpecType
	{
		ENGINE,
		SUSPENSION,
		ARMOR,
		WHEELS,
		CHASSIS,
		PRIMARY_WEAPON,
		SECONDARY_WEAPON,
		_MAX
	}
	
	public CarSpecs.UpgradingSpec engine;
	public CarSpecs.UpgradingSpec suspension;
	public CarSpecs.UpgradingSpec armor;
	public CarSpecs.UpgradingSpec wheels;
	public CarSpecs.UpgradingSpec chassis;
	public CarSpecs.UpgradingSpec weapon1;
	public CarSpecs.UpgradingSpec weapon2;

	public int armorValue;
	public int handlingValue;
	public int stabilityValue;
	public int w1damageValue;
	public int w1ammoValue;
	public int w1precisionValue;
	public int w2damageValue;
	public int w2ammoValue;
	public int w2precisionValue;

	/// <summary>
	/// Raw stat number that maps to a full 1.0 in the private GetSpecValue; larger numbers are
	/// capped there.
	/// </summary>
	static readonly int CAR_SPEC_MAX_VALUE = 20;

	/// <summary>
	/// Creates all seven parts, each with five default levels, so a newly built instance has every
	/// part in place.
	/// </summary>
	public CarSpecs()
	{
		engine = new CarSpecs.UpgradingSpec();
		suspension = new CarSpecs.UpgradingSpec();
		armor = new CarSpecs.UpgradingSpec();
		wheels = new CarSpecs.UpgradingSpec();
		chassis = new CarSpecs.UpgradingSpec();
		weapon1 = new CarSpecs.UpgradingSpec();
		weapon2 = new CarSpecs.UpgradingSpec();
	}

	/// <summary>
	/// Keys are the enum names, the form every level lookup below uses; _MAX gets no entry.
	/// </summary>
	public static Dictionary<string, int> GetDefaultSpecs()
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		dictionary.Add(SpecType.ENGINE.ToString(), 0);
		dictionary.Add(SpecType.SUSPENSION.ToString(), 0); 
		dictionary.Add(SpecType.ARMOR.ToString(), 0); 
		dictionary.Add(SpecType.WHEELS.ToString(), 0); 
		dictionary.Add(SpecType.CHASSIS.ToString(), 0); 
		dictionary.Add(SpecType.PRIMARY_WEAPON.ToString(), 0); 
		dictionary.Add(SpecType.SECONDARY_WEAPON.ToString(), 0); 
		return dictionary;
	}

	/// <summary>
	/// Reads the part's stored level L, removes its value at L and adds its value at L+1. Part
	/// value is linear, so the result is always the current car value plus 5, e.g. 370 becomes 375.
	/// </summary>
	public int GetUpgradedSpecCarValue(Dictionary<string, int> _dictionary, SpecType _type, int _tier)
	{
		CarSpecs.UpgradingSpec currentSpec = GetSpec( _type );
		int nextLevel = _dictionary[_type.ToString()];

		return GetCarValue(_dictionary, _tier) - currentSpec.GetSpecValue(nextLevel) + currentSpec.GetSpecValue(nextLevel + 1);
	}
	
	/// <summary>
	/// An odd tier adds a quarter step. Tier 3 gives mod 1.25 and halves to 1, so the base is
	/// floor(2.25 × 100) = 225, while tier 4 gives 300. Each part then adds its level times 5, so
	/// tier 4 with every part at level 2 totals 300 + 70 = 370. Every part key must be in the
	/// dictionary, or the lookup throws.
	/// </summary>
	public int GetCarValue(Dictionary<string, int> _dictionary, int _tier)
	{
		float mod = 1;
		if (_tier % 2 == 1)
		{
			mod = 1.25f;
		}
		
		_tier = Mathf.FloorToInt(_tier / 2f);
		
		int carValue = Mathf.FloorToInt((_tier + mod)* 100);
		
		carValue += engine.GetSpecValue(_dictionary[SpecType.ENGINE.ToString()]);
		carValue += suspension.GetSpecValue(_dictionary[SpecType.SUSPENSION.ToString()]);
		carValue += armor.GetSpecValue(_dictionary[SpecType.ARMOR.ToString()]);
		carValue += wheels.GetSpecValue(_dictionary[SpecType.WHEELS.ToString()]);
		carValue += chassis.GetSpecValue(_dictionary[SpecType.CHASSIS.ToString()]);
		carValue += weapon1.GetSpecValue(_dictionary[SpecType.PRIMARY_WEAPON.ToString()]);
		carValue += weapon2.GetSpecValue(_dictionary[SpecType.SECONDARY_WEAPON.ToString()]);
		
		return carValue;
	}
	
	public CarSpecs.UpgradingSpec GetSpec(CarSpecs.SpecType _type)
	{
		switch( _type )
		{
			case SpecType.ENGINE:
				return this.engine;
			case SpecType.SUSPENSION:
				return this.suspension;
			case SpecType.ARMOR:
				return this.armor;
			case SpecType.WHEELS:
				return this.wheels;
			case SpecType.CHASSIS:
				return this.chassis;
			case SpecType.PRIMARY_WEAPON:
				return this.weapon1;
			case SpecType.SECONDARY_WEAPON:
				return this.weapon2;
			default:
				Debug.LogError("Spec type " + _type.ToString() + " doesn't exist!");
				return null;
		}
	}
	
	/// <summary>
	/// Starts at 1 and adds 0.25 per tier, plus a small fixed bonus when special; tier 2 special
	/// gives 1.5125.
	/// </summary>
	private float GetMenuSpecsMultiplier(int _tier, bool _isSpecial)
	{
		float mult = 1f + _tier * 0.25f;
		
		if (_isSpecial)
		{
			mult += 0.0125f;
		}
		
		return mult;
	}
	
	/// <summary>
	/// Divides the raw stat by CAR_SPEC_MAX_VALUE and caps at 1, so 15 gives 0.75 and 25 gives 1.
	/// Tier and the special flag do not change the result.
	/// </summary>
	private float GetSpecValue(int _value, int _tier, bool _isSpecial)
	{
		float val = (float)_value/(float)CAR_SPEC_MAX_VALUE;

		return Mathf.Min(val, 1);
	}

	public float GetCarArmorValue(int _tier, bool _isSpecial)
	{
		return GetSpecValue(armorValue, _tier, _isSpecial);
	}
	
	public float GetCarHandlingValue(int _tier, bool _isSpecial)
	{
		return GetSpecValue(handlingValue, _tier, _isSpecial);
	}

	public float GetCarStabilityValue(int _tier, bool _isSpecial)
	{
		return GetSpecValue(stabilityValue, _tier, _isSpecial);
	}

	public float GetPrimaryDamageValue(int _tier, bool _isSpecial)
	{
		return GetSpecValue(w1damageValue, _tier, _isSpecial);
	}

	public float GetPrimaryAmmoValue(int _tier, bool _isSpecial)
	{
		return GetSpecValue(w1ammoValue, _tier, _isSpecial);
	}

	public float GetPrimaryPrecisionValue(int _tier, bool _isSpecial)
	{
		return GetSpecValue(w1precisionValue, _tier, _isSpecial);
	}

	public float GetSecondaryDamageValue(int _tier, bool _isSpecial)
	{
		return GetSpecValue(w2damageValue, _tier, _isSpecial);
	}

	public float GetSecondaryAmmoValue(int _tier, bool _isSpecial)
	{
		return GetSpecValue(w2ammoValue, _tier, _isSpecial);
	}

	public float GetSecondaryPrecisionValue(int _tier, bool _isSpecial)
	{
		return GetSpecValue(w2precisionValue, _tier, _isSpecial);
	}
	
	[System.Serializable] 
	public class UpgradingSpec 
	{ 
		private static readonly int SPEC_MULTIPLIER = 5;
		
		public CarSpecs.UpgradingSpec.UpgradingLevel lvl1;
		public CarSpecs.UpgradingSpec.UpgradingLevel lvl2;
		public CarSpecs.UpgradingSpec.UpgradingLevel lvl3;
		public CarSpecs.UpgradingSpec.UpgradingLevel lvl4;
		public CarSpecs.UpgradingSpec.UpgradingLevel lvl5;
		
		public UpgradingSpec()
		{
			lvl1 = new CarSpecs.UpgradingSpec.UpgradingLevel();
			lvl2 = new CarSpecs.UpgradingSpec.UpgradingLevel();
			lvl3 = new CarSpecs.UpgradingSpec.UpgradingLevel();
			lvl4 = new CarSpecs.UpgradingSpec.UpgradingLevel();
			lvl5 = new CarSpecs.UpgradingSpec.UpgradingLevel();
		}
		
		/// <summary>
		/// Value grows linearly with level and reads no level entry, so level 0 gives 0 and level 3
		/// gives 15.
		/// </summary>
		public int GetSpecValue(int _lvl)
		{
			return _lvl * SPEC_MULTIPLIER;
		}
		
		/// <summary>
		/// Levels outside 1 to 5 log an error and price at 0.
		/// </summary>
		public int GetSpecPrice(bool _isCash, int _lvl)
		{
			CarSpecs.UpgradingSpec.UpgradingLevel upgradingLevel = GetUpgradingLevel(_lvl);

			if (upgradingLevel == null)
			{
				return 0;
			}

			return _isCash ? upgradingLevel.cashPrice : upgradingLevel.goldPrice;
		}
		
		public int GetWaitingTime(bool _isCash, int _lvl)
		{
			CarSpecs.UpgradingSpec.UpgradingLevel upgradingLevel = GetUpgradingLevel(_lvl);

			if (upgradingLevel == null)
			{
				return 0;
			}

			return _isCash ? upgradingLevel.cashWaiting : upgradingLevel.goldWaiting;
		}	
		
		/// <summary>
		/// Shortens the level's cash waiting in place: 600 becomes 300, while 300 or less drops to
		/// 0. The change stays on the level object, so later GetWaitingTime calls see it. The gold
		/// waiting is not touched and is what gets returned when not paying cash.
		/// </summary>
		public int SetWaitingTime(bool _isCash, int _lvl)
		{
			CarSpecs.UpgradingSpec.UpgradingLevel upgradingLevel = GetUpgradingLevel(_lvl);

			if (upgradingLevel == null)
			{
				return 0;
			}

			upgradingLevel.cashWaiting = upgradingLevel.cashWaiting > 300 ? upgradingLevel.cashWaiting / 2 : 0;
			
			return _isCash ? upgradingLevel.cashWaiting : upgradingLevel.goldWaiting;
		}
		
		public CarSpecs.UpgradingSpec.UpgradingLevel GetUpgradingLevel(int _lvl)
		{
			switch(_lvl)
			{
				case 1:
					return this.lvl1;
				case 2:
					return this.lvl2;
				case 3:
					return this.lvl3;
				case 4:
					return this.lvl4;
				case 5:
					return this.lvl5;
				default:
					Debug.LogError("Requested Spec type level " + _lvl + "!");
					return null;
			}
		}
		
		[System.Serializable] 
		public class UpgradingLevel
		{
			public int cashPrice = 100;
			public int goldPrice = 1;
			public int cashWaiting = 60;
			public int goldWaiting;

			/// <summary>
			/// Replaces the default prices and cash waiting, and always resets gold waiting to 0.
			/// </summary>
			public void Setup(int _cashPrice, int _goldPrice, int _cashWaiting)
			{
				cashPrice = _cashPrice;
				goldPrice = _goldPrice;
				cashWaiting = _cashWaiting;
				goldWaiting = 0;
			}
		}
	}
}//end class
