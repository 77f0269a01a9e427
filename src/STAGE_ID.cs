/// <summary>
/// The tutorial stages that the rewards wait for, as TutorialManager stages (callers compare them
/// with TutorialManager.activeStage).
/// </summary>
public static class STAGE_ID
{
	/// <summary>
	/// The loading of the first season's second mission: up to it, the chests' chances stay at base.
	/// </summary>
	public const TutorialManager.Stages SEASON_FIRST_SEASON_MISSION_2 = TutorialManager.Stages.LOADMISSION_2;
}
