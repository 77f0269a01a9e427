/*
 * Serializable container of tuning values. It holds global flags and a list of named samples; each
 * sample carries prices, chest chances, timers, multipliers and per-tier upgrade prices.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class GameVarsData {
	public int versionNumber = 1;

	public bool useRagdolls = true;

	public string shareOnFacebookUrl = "http://racing-studio.example";

	public List<Sample> availableSamples;

	public int secondsToRemindFacebook = 15 * 60; //15 minutes.

	[Serializable]
	public class Sample {
		public string id;
		public SampleData data;

		/// <summary>
		/// Creating data here means a newly constructed Sample starts with a non-null data field.
		/// </summary>
		public Sample() {
			data = new SampleData();
		}
	}

	[Serializable]
	public class SampleData {
		public bool useFingerReticle;
		public int hardCoinPack1 = 100;
		public int hardCoinPack2 = 200;
		public int hardCoinPack3 = 500;
		public int hardCoinPack4 = 2500;
		public int hardCoinPack5 = 15000;
		public int ChestMaxChance = 100;
		public int ChestBaseChance = 10;
		public int ChestIncrementChance = 10;
		public double advertTime = 180.0;
		public double dificultyOffset = 0.30;
		public double moneyMultiplier = 1.0;
		public double xpMultiplier = 1.0;
		public int offersUpdateDays = 3;
		public int FuelRefillTime = 5 * 60;
		public int FuelRefillGoldPrice = 10;
		public int copilotAffinityPerRace = 200;

		public int facebookReward = 10;

		public List<int> upgradeTierCashPrice = new List<int>();
		public List<int> upgradeTierGoldPrice = new List<int>();

		public List<ChestReward> chestRewards = new List<ChestReward>();

		/// <summary>
		/// Tiers are 1-based, so _toTier 1 reads index 0. A tier beyond the cash list's count
		/// returns -1 for either currency.
		/// </summary>
		public int GetTierUpgradePrice(int _toTier, bool _isCash) {
			_toTier -= 1;

			if (_toTier >= upgradeTierCashPrice.Count) {
				return -1;
			}

			return _isCash ? upgradeTierCashPrice[_toTier] : upgradeTierGoldPrice[_toTier];
		}
	}

	private string GetName<T>(T item) where T : class {
		// Returns the name of the first public property of T; the item argument itself is not
		// read.
		return typeof(T).GetProperties()[0].Name;
	}

	private float StringToFloat(string _stringToConvert) {
		return float.Parse(_stringToConvert);
	}

	private int StringToInt(string _stringToConvert) {
		return int.Parse(_stringToConvert);
	}

	private bool StringToBool(string _stringToConvert) {
		return bool.Parse(_stringToConvert);
	}
 
}
