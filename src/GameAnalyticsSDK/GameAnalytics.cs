/*
 * Platform enums: GAPlatform has None at 0, while GAPlatformSignUp has no None value.
 */
namespace GameAnalyticsSDK
{
	public enum GAPlatform
	{
		None,
		iOS,
		Android
	}

	public enum GAPlatformSignUp
	{
		iOS,
		Android
	}
}
