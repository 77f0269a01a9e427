using UnityEngine;

/// <summary>
/// Stored per slot in the save, and alreadyWon drives IsDailyRaceAlreadyPlayed.
/// </summary>
public class DailyRace : Race 
{
	public bool alreadyWon;//for daily mission already won
}
