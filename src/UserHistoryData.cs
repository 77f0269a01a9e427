/*
 * Keeps integer counts per string id for upgrades, cars and copilots, plus a colors counter, a
 * skin and color list, and a tracking index. Each total method sums every value in its dictionary,
 * so {a:2, b:3} gives 5 and an empty dictionary gives 0.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Data relative to what has the player bought in the game and many other informations.
/// </summary>
public class UserHistoryData {
	public Dictionary<string, int> upgrades = new Dictionary<string, int>();
	public Dictionary<string, int> cars = new Dictionary<string, int>();
	public Dictionary<string, int> copilots = new Dictionary<string, int>();
	public int colors;
	public List<string> skinsAndColor = new List<string>();
	public int trackingTimeIndex;

	public int GetTotalUpgradesPurchases() {
		int _purchases = 0;
		foreach(KeyValuePair<string, int> _kvp in upgrades) {
			_purchases += _kvp.Value;
		}
		return _purchases;
	}

	public int GetTotalCars() {
		int _cars = 0;
		foreach(KeyValuePair<string, int> _kvp in cars) {
			_cars += _kvp.Value;
		}
		return _cars;
	}

	public int GetTotalCopilots() {
		int _copilots = 0;
		foreach(KeyValuePair<string, int> _kvp in copilots) {
			_copilots += _kvp.Value;
		}
		return _copilots;
	}
}
