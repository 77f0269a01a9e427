/// <summary>
/// The tutorial stages that the pause window and the secondary weapon's label wait for, as
/// TutorialManager stages (callers compare them with TutorialManager.activeStage).
/// </summary>
public static class TutorialStage
{
	/// <summary>
	/// The first shooting lesson: up to it, a race can be neither quit nor restarted.
	/// </summary>
	public const TutorialManager.Stages shootingTutorial0 = TutorialManager.Stages.COMBAT_EXPLANATION;

	/// <summary>
	/// The missile lesson's switch: past it, a reloaded secondary weapon is announced.
	/// </summary>
	public const TutorialManager.Stages bomberMissileTutorial1 = TutorialManager.Stages.SECONDARY_SWITCH;
}
