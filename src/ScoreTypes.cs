/// <summary>
/// Score categories, including max variants for curve and charge, with GAME last.
/// </summary>
public enum ScoreTypes
{
	CURVE,
	NORMAL_DAMAGE,
	CRITICAL_DAMAGE,
	HEAVY_DAMAGE,
	CHARGE,
	EXIT,
	CURVE_MAX,
	CHARGE_MAX,
	GAME
}
