/// <summary>
/// Grades for a player action, from EXCELLENT down to FAIL, then timing misses and NONE.
/// </summary>
public enum PlayerActionQuality
{
	EXCELLENT,
	GOOD,
	FAIR,
	FAIL,
	TOO_LATE,
	TOO_EARLY,
	NONE
}
