/// <summary>
/// Menu state enums.
/// </summary>
public enum MenuStates
{
	/// <summary>
	/// Values follow declaration order with HOME as zero, so append new states.
	/// </summary>
	HOME,
	SELECT_CAR,	
	UPGRADE_CAR,
	CUSTOMIZE_CAR,
	SELECT_COPILOT,
	MAP
}
