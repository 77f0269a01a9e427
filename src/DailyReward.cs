/*
 * Serializable daily reward entry: a key, an amount and a sprite name.
 */
using UnityEngine;

[System.Serializable]
public class DailyReward
{
	public string key;
	public int amount;
	public string sprite;


	public DailyReward(string _key, int _amount, string _sprite)
	{
		this.key = _key;
		this.amount = _amount;
		this.sprite = _sprite;
	}
}
