/*
 * Walks players through tutorial stages in the menu that MenuFixture builds. A new player goes
 * from the opening dialog into the first mission's first window; other players resume from a saved
 * stage and go through the second car, the colour lesson with the eighth race, and the copilot
 * upgrade. Each step clicks or taps, then checks the live stage, the saved stage, which buttons
 * take touches and which dialog or window shows. Race scenes are registered so that loading one
 * keeps the race's GameMode for ResumeTutorial.
 */
using UnityEngine;
using Xunit;
using static MenuFixture;
using Stages = TutorialManager.Stages;

public class TutorialTests : MenuTest
{
	// A tap on the dialog once its text is written out.
	private static void Tap()
	{
		// One second lets the text write out, a single frame holds the press, and half a second
		// lets the dialog respond.
		Step(1f);
		Input.PressMouseButton(0);
		Step(1f / 60f);
		Input.ReleaseMouseButton(0);
		Step(0.5f);
	}

	[Fact]
	public void ANewPlayerIsWalkedFromTheOpeningDialogIntoTheFirstMissionAndItsFirstWindow()
	{
		GameMode race = null;
		// Loading Mission1 builds a race and keeps its GameMode for the later ResumeTutorial call.
		EngineLoop.RegisterScene("Mission1", () => race = Race());
		Menu(veteran: false);
		TutorialManager tutorial = TutorialManager.Instance;
		Assert.Equal(Stages.START_DIALOG, tutorial.activeStage);
		Assert.True(menu.panelDialogWindow.activeSelf);
		Assert.Equal(LayerMask.GetMask("UIDialog"), menu.transform.Find("UI Camera").GetComponent<Camera>().cullingMask);
		Assert.Equal("TutorialStart", DialogManager.Instance.ActiveDialog.dialogId);

		Tap();
		Assert.True(errors.Count == 0, string.Join("\n---\n", errors));
		Assert.Equal("Mission1", Application.loadedLevelName);
		// The save holds LOADMISSION_1 while the live stage has moved on to WAITFORSTARTPOPUP.
		Assert.Equal((int)Stages.LOADMISSION_1, Blackboard.saveGame.tutorialStage);
		Assert.Equal(Stages.WAITFORSTARTPOPUP, tutorial.activeStage);

		race.ResumeTutorial();
		Assert.Equal(Stages.START_EXPLANATION, tutorial.activeStage);
		// The window nearly stops time; tap-to-continue appears between 1 and 2.5 s.
		Assert.Equal(0.0001f, Time.timeScale);
		TutorialWindowManager window = Object.FindObjectOfType<TutorialWindowManager>();
		Assert.Equal("_TUTORIAL_START", window.text.key);
		Assert.True(window.sprites[0].activeSelf);
		Step(1f);
		Assert.False(window.tapToContinue.activeSelf);
		Step(1.5f);
		Assert.True(window.tapToContinue.activeSelf);
		// The back key pressed while the window slides out moves no further stage on.
		Click(window.background, 1f / 60f);
		Back();
		// Closing the window advances exactly one stage and restores normal time.
		Assert.Equal(Stages.WAITFORSTARTSTATE, tutorial.activeStage);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(window.gameObject.activeSelf);
	}

	// A player whose save holds a tutorial stage, driving the starter car with the first copilot.
	private TutorialManager Resume(Stages saved, int nextMission = 0)
	{
		StartGame();
		DRSaveGame save = Blackboard.saveGame;
		save.BuyCar("roadster");
		save.EquipCar("roadster");
		save.tutorialStage = (int)saved;
		save.ShowBossIfNotShown(0);
		save.StartNewCampaign("Campaign");
		// nextMission sets the campaign's next mission index: 0 for the car test, 5 for the colour
		// test and 4 for the copilot test.
		save.campaigns["Campaign"].currentSeasonMissionIndex = nextMission;
		Blackboard.Instance.SelectCopilot(0);
		menu = BuildMenu();
		Step(1f);
		return TutorialManager.Instance;
	}

	private static bool Touchable(GameObject button)
	{
		// Whether a button can be touched is read from its collider being enabled.
		return button.GetComponent<Collider>().enabled;
	}

	[Fact]
	public void AfterTheFirstRaceTheOfferAndTheBlockedCarScreenLeadToBuyingTheSecondCar()
	{
		TutorialManager tutorial = Resume(Stages.WAITFORMENU1);
		// WAITFORMENU1 moves on to PREBUY_DIALOG as the menu opens, and the save records that
		// stage.
		Assert.Equal(Stages.PREBUY_DIALOG, tutorial.activeStage);
		Assert.Equal((int)Stages.PREBUY_DIALOG, Blackboard.saveGame.tutorialStage);
		Assert.Same(menu.selectCarState, State);
		Assert.Equal("TutorialPrebuy", DialogManager.Instance.ActiveDialog.dialogId);

		Tap();
		Assert.False(menu.panelDialogWindow.activeSelf);
		Assert.Equal(Stages.UNIQUEREWARD, tutorial.activeStage);
		Assert.True(menu.uniqueReward.activeSelf);
		Assert.True(menu.infoPopUpExt.gameObject.activeSelf);
		Click(Get<GameObject>(menu.infoPopUpExt, "crossBtn"));
		// Closing the reward popup asks for confirmation; answering yes leads into car selection.
		Click(Get<GameObject>(Get<ConfirmPopupExt>(menu.infoPopUpExt, "confirm"), "yes"));

		MainMenu.SelectCarState cars = menu.selectCarState;
		Assert.Equal(Stages.CARSCROLLSELECT, tutorial.activeStage);
		Assert.True(menu.highlight.activeSelf);
		// Only the highlighted second car can be touched; scrolling left and going back are
		// blocked.
		Assert.True(Touchable(cars.carBtns[1]));
		Assert.False(Touchable(cars.leftBtn));
		Assert.False(Touchable(menu.backBtn.gameObject));
		Click(cars.carBtns[1]);
		Assert.Equal(Stages.BUY_UI_BLOCK, tutorial.activeStage);
		Assert.False(menu.highlight.activeSelf);
		Assert.True(Touchable(cars.leftBtn));
		Assert.False(Touchable(menu.backBtn.gameObject));
		Assert.True(menu.tutorialTapHere.transform.GetChild(0).gameObject.activeSelf);

		// The long wait after the click lets the purchase finish. The save then stays at
		// PREBUY_DIALOG while the live stage is BUY_CAR_POSTDIALOG.
		Click(cars.leftBtn, 12f);
		Assert.True(Touchable(menu.backBtn.gameObject));
		Assert.Equal("brawler", Blackboard.saveGame.currentCar);
		Assert.Equal(Stages.BUY_CAR_POSTDIALOG, tutorial.activeStage);
		Assert.Equal("TutorialCarBought", DialogManager.Instance.ActiveDialog.dialogId);
		Assert.Equal((int)Stages.PREBUY_DIALOG, Blackboard.saveGame.tutorialStage);
	}

	[Fact]
	public void TheColourLessonGivesAFreeColourAndTheEighthRaceAFreePowerUp()
	{
		GameMode race = null;
		EngineLoop.RegisterScene("Mission9", () => race = Race());
		TutorialManager tutorial = Resume(Stages.BLOCK_UI_CUSTOMIZE, 5);
		// The colour lesson starts with one free colour, and only customizing is open from the
		// home screen.
		Assert.Equal(1, Blackboard.saveGame.freeColors);
		Assert.True(Touchable(menu.homeState.customizeBtn));
		Assert.False(Touchable(menu.homeState.raceBtn));

		Click(menu.homeState.customizeBtn);
		Assert.Equal(Stages.BLOCK_UI_COLOR, tutorial.activeStage);
		Assert.True(menu.colorHighlights.activeSelf);
		Assert.False(Touchable(menu.backBtn.gameObject));
		Click(menu.customizeCarState.colorBtns[1].gameObject);
		Assert.Equal(Stages.BUY_COLOR, tutorial.activeStage);
		Assert.True(Touchable(menu.customizeCarState.floatingBtn));
		Assert.False(Touchable(menu.backBtn.gameObject));
		Click(menu.customizeCarState.floatingBtn, 12f);
		// Buying colour 1 spends the free colour, makes it owned for roadster and saves
		// WAITFORRACE8.
		Assert.Equal(0, Blackboard.saveGame.freeColors);
		Assert.True(Blackboard.saveGame.IsColorOwned("roadster", 0, 1));
		Assert.Equal(Stages.WAITFORRACE8, tutorial.activeStage);
		Assert.Equal((int)Stages.WAITFORRACE8, Blackboard.saveGame.tutorialStage);
		Assert.False(menu.colorHighlights.activeSelf);
		Assert.True(Touchable(menu.backBtn.gameObject));

		// The eighth mission, from the map.
		Blackboard.saveGame.campaigns["Campaign"].currentSeasonMissionIndex = 8;
		Blackboard.campaignManager.campaigns[0].seasons[0].missions[8].enemyLevel = 0;
		Back();
		// The waits after these clicks let the menu move to the map and the mission load.
		Click(menu.homeState.raceBtn, 3f);
		Click(menu.mapState.raceMissionBtn.gameObject);
		Click(menu.mapState.raceBtn, 0.5f);
		Assert.Equal("Mission9", Application.loadedLevelName);
		Assert.Equal(Stages.WAITFORPOWERUPPOPUP, tutorial.activeStage);
		// Loading the race grants one free power-up before the power-up window shows.
		Assert.Equal(1, Blackboard.saveGame.freePowerUps);
		race.ResumeTutorial();
		Assert.Equal(Stages.POWERUP_EXPLANATION, tutorial.activeStage);
		Assert.Equal("_TUTORIAL_POWERUPS1", Object.FindObjectOfType<TutorialWindowManager>().text.key);
	}

	[Fact]
	public void TheCopilotLessonPaysForTheWeaponUpgradeItPointsAt()
	{
		TutorialManager tutorial = Resume(Stages.BLOCK_UI_COP_IMPROVE, 4);
		MainMenu.SelectCopilotState copilots = menu.selectCopilotState;
		Assert.Same(copilots, State);
		int cash = Blackboard.saveGame.cash;
		Click(copilots.weapon1Tab);
		Assert.Equal(Stages.BLOCK_BUY_COP_IMPROVE, tutorial.activeStage);
		// Opening the weapon tab credits the level-1 upgrade price in advance, so buying the
		// upgrade leaves cash where it started.
		int price = copilots.currentCopilot.weapon1.GetUpgradePrice(true, 1);
		Assert.Equal(cash + price, Blackboard.saveGame.cash);

		Click(copilots.cashBtn);
		Assert.Equal(cash, Blackboard.saveGame.cash);
		Assert.Equal(1, Blackboard.saveGame.GetCopilotWeaponLevels(0)[0]);
		// The purchase raises the first copilot's first weapon to level 1 and sets the menu to
		// open on car upgrades.
		Assert.Equal(Stages.BACKTOMENUCOP, tutorial.activeStage);
		Assert.Equal(MenuStates.UPGRADE_CAR, Blackboard.Instance.menuInitialState);
		Assert.True(Touchable(menu.backBtn.gameObject));
	}
}
