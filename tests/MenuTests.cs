/*
 * Drives the main menu through its screens using the helpers of MenuTest and the statically
 * imported MenuFixture. Menu and BuildMenu build the menu, Click and Back press buttons and the
 * back key, Step moves time on, and Get reads members by name. Each test checks which screen state
 * is current after every action, along with the blackboard and save-game values those screens read
 * or write. The expected names, prices, rewards and levels come from the fixture's data.
 */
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
		// The reward label shows the active data's facebookReward with a leading plus sign and
		// group separators, from the "n0" format.
		Assert.Equal("+" + GameInitializer.Instance.GetActiveData().facebookReward.ToString("n0"), Get<UILabel>(home, "fbRewardLbl").text);

		// Each of the four garage buttons opens its own screen, and Back brings the menu home
		// again.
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
		// Six seconds is enough for the boss screen to put its car under the boss parent and hand
		// over to the map.
		Step(6f);
		Assert.Equal("warden", Get<Transform>(menu, "bossCarParent").GetChild(0).name);
		Assert.Same(menu.mapState, State);
		Assert.True(menu.mapScene.activeSelf);
		Back();
		Assert.Same(menu.homeState, State);
		Assert.True(menu.garageScene.activeSelf);
		// Back from the home screen opens the exit prompt instead of changing screen.
		Back();
		Assert.True(menu.exitApp.gameObject.activeSelf);
	}

	[Fact]
	public void MenuOpensOnTheScreenTheBlackboardAsksForOnce()
	{
		// menuInitialState is expected to be used once: the menu opens on the upgrade screen and
		// resets the field to HOME, so a later menu would open at home.
		StartGame();
		Veteran();
		Blackboard.Instance.menuInitialState = MenuStates.UPGRADE_CAR;
		menu = BuildMenu();
		Step(1f);
		Assert.Same(menu.upgradeCarState, State);
		Assert.Equal(MenuStates.HOME, Blackboard.Instance.menuInitialState);
		Back();
		Assert.Same(menu.homeState, State);
		// With no copilot hired, the copilots' screen is left untouched.
		Click(menu.homeState.copilotBtn);
		Assert.Same(menu.selectCopilotState, State);
		Back();
		Assert.Same(menu.homeState, State);
	}

	[Fact]
	public void TheBackKeyClosesTheShopFirstAndIsIgnoredInTheTutorialsMenuLessons()
	{
		// The back key first closes the open shop and leaves the car screen in place. During the
		// tutorial's CARSCROLLSELECT stage it does nothing, and once the tutorial has ENDED it
		// returns home.
		Menu();
		Click(Get<GameObject>(menu.homeState, "selectBtn"));
		Click(Get<UIWidget>(menu, "shopBtn").gameObject);
		Assert.True(BravoShop.Instance.IsOpen);
		Back();
		Assert.False(BravoShop.Instance.IsOpen);
		Assert.Same(menu.selectCarState, State);

		TutorialManager.Instance.activeStage = TutorialManager.Stages.CARSCROLLSELECT;
		Back();
		Assert.Same(menu.selectCarState, State);
		TutorialManager.Instance.activeStage = TutorialManager.Stages.ENDED;
		Back();
		Assert.Same(menu.homeState, State);
	}

	[Fact]
	public void BuyingACarAtItsOfferPriceCelebratesItAndReturnsToTheCars()
	{
		Menu();
		Click(Get<GameObject>(menu.homeState, "selectBtn"));
		MainMenu.SelectCarState cars = menu.selectCarState;
		// The car buttons follow the fixture's car order.
		Assert.Equal(new[] { "roadster", "brawler", "warden", "marauder" }, cars.carBtns.ConvertAll(b => b.name));
		Click(cars.carBtns[1]);
		Assert.Equal("brawler", menu.GetCar().name);
		// Brawler's offer price is 11,250, shown with a -25% label. Buying the car takes exactly
		// that amount from the 100000 cash.
		Assert.Equal("11,250", Get<UILabel>(cars, "cashLbl").text);
		Assert.Equal("-25%", Get<UILabel>(cars, "offerLbl").text);

		Click(cars.leftBtn, 1f);
		Assert.Same(menu.carBoughtState, State);
		Assert.Equal(100000 - 11250, Blackboard.saveGame.cash);
		Assert.Equal("brawler", Blackboard.saveGame.currentCar);
		// Twelve seconds covers the purchase celebration, which then returns to the car screen.
		// The bought car's right button now offers customizing, and no offer is left for it.
		Step(12f);
		Assert.Same(cars, State);
		Assert.Equal(" Brawler", menu.carBoughtState.carNameText.Text);
		Assert.Equal("_CUSTOMIZE_CAR", Get<UILabel>(cars, "rightLbl").text);
		Assert.Null(Blackboard.offersManager.GetAvailableOffer(OfferType.CAR, "brawler", "NONE"));
	}

	[Fact]
	public void OptionsAndBackButtonsSwapAndALevelUpDimsTheMenuUnderItsPopup()
	{
		Menu();
		// The profile-options buttons and the back button are exclusive: switching one off
		// switches the other on, and the achievement button is hidden with the options.
		Assert.True(menu.ShowProfileOptsBtns);
		menu.ShowProfileOptsBtns = false;
		Assert.True(menu.ShowBackBtn);
		Assert.False(Get<UIWidget>(menu, "achievementBtn").gameObject.activeSelf);
		menu.ShowBackBtn = false;
		Assert.True(menu.ShowProfileOptsBtns);

		// A popup closing fades the dim panel out; a level up right then keeps it, at full alpha.
		menu.ShowPopup(menu.optionsPopup);
		Step(1f);
		menu.optionsPopup.Close();
		Step(0.1f);
		Blackboard.saveGame.AddExp(100000);
		Step(1.5f);
		Assert.True(menu.fadePanel.activeSelf);
		Assert.Equal(1f, menu.fadePanel.GetComponent<UIRect>().alpha);
		Assert.True(menu.levelUpPopup.gameObject.activeSelf);
	}

	[Fact]
	public void ACarWithFewerSkinsDropsTheSurplusSkinButtons()
	{
		Menu();
		CarBuilder.GarageCar brawler = Blackboard.carBuilder.GetCar("brawler");
		// Four skin entries, repeating the first two, make the customize screen build four
		// buttons.
		brawler.skins = new[] { brawler.skins[0], brawler.skins[1], brawler.skins[0], brawler.skins[1] };
		// A model of its own: two cars of one model keep their buttons.
		brawler.carPrefab = new GameObject("brawler");
		Blackboard.saveGame.BuyCar("brawler");
		menu.customizeCarState.UpdateSkins("brawler");
		Transform wrap = menu.customizeCarState.skinBtns[0].transform.parent;
		Assert.Equal(4, wrap.childCount);
		// Changing to the roadster is expected to cut the list to two buttons; after a short step
		// the surplus buttons are also gone from their parent.
		menu.customizeCarState.UpdateSkins("roadster");
		Step(0.1f);
		Assert.Equal(2, menu.customizeCarState.skinBtns.Count);
		Assert.Equal(2, wrap.childCount);
	}

	/// <summary>
	/// Opens the map on a chosen mission of the first campaign's first season, with an optional
	/// override of that mission's enemy level. ShowBossIfNotShown(0) and the current mission index
	/// are set before the race button is clicked, after which the map is expected within 3 s.
	/// </summary>
	private MainMenu.MapState Map(int missionIndex, int enemyLevel = -1)
	{
		Menu();
		if (enemyLevel >= 0)
		{
			Blackboard.campaignManager.campaigns[0].seasons[0].missions[missionIndex].enemyLevel = enemyLevel;
		}
		Blackboard.saveGame.ShowBossIfNotShown(0);
		Blackboard.saveGame.campaigns["Campaign"].currentSeasonMissionIndex = missionIndex;
		Click(menu.homeState.raceBtn, 3f);
		Assert.Same(menu.mapState, State);
		return menu.mapState;
	}

	[Fact]
	public void ChoosingTheStoryMissionShowsItsRewardAndRequirementAndLaunchesItsRace()
	{
		// With an enemy level of 50, the first mission's requirement label shows 50 and its cash
		// reward is 500.
		MainMenu.MapState map = Map(0, 50);
		Assert.True(map.raceMissionBtn.gameObject.activeSelf);
		Click(map.raceMissionBtn.gameObject);
		Assert.Equal("500", Get<UILabel>(map, "singleCashRewardLbl").text);
		Assert.Equal("50", Get<UILabel>(map, "raceRequiredLvlLbl").text);
		Assert.True(Get<GameObject>(map, "raceBtnGrp").activeSelf);

		// Launching loads Mission1, takes one fuel from the default amount, selects race index 0
		// and sets the place to LOADING.
		Click(map.raceBtn, 0.5f);
		Assert.Equal("Mission1", Application.loadedLevelName);
		Assert.Equal(Blackboard.DEFAULT_FUEL_AMOUNT - 1, Blackboard.saveGame.fuel);
		Assert.Equal(0, CampaignManager.SelectedRace.levelOrIndex);
		Assert.Equal("LOADING", Blackboard.applicationPlace);
	}

	[Fact]
	public void ChallengeRewardsFollowTheDifficultyAndAMissionIsRefusedBelowItsUpgradeOrWithoutFuel()
	{
		MainMenu.MapState map = Map(2);
		Click(map.challengeMissionBtn.gameObject);
		// The challenge pays 600 at the default difficulty and 900 on hard, 1.5 times as much.
		Assert.Equal("600", Get<UILabel>(map, "singleCashRewardLbl").text);
		Click(Get<DoubleSpriteButton>(map, "hardBtn").gameObject);
		Assert.Equal("900", Get<UILabel>(map, "singleCashRewardLbl").text);
		Assert.True(Get<GameObject>(map, "raceBtnGrp").activeSelf);

		// The third mission asks for a suspension upgrade: the race button leads to that upgrade.
		Click(map.raceMissionBtn.gameObject);
		Assert.False(Get<GameObject>(map, "raceBtnGrp").activeSelf);
		Assert.Equal("_NEED_TO_UPGRADE", Get<UILabel>(map, "nonRaceBtnLbl").text);
		Assert.EndsWith("_SUSPENSION _LEVEL 1[-]", Get<UILabel>(map, "raceRequiredSpecLbl").text);
		Click(map.raceBtn);
		Assert.Same(menu.upgradeCarState, State);
		Assert.Equal(CarSpecs.SpecType.SUSPENSION, Get<CarSpecs.SpecType>(menu.upgradeCarState, "specType"));

		Back(3f);
		Assert.Same(map, State);
		// Fuel is set to 0 through its property by reflection. The challenge then shows
		// _FILL_TANK, and the race button opens the fuel popup instead of leaving the map.
		typeof(DRSaveGame).GetProperty("fuel").SetValue(Blackboard.saveGame, 0);
		Click(map.challengeMissionBtn.gameObject);
		Assert.Equal("_FILL_TANK", Get<UILabel>(map, "nonRaceBtnLbl").text);
		Click(map.raceBtn);
		Assert.Same(map, State);
		Assert.True(menu.fuelPopup.gameObject.activeSelf);
	}

	[Fact]
	public void MenuCameraTravelsToTheScreensTargetAndBackToItsOrbit()
	{
		Menu();
		MenuCameraController cams = MenuCameraController.Instance;
		Transform rig = cams.transform;
		Vector3 rest = rig.position;
		Transform stand = Get<Transform>(menu, "copilotParent");
		// The copilot screen is expected to move the rig to the stand raised by 1.2, at yaw 180
		// while the stand is turned 20 degrees. The camera sits 3 back, the orbit is off and the
		// noise is on.
		stand.position = new Vector3(3f, 0f, 2f);
		stand.eulerAngles = new Vector3(0f, 20f, 0f);
		Click(menu.homeState.copilotBtn);
		Assert.Equal(new Vector3(3f, 1.2f, 2f), rig.position);
		Assert.Equal(180f, rig.eulerAngles.y, 3);
		Assert.Equal(new Vector3(0f, 0f, -3f), cams.cam.transform.localPosition);
		Assert.False(cams.orbital.enabled);
		Assert.True(cams.noise.enabled);

		// Back restores the rig's rest position and the camera distance of 6, and swaps the orbit
		// and noise back.
		Back();
		Assert.Equal(rest, rig.position);
		Assert.Equal(-6f, cams.cam.transform.localPosition.z);
		Assert.True(cams.orbital.enabled);
		Assert.False(cams.noise.enabled);

		// Dragging the background turns the orbit, its tilt held between 5 and 30 degrees.
		float yaw = rig.eulerAngles.y;
		// Ten drags of 20 across and -100 down, then 5 s to settle: the yaw must have moved, and
		// the pitch must stop at its 30-degree limit.
		menu.lastTouchPanel.SendMessage("OnPress", true);
		for (int i = 0; i < 10; i++)
		{
			menu.lastTouchPanel.SendMessage("OnDrag", new Vector2(20f, -100f));
			Step(1f / 60f);
		}
		menu.lastTouchPanel.SendMessage("OnPress", false);
		Step(5f);
		Assert.NotEqual(yaw, rig.eulerAngles.y, 1);
		Assert.Equal(30f, rig.eulerAngles.x, 1);
	}
}
