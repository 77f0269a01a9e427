/// <summary>
/// The tutorial stages that the race HUD tests, by their role, as TutorialManager stages (callers
/// compare them with TutorialManager.activeStage).
/// </summary>
public static class TutorialStages
{
	/// <summary>
	/// The secondary weapon's switch, where the tutorial turns both attack buttons on; past it they
	/// follow the race.
	/// </summary>
	public const TutorialManager.Stages BASIC_ATTACKS = TutorialManager.Stages.SECONDARY_SWITCH;

	/// <summary>
	/// The charge lesson, which turns the charge button on.
	/// </summary>
	public const TutorialManager.Stages BASIC_ATTACKS_CHARGE = TutorialManager.Stages.CHARGE_TUTORIAL;

	/// <summary>
	/// The start lesson, whose arrow points at the start button.
	/// </summary>
	public const TutorialManager.Stages ARROWS_FEEDBACK = TutorialManager.Stages.START_TUTORIAL;
}
