/// <summary>
/// Tiers.
/// </summary>
public enum Tiers 
{
	/// <summary>
	/// Each tier is followed by its special variant, so base tiers are even.
	/// </summary>
	TIER1,
	TIER1_SPECIAL,
	TIER2,
	TIER2_SPECIAL,
	TIER3,
	TIER3_SPECIAL
}
