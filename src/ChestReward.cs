/*
 * Serializable chest loot entry: what a chest gives, plus the chance weights RewardsManager starts
 * with, resets to and increases by.
 */
using UnityEngine;

[System.Serializable]
public class ChestReward
{
	public string name;
	public string key;
	public int amount;
	public string sprite;
	
	public int initialChance;
	public int baseChance;
	public int increment;

	public ChestReward(){
	}

	public ChestReward(int _id, string _key, int _amount, string _sprite, int _initialChance, int _baseChance, int _increment){
		this.key = _key;
		this.amount = _amount;
		this.sprite = _sprite;
		this.initialChance = _initialChance;
		this.baseChance = _baseChance;
		this.increment = _increment;
	}
}
