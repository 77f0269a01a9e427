using UnityEngine;
using Xunit;
using static MenuFixture;

public class MenuTests : MenuTest
{
	[Fact]
	public void MenuBuildsThePlayersCarAndCopilotAndMovesBetweenItsScreens()
	{
		Menu();
		Assert.Same(menu.homeState, State);
		Assert.Equal("HomeState", Blackboard.applicationPlace);
		Assert.Same(Blackboard.saveGame, menu.saveGame);
		Assert.False(TutorialManager.Instance.gameObject.activeSelf);
		Assert.False(menu.panelDialogWindow.activeSelf);
		Assert.Equal("roadster", menu.GetCar().name);
		Assert.Same(Get<Transform>(menu, "playerCarParent"), menu.GetCar().transform.parent);
		Assert.Equal("Rookie", menu.GetCopilotController().name);
		Assert.False(menu.ShowBackBtn);
		MainMenu.HomeState home = menu.homeState;
		Assert.Equal("+" + GameInitializer.Instance.GetActiveData().facebookReward.ToString("n0"), Get<UILabel>(home, "fbRewardLbl").text);

		Click(Get<GameObject>(home, "selectBtn"));
		Assert.Same(menu.selectCarState, State);
		Assert.True(menu.ShowBackBtn);
		Back();
		Assert.Same(menu.homeState, State);
		Click(Get<GameObject>(home, "upgradeBtn"));
		Assert.Same(menu.upgradeCarState, State);
		Back();
		Click(home.customizeBtn);
		Assert.Same(menu.customizeCarState, State);
		Back();
		Click(home.copilotBtn);
		Assert.Same(menu.selectCopilotState, State);
		Back();
		Assert.Same(menu.homeState, State);

		// The first visit to the map shows the season's boss, which then hands over to the map.
		Click(home.raceBtn, 0.1f);
		Assert.Same(menu.bossState, State);
		Step(6f);
		Assert.Equal("warden", Get<Transform>(menu, "bossCarParent").GetChild(0).name);
		Assert.Same(menu.mapState, State);
		Assert.True(menu.mapScene.activeSelf);
		Back();
		Assert.Same(menu.homeState, State);
		Assert.True(menu.garageScene.activeSelf);
		Back();
		Assert.True(menu.exitApp.gameObject.activeSelf);
	}

	[Fact]
	public void MenuOpensOnTheScreenTheBlackboardAsksForOnce()
	{
		StartGame();
		Veteran();
		Blackboard.Instance.menuInitialState = MenuStates.UPGRADE_CAR;
		menu = BuildMenu();
		Step(1f);
		Assert.Same(menu.upgradeCarState, State);
		Assert.Equal(MenuStates.HOME, Blackboard.Instance.menuInitialState);
		Back();
		Assert.Same(menu.homeState, State);
	}
}
