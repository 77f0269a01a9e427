/// <summary>
/// Race types.
/// </summary>
public enum RaceType
{
	/// <summary>
	/// Lader takes value zero and SeasonMission three, by declaration order.
	/// </summary>
	Lader,
	Daily,
	Challenge,
	SeasonMission
}
