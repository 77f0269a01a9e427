/// <summary>
/// Game mode types, with NONE at 4 and DEFINED_BY_SEQUENCE at 5.
/// </summary>
public enum GameModeTypes
{
	CURVE,
	ATTACK,
	DEFENSE,
	CHARGE,
	NONE,
	DEFINED_BY_SEQUENCE,
}
