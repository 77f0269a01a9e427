/// <summary>
/// Task tyoes.
/// </summary>
public enum TaskTypes
{
	/// <summary>
	/// Car parts come first, then weapons, copilot, fuel and offers.
	/// </summary>
	ENGINE,
	SUSPENSION,
	ARMOR,
	WHEELS,
	CHASSIS,
	PRIMARY_WEAPON,
	SECONDARY_WEAPON,
	COPILOT_CONTRACT,
	DEFAULT_COPILOT_SPIN,
	FUEL,
	OFFERS,
}
