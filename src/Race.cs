/*
 * Data for one race: cars, skins, colors, copilots, levels, rewards and its place in the campaign.
 */
using UnityEngine;

public class Race {

	public RaceType raceType;
	public string playerCar;
	public string enemyCar;
	public int playerSkin;
	public int enemySkin;
	public int playerColor;
	public int enemyColor;
	public int enemyCopilot;

	public int playerCopilot = -1;
	public int playerLevel = -1;
	public string enemyName;
	public string  levelName;
	public int season;
	public int enemyLevel;
	
	/// <summary>
	/// The meaning depends on raceType: mission index, challenge difficulty, daily slot or ladder
	/// level.
	/// </summary>
	public int levelOrIndex;

	public int softReward;
	public int hardReward;
	public bool specialPrize;
}
