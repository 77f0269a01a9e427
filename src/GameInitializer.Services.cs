/// <summary>
/// What the active sample hands to the other services: the shared state and the tracker start
/// with it, and its chest table, when it has one, replaces the rewards manager's.
/// </summary>
public partial class GameInitializer
{
	partial void InitializeServices()
	{
		Blackboard.Instance.Initialize();
		EventTracker.Instance.Initialize(sampleID, Blackboard.Instance.BUNDLE_VERSION);
		if (GetActiveData().chestRewards.Count > 0)
			Blackboard.rewardManager.GameVarsOverride(GetActiveData().chestRewards);
	}
}
