/*
 * Holds seven upgradeable car parts and turns each part's level into a value and an upgrade price.
 * The spec type enum picks a part through GetSpec. That part's UpgradingSpec then maps a level
 * from 1 to 5 to one of its five UpgradingLevel entries. GetCarValue adds up the current values of
 * all seven parts.
 */
using UnityEngine;

public class CarBaseSpecs {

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
	
	public CarBaseSpecs.UpgradingSpec engine { get; private set; }
	public CarBaseSpecs.UpgradingSpec suspension { get; private set; }
	public CarBaseSpecs.UpgradingSpec armor { get; private set; }
	public CarBaseSpecs.UpgradingSpec wheels { get; private set; }
	public CarBaseSpecs.UpgradingSpec chassis { get; private set; }
	public CarBaseSpecs.UpgradingSpec weapon1 { get; private set; }
	public CarBaseSpecs.UpgradingSpec weapon2 { get; private set; }

	/// <summary>
	/// Reads all seven part properties, so every one of them must be set before this is called.
	/// </summary>
	public int GetCarValue() 
	{ 
		return engine.GetSpecValue() + suspension.GetSpecValue() + armor.GetSpecValue() + wheels.GetSpecValue() + chassis.GetSpecValue() + weapon1.GetSpecValue() + weapon2.GetSpecValue();
	}

	public int GetSpecValue(SpecType _type, int _lvl = -1)
	{
		return GetSpec (_type).GetSpecValue (_lvl);
	}
	
	public int GetSpecPrice(SpecType _type, bool _isCash, int _lvl = -1)
	{
		return GetSpec (_type).GetSpecPrice (_isCash, _lvl);
	}

	/// <summary>
	/// Any value outside the seven part types, including _MAX, logs an error and returns null.
	/// </summary>
	private CarBaseSpecs.UpgradingSpec GetSpec(SpecType _type)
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

	public class UpgradingSpec 
	{ 
		public int level;
		public int baseValue;
		public UpgradingSpec.UpgradingLevel lvl1;
		public UpgradingSpec.UpgradingLevel lvl2;
		public UpgradingSpec.UpgradingLevel lvl3;
		public UpgradingSpec.UpgradingLevel lvl4;
		public UpgradingSpec.UpgradingLevel lvl5;

		/// <summary>
		/// A level of -1 means the stored level. Level 0, or a level with no entry, gives the base
		/// value unchanged. Levels 1 to 5 scale the base by one plus that level's multiplier and
		/// round the result. Base 10 with multiplier 0.5 gives 15, and the default multiplier of
		/// 100 gives 1010.
		/// </summary>
		public int GetSpecValue(int _lvl = -1)
		{
			if (_lvl == -1)
			{
				_lvl = level;
			}
			
			if (_lvl == 0)
			{
				return this.baseValue;
			}

			UpgradingLevel upgradingLevel = GetUpgradingLevel(_lvl);

			if (upgradingLevel == null)
			{
				return this.baseValue;
			}

			return Mathf.RoundToInt(this.baseValue * (upgradingLevel.multiplier + 1));
		}

		/// <summary>
		/// A level of -1 prices the level after the stored one, so a part at level 2 is charged for
		/// level 3. Past level 5 the lookup logs an error and the price is 0.
		/// </summary>
		public int GetSpecPrice(bool _isCash, int _lvl = -1)
		{
			if (_lvl == -1)
			{
				_lvl = level + 1;
			}

			UpgradingLevel upgradingLevel = GetUpgradingLevel(_lvl);

			if (upgradingLevel == null)
			{
				return 0;
			}

			return _isCash ? upgradingLevel.cashPrice : upgradingLevel.goldPrice;
		}
		
		private UpgradingSpec.UpgradingLevel GetUpgradingLevel(int _lvl)
		{
			switch (_lvl)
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

		public class UpgradingLevel
		{
			public float multiplier = 100;
			public int cashPrice = 100;
			public int goldPrice = 1;
			public int cashWaiting = 60;
			public int goldWaiting;
		}

	}

}
