/// <summary>
/// Three difficulty levels in order, then NONE as the last value (3).
/// </summary>
public enum Difficulty
{
	EASY,
	NORMAL,
	HARD,
	NONE
}
