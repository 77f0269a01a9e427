/*
 * Tests that drive a mission scene built in code through its end: the recorded win or loss, the
 * results screen and its rewards, chest and fuel popups, then the pause window and several
 * developer tools. The constructor starts the game and selects the first campaign before any test
 * runs. Launch registers a builder for "Mission1" and loads it; the builder stores each new scene
 * in the shared field, and Loaded waits on that field, so reloads triggered by a retry are picked
 * up the same way. Find, Text and Click reach the end-game window by its child paths, and Results
 * waits through the score sequence to the rewards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;
using Xunit;

// The race end and its results screen, the pause window, and the race's developer tools.
public class RaceEndTests : RaceTest
{
	/// <summary>
	/// Read from the blackboard only after StartGame; its first campaign is selected so GetRace and
	/// SelectedRace refer to that campaign's missions.
	/// </summary>
	private readonly CampaignManager campaign;
	private readonly DRSaveGame save;
	/// <summary>
	/// Written by the registered Mission1 builder on every load and read by Loaded; a retry's
	/// reload replaces it with the new scene.
	/// </summary>
	private RaceScene scene;

	/// <summary>
	/// StartGame runs first because the blackboard's campaign manager and save game are read right
	/// after it.
	/// </summary>
	public RaceEndTests()
	{
		RaceScene.StartGame();
		campaign = Blackboard.campaignManager;
		campaign.SelectCampaign(campaign.campaigns[0]);
		save = Blackboard.saveGame;
	}

	// The first mission as the map launches it: its scene, "Mission1", is built, with its music, each
	// time it loads; the race waits in its intro.
	private RaceScene Launch(Action<RaceScene> _setUp = null)
	{
		// Copilot 1 is assigned to the first season mission on every launch; the win test selects
		// copilot 1 and checks the affinity it gains.
		campaign.GetRace(RaceType.SeasonMission, 0).playerCopilot = 1;
		// The builder runs on each load of "Mission1", so a retry rebuilds the scene and runs
		// _setUp again, e.g. the pause test's 16-second intro applies to both races.
		EngineLoop.RegisterScene("Mission1", () =>
		{
			RaceScene race = scene = RaceScene.Build();
			// A one-second intro with a half-second enemy phase lets tests reach the race after a
			// short wait.
			race.camera.introState.introTime = 1f;
			race.camera.introState.enemyTime = 0.5f;
			GameObject music = race.Add("Music");
			music.AddComponent<AudioSource>();
			music.AddComponent<MusicManager>();
			// _setUp runs while the root is still inactive, so changes such as the race's
			// hardReward or a null enemyCar are in place before the scene's components wake.
			if (_setUp != null)
			{
				_setUp(race);
			}
			// Activating the root last starts the scene only once it is fully set up.
			race.root.SetActive(true);
		});
		SceneLoader.LoadScene("Mission1");
		return Loaded();
	}

	private RaceScene Loaded()
	{
		// Clearing the field first means only a scene built by a load during this wait is
		// returned, never the previous race.
		scene = null;
		RaceScene.Until(() => scene != null && scene.Ready);
		return scene;
	}

	// A race launched and played into attack for a second.
	private RaceScene Attack(Action<RaceScene> _setUp = null)
	{
		RaceScene race = Launch(_setUp);
		race.Launch();
		race.Mode(GameModeTypes.ATTACK);
		RaceScene.Step(1f);
		return race;
	}

	private static void Kill(VehicleFSM _car, VehicleFSM _by)
	{
		Transform car = _car.CarTransform;
		// One hit of 100000 NORMAL damage is credited to _by's car object and applied upward at
		// the victim's own position; the tests use it to end a race as a loss.
		_car.LifeModule.ApplyDamage(100000f, _by.CarTransform.gameObject, car, car.position, Vector3.up, false, LifeModule.DamageTypes.NORMAL);
	}

	private static GameObject Find(string _path)
	{
		// Returns null for a missing path, which lets the loss test check that the gold row was
		// never created; Text and Click instead throw on a missing path.
		Transform t = DRHud.Instance.endGameWindowInstance.transform.Find(_path);
		return t != null ? t.gameObject : null;
	}

	private static string Text(string _path)
	{
		return Find(_path).GetComponent<UILabel>().text;
	}

	private static void Click(string _path)
	{
		// Sends the same OnClick message a UI click would deliver.
		Find(_path).SendMessage("OnClick");
	}

	// The score sequence ends in the video offer; declining it shows the rewards and the footer.
	private static void Results()
	{
		// The video offer can take up to 20 seconds of simulated time to appear after the scores.
		RaceScene.Until(() => Find("VideoPopup").activeSelf, 20f);
		Click("VideoPopup/Cross");
		// The screen is done once either Next or the closed chest accepts clicks; with a chest
		// waiting, Next stays disabled until it is opened.
		RaceScene.Until(() => Find("Bottom/Next").GetComponent<Collider>().enabled || Find("Chest/Closed").GetComponent<Collider>().enabled, 20f);
	}

	private static string[] Played()
	{
		// Clip names on the sound manager's sources, used to check whether the win or lose jingle
		// was played.
		return SoundManager.Instance.GetAllAudioSources().Where(s => s.clip != null).Select(s => s.clip.name).ToArray();
	}

	private void AssertQuitErrors()
	{
		// Quitting to the menu logs three errors; only the first line of each is compared, and the
		// list is cleared afterwards.
		Assert.Equal(new[] { "AAA: 1", "AAA: 2", "AAA: 3" }, errors.Select(e => e.Split('\n')[0]));
		errors.Clear();
	}

	[Fact]
	public void AWonRaceIsRecordedAndItsResultsShowTheScoresGrantTheRewardsAndAChest()
	{
		// Copilot 1 must be selected for the 200 affinity to land on it; a chest chance of 100
		// makes the winner's chest appear.
		Blackboard.Instance.SelectCopilot(1);
		save.chestChance = 100;
		RaceScene race = Attack(_race => CampaignManager.SelectedRace.hardReward = 10);
		// The mission's opponent is named on the HUD and on the intro's card.
		Transform hud = DRHud.Instance.transform;
		Assert.Equal(new[] { "Novice", "Novice" }, new[] { hud.Find("RightPanel/Name"), hud.Find("RightPresentation/Name") }.Select(t => t.GetComponent<UILabel>().text));
		int cash = save.cash;
		// The win is recorded at once: the counters and the next mission index are checked before
		// any results are shown.
		race.mode.EndGame(true);
		Assert.Equal(1, save.racesWon);
		Assert.Equal(1, save.campaigns["Campaign"].racesWonCounter[0]["SeasonMission"]);
		Assert.Equal(1, campaign.GetNextSeasonMissionIndex());

		// After the end's delay the results: the win, and the score, each stat of the race shown.
		RaceScene.Until(() => Find("Upper").activeSelf, 7f);
		Assert.Equal(new[] { "_WIN", "_LOSE", "Novice" }, new[] { Text("Upper/Player/Result"), Text("Upper/Enemy/Result"), Text("Upper/Enemy/Name") });
		Assert.Contains("Win", Played());
		Assert.DoesNotContain("Lose", Played());
		RaceScene.Until(() => Find("VideoPopup").activeSelf, 20f);
		// The four scores add up to the total: 3500 + 100 + 0 + 1500 = 5100.
		Assert.Equal(new[] { "3,500", "100", "0", "1,500" }, new[] { "Race", "Start", "Precision", "Health" }.Select(s => Text("Results/" + s + "/Value")));
		Assert.False(Find("Results/Charge").activeSelf);
		Assert.False(Find("Results/Curve").activeSelf);
		Assert.Equal("5,100", Text("Total/Amount"));

		// The score's experience, the copilot's affinity, the performance cash and the prizes.
		Results();
		Assert.Equal(5100, save.totalExperience);
		Assert.Equal(200, save.GetCopilotAffinity());
		Assert.Equal(new[] { "+5,100", "+200" }, new[] { Text("Rewards/Grid/Level/Added"), Text("Rewards/Grid/Affinity/Added") });
		// Performance cash is a tenth of the total, 5100 / 10 = 510, and the race prize is 500, so
		// cash rises by 1010.
		Assert.Equal(new[] { "+510", "+500" }, new[] { Text("Rewards/Grid/Performance Money(Clone)/Earned"), Text("Rewards/Grid/Race Cash Money(Clone)/Earned") });
		Assert.Equal("+10", Text("Rewards/Grid/Race Gold Money(Clone)/Earned"));
		Assert.Equal(new[] { cash + 1010, 10 }, new[] { save.cash, save.gold });
		Assert.True(Find("Bottom/Share").activeSelf);
		Assert.False(Find("Bottom/Retry").activeSelf);
		// R, the editor's replay key, pays nothing more.
		Input.PressKey(KeyCode.R);
		RaceScene.Step(1f / 60f);
		Input.ReleaseKey(KeyCode.R);
		RaceScene.Step(10f);
		Assert.Equal(cash + 1010, save.cash);

		// The winner's chest: opened, its reward shown, and granted on thanks.
		Click("Chest/Closed");
		RaceScene.Until(() => Find("ChestPopup").activeSelf);
		Assert.Equal("1", Text("ChestPopup/Reward/Amount/Value"));
		Assert.Equal("_rewardUpgrade", Text("ChestPopup/Reward/AmountName"));
		Click("ChestPopup/Thanks");
		Assert.Equal(1, save.freeUpgrades);
		RaceScene.Step(1f);
		Assert.True(Find("Bottom/Next").GetComponent<Collider>().enabled);

		// Next quits to the menu, saving the profile.
		Click("Bottom/Next");
		// The quit errors are checked straight after the click, before the step that loads the
		// menu.
		AssertQuitErrors();
		RaceScene.Step(0.1f);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		// The saved profile is read back from disk to prove the win, experience, cash and mission
		// index were written.
		DRSaveGame saved = LitJson.JsonMapper.ToObject<DRSaveGame>(File.ReadAllText(Path.Combine(dataDir, "DRSaveGame.json")));
		Assert.Equal(new[] { 1, 5100, cash + 1010, 1 }, new[] { saved.racesWon, saved.totalExperience, saved.cash, saved.campaigns["Campaign"].currentSeasonMissionIndex });
	}

	[Fact]
	public void ALostRaceCutsThePrizePaysNoGoldGivesNoChestAndItsRetryReloadsTheRaceForFuel()
	{
		save.chestChance = 100;
		RaceScene race = Attack(_race => CampaignManager.SelectedRace.hardReward = 10);
		int cash = save.cash;
		Kill(race.player, race.enemy);
		RaceScene.Until(() => Find("Upper").activeSelf, 7f);
		Assert.Equal(new[] { "_LOSE", "_WIN" }, new[] { Text("Upper/Player/Result"), Text("Upper/Enemy/Result") });
		Assert.Contains("Lose", Played());
		Results();
		// The loss scores 1500 for the race and 0 for health; the Start score's 100 makes the
		// total 1600.
		Assert.Equal(new[] { "1,500", "0", "1,600" }, new[] { Text("Results/Race/Value"), Text("Results/Health/Value"), Text("Total/Amount") });
		// 75% of the prize of 500, the performance cash, and neither the gold nor its window.
		Assert.Equal(cash + 375 + 160, save.cash);
		Assert.Equal(0, save.gold);
		Assert.Null(Find("Rewards/Grid/Race Gold Money(Clone)"));
		Assert.False(Find("Chest/Closed").activeSelf);
		// Share is hidden and Retry shows its Ok state because fuel remains.
		Assert.Equal(new[] { false, true, true, false }, new[] { "Bottom/Share", "Bottom/Retry", "Bottom/Retry/Ok", "Bottom/Retry/NoFuel" }.Select(p => Find(p).activeSelf));

		Click("Bottom/Retry");
		// The fuel unit is spent on the click itself, before the reload.
		Assert.Equal(Blackboard.DEFAULT_FUEL_AMOUNT - 1, save.fuel);
		Assert.Same(CampaignManager.LatestPlayedRace, CampaignManager.SelectedRace);
		RaceScene again = Loaded();
		Assert.NotSame(race.mode, again.mode);
		// The reloaded race has a new game mode that starts back in its intro.
		Assert.Same(again.mode.introState, again.mode.Fsm.GetCurrentState());
	}

	[Fact]
	public void WithoutFuelTheRetryOpensTheFuelPopupWhoseGoldFillsTheTank()
	{
		RaceScene race = Attack();
		// Calling MoveNext once runs the iterator up to its first yield, which is enough to empty
		// the tank here.
		save.ModifyFuel(-save.fuel).MoveNext();
		// The false flag adds 15 of the currency the fuel price is paid in: 15 − 10 leaves the 5
		// checked after Fill.
		save.ModifyMoney(15, false);
		Kill(race.player, race.enemy);
		Results();
		Assert.Equal(new[] { false, true }, new[] { "Bottom/Retry/Ok", "Bottom/Retry/NoFuel" }.Select(p => Find(p).activeSelf));
		Click("Bottom/Fuel");
		Assert.True(Find("FuelPopup").activeSelf);
		Assert.Equal("10", Text("FuelPopup/Price"));
		// Clicking the fade behind the popup closes it without buying.
		Click("Fade");
		Assert.False(Find("FuelPopup").activeSelf);

		Click("Bottom/Retry");
		Assert.True(Find("FuelPopup").activeSelf);
		// An empty-tank retry only opens the popup; no reload starts.
		Assert.Equal("Mission1", Application.loadedLevelName);
		Click("FuelPopup/Fill");
		RaceScene.Step(0.1f);
		Assert.Equal(new[] { 5, save.maxFuel }, new[] { save.gold, save.fuel });
		Assert.Equal(new[] { true, false }, new[] { "Bottom/Retry/Ok", "Bottom/Retry/NoFuel" }.Select(p => Find(p).activeSelf));
		Click("Bottom/Retry");
		// After filling, the retry reloads and spends one unit of the full tank.
		Assert.NotSame(race, Loaded());
		Assert.Equal(save.maxFuel - 1, save.fuel);
	}

	[Fact]
	public void AFullAffinityShowsCompleteALevelGainedOpensItsPopupAndTheOpenedChestsFlaresStop()
	{
		Blackboard.Instance.SelectCopilot(1);
		// 9900 plus the win's 200 reaches the full 10000, shown as complete with a full bar.
		save.ModifyCopilotAffinity(9900);
		save.AddExp(15000);
		// Two fuel units are spent so the level-up popup's refill to maxFuel can be seen.
		save.ModifyFuel(-2).MoveNext();
		save.chestChance = 100;
		RaceScene race = Attack();
		race.mode.EndGame(true);
		// The video asked for and none to show: no bonus.
		RaceScene.Until(() => Find("VideoPopup").activeSelf, 30f);
		// With no video available, Watch applies no bonus: performance cash stays +510, not
		// doubled.
		Click("VideoPopup/Watch");
		RaceScene.Until(() => Find("Chest/Closed").GetComponent<Collider>().enabled, 20f);
		Assert.Equal(new[] { "Video Bonus NOT Applied (x2)", "+510" }, new[] { Text("Rewards/Grid/Performance Money(Clone)/x2Icon"), Text("Rewards/Grid/Performance Money(Clone)/Earned") });
		Assert.Equal(10000, save.GetCopilotAffinity());
		Assert.Equal(Localization.Get("_COMPLETE"), Text("Rewards/Grid/Affinity/Added"));
		Assert.Equal(1f, Find("Rewards/Grid/Affinity/Bar").GetComponent<UISprite>().fillAmount);
		Assert.Equal(2, save.level);

		Transform flare = Find("Chest/Flare1").transform;
		Click("Chest/Closed");
		// Once the chest is opened the flare stops turning: its angle is read, then read again
		// half a second later and must match.
		RaceScene.Step(1.1f);
		float angle = flare.localEulerAngles.z;
		RaceScene.Step(0.5f);
		Assert.Equal(angle, flare.localEulerAngles.z);

		RaceScene.Until(() => Find("ChestPopup").activeSelf);
		Click("ChestPopup/Thanks");
		// The level-up popup follows the chest's Thanks, and its fuel refill happens only when it
		// is closed.
		Assert.True(Find("LevelUpPopup").activeSelf);
		Assert.Equal(Blackboard.DEFAULT_FUEL_AMOUNT - 2, save.fuel);
		Click("LevelUpPopup/Cross");
		Assert.False(Find("LevelUpPopup").activeSelf);
		Assert.Equal(save.maxFuel, save.fuel);
	}

	[Fact]
	public void AloneThePlayerWinsTheSingleResultsWhoseAnimationsATouchSkips()
	{
		save.chestChance = 100;
		// With no enemy car the race has no opponent, so the single-player results are shown
		// instead of the duel.
		RaceScene race = Launch(_race => CampaignManager.SelectedRace.enemyCar = null);
		race.Launch();
		race.Mode(GameModeTypes.CURVE);
		// The player's AI must be on the race loop before the race is ended.
		RaceScene.Until(() => race.player.Ia.GetCircuit() == race.loop);
		int cash = save.cash;
		race.mode.EndGame(true);
		RaceScene.Until(() => Find("Single").activeSelf, 4f);
		Assert.Equal(save.GetMyName(), Text("Single/Player/Name"));
		Assert.Contains("Win", Played());
		// A touch on the background skips the animations, so the video offer comes within 1.5
		// seconds.
		Click("Background");
		RaceScene.Until(() => Find("VideoPopup").activeSelf, 1.5f);
		Results();
		Assert.Equal(new[] { true, true, false, false, false, true }, new[] { "Race", "Start", "Charge", "Precision", "Health", "Curve" }.Select(s => Find("Results/" + s).activeSelf));
		// Parses the total with thousands separators; cash rises by the 500 prize plus a tenth of
		// that total.
		Assert.Equal(cash + 500 + int.Parse(Text("Total/Amount"), System.Globalization.NumberStyles.AllowThousands) / 10, save.cash);
		Assert.True(Find("Bottom/Share").activeSelf);
		// The skipped screen draws its chest once, and waits for it to be opened.
		RaceScene.Step(1f);
		Assert.True(Find("Chest/Closed").activeSelf);
		Assert.False(Find("Bottom/Next").GetComponent<Collider>().enabled);
	}

	private static PauseWindow Pause()
	{
		RaceScene.Tap(DRButtonKey.PAUSE);
		Assert.True(PauseWindow.Instance.gameObject.activeSelf);
		return PauseWindow.Instance;
	}

	[Fact]
	public void ThePauseWindowPausesAndResumesTheRaceItsRetrySpendsFuelAndReloadsAndQuitSaves()
	{
		// Each race of the mission sits through a long intro, past the tracker's first checkpoint.
		int sent = GameAnalytics.Sent.Count;
		RaceScene race = Launch(_race => _race.camera.introState.introTime = 16f);
		// The 16 seconds of intro carry the race past its 15-second tracking point before launch.
		RaceScene.Step(16f);
		race.Launch();
		race.Mode(GameModeTypes.ATTACK);
		GameObject sight = DRHud.Instance.weaponSight.gameObject;
		Assert.True(sight.activeSelf);
		PauseWindow pause = Pause();
		// Pausing sets the time scale to 0.0001 rather than zero, disables the mode's state
		// machine and hides the weapon sight.
		Assert.Equal(0.0001f, Time.timeScale);
		Assert.False(race.mode.Fsm.enabled);
		Assert.False(sight.activeSelf);
		Assert.Equal(Color.white, pause.resetSp.color);
		pause.resumeSp.SendMessage("OnClick");
		Assert.False(pause.gameObject.activeSelf);
		Assert.Equal(new object[] { 1f, true, true }, new object[] { Time.timeScale, race.mode.Fsm.enabled, sight.activeSelf });

		// Retry: a unit of fuel, a retry of the mission counted, and the race scene again.
		Race selected = CampaignManager.SelectedRace;
		// Retry from the pause window spends fuel, counts a mission retry, and restores the time
		// scale before reloading.
		Pause().resetSp.SendMessage("OnClick");
		Assert.Equal(Blackboard.DEFAULT_FUEL_AMOUNT - 1, save.fuel);
		Assert.Equal(1, save.storyRetries["Mission1"]);
		Assert.Equal(1f, Time.timeScale);
		RaceScene again = Loaded();
		Assert.NotSame(race.mode, again.mode);
		Assert.Same(selected, CampaignManager.SelectedRace);
		RaceScene.Step(16f);
		// Each of the two races sends one 15-second enemy-life event during its 16-second intro,
		// so two are found since the baseline.
		Assert.Equal(2, GameAnalytics.Sent.Skip(sent).Count(e => e.Contains(":15SECONDS:ENEMY LIFE")));

		// Quit: the menu asked for, opening on the car upgrades, and the profile saved.
		again.Launch();
		Pause().quitSp.SendMessage("OnClick");
		AssertQuitErrors();
		Assert.Equal(1f, Time.timeScale);
		RaceScene.Step(0.1f);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		// Quitting from the pause window makes the menu open on the car upgrades.
		Assert.Equal(MenuStates.UPGRADE_CAR, Blackboard.Instance.menuInitialState);
		DRSaveGame saved = LitJson.JsonMapper.ToObject<DRSaveGame>(File.ReadAllText(Path.Combine(dataDir, "DRSaveGame.json")));
		Assert.Equal(new[] { Blackboard.DEFAULT_FUEL_AMOUNT - 1, 1 }, new[] { saved.fuel, saved.storyRetries["Mission1"] });
	}

	[Fact]
	public void WithoutFuelOrEarlyInTheTutorialThePauseGreysAndRefusesRetryAndQuitAndItsSwitchesSetTheProfile()
	{
		save.ModifyFuel(-save.fuel).MoveNext();
		RaceScene race = Attack();
		PauseWindow pause = Pause();
		// Greyed buttons use this colour with a darker label outline and grey sprites.
		Color grey = new Color32(136, 136, 136, 255);
		Assert.Equal(new object[] { "button_grey", grey, (Color)new Color32(107, 107, 107, 255), "button_grey_hover" },
			new object[] { pause.resetSp.spriteName, pause.resetSp.color, pause.resetLbl.effectColor, pause.resetSp.transform.Find("Replay Touch Btn").GetComponent<UISprite>().spriteName });
		Assert.NotEqual(grey, pause.quitSp.color);
		// With no fuel the retry is refused: the same mode stays current and the race remains
		// paused.
		pause.resetSp.SendMessage("OnClick");
		RaceScene.Step(0.1f);
		Assert.Same(race.mode, GameMode.Instance);
		Assert.False(race.mode.Fsm.enabled);

		// The switches: music off, and the vertical axis inverted.
		pause.transform.Find("Music").SendMessage("OnClick");
		pause.transform.Find("InvertY").SendMessage("OnClick");
		Assert.Equal(new[] { false, true }, new[] { save.music, save.invertY });
		pause.resumeSp.SendMessage("OnClick");

		// At this tutorial stage quit is greyed too, and clicking it leaves the scene loaded and
		// the window open.
		TutorialManager.Instance.activeStage = TutorialManager.Stages.WAITFORCOMBAT;
		Pause();
		Assert.Equal(grey, pause.quitSp.color);
		pause.quitSp.SendMessage("OnClick");
		RaceScene.Step(0.1f);
		Assert.Equal("Mission1", Application.loadedLevelName);
		Assert.True(pause.gameObject.activeSelf);
	}

	[Fact]
	public void CarsDebugsKillButtonKillsTheEnemyAndTheRaceIsWon()
	{
		RaceScene race = Launch(_race => _race.Add("CarsDebug").AddComponent<CarsDebug>().showDebugInfo = true);
		race.Launch();
		race.Mode(GameModeTypes.ATTACK);
		// The debug GUI's private show flag is read directly to confirm the info panel opened.
		GUI.Press("SHOW INFO");
		RaceScene.Step(0.1f);
		Assert.True(Get<bool>(UnityEngine.Object.FindObjectOfType<CarsDebug>(), "show"));
		GUI.Press("KILL ENEMY FAST");
		// One frame of the engine loop is enough for the kill to apply.
		EngineLoop.Step(1f / 60f);
		Assert.True(race.enemy.LifeModule.IsDead());
		// The enemy's death carries the race to its end state and records a win.
		RaceScene.Until(() => race.mode.Fsm.GetCurrentState() == race.mode.raceEndState);
		Assert.Equal(1, save.racesWon);
	}

	[Fact]
	public void TheCampaignTestWinsTheChosenMissionWithoutARaceOrLaunchesItsLevel()
	{
		EngineLoop.RegisterScene("CampaignTest", () =>
		{
			// The campaign test scene is given an empty dialog manager and the test component
			// only.
			new GameObject("Dialogs").AddComponent<DialogManager>().dialogs = new DialogManager.Dialog[0];
			new GameObject("Test").AddComponent<CampaignAndRaceTest>();
		});
		SceneLoader.LoadScene("CampaignTest");
		RaceScene.Step(0.1f);
		GUI.Press("Season: 0");
		GUI.Press("Mission: Novice");
		EngineLoop.Step(1f / 60f);
		Race race = CampaignManager.SelectedRace;
		Assert.Equal(0, race.levelOrIndex);
		GUI.Press("Launch Game");
		// Playing the first mission records it as won without loading a race, and the campaign
		// test scene stays loaded.
		GUI.Press("Play Race");
		RaceScene.Step(0.1f);
		Assert.Same(race, CampaignManager.LatestWonRace);
		Assert.Equal(1, campaign.GetNextSeasonMissionIndex());
		Assert.Equal("CampaignTest", Application.loadedLevelName);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<CampaignAndRaceTest>());

		// The next mission, launched: its level.
		GUI.Press("Mission: Scrapper");
		GUI.Press("Play Race");
		RaceScene.Step(0.1f);
		Assert.Equal(1, CampaignManager.SelectedRace.levelOrIndex);
		Assert.Equal("Mission2", Application.loadedLevelName);
	}

	[Fact]
	public void MissionDataLogListsTheMissionsOfTheFirstThreeSeasons()
	{
		List<string> logs = new List<string>();
		// Log messages are collected for a single frame, then the handler is removed.
		Application.LogCallback record = (_text, _stack, _type) => logs.Add(_text);
		Application.logMessageReceived += record;
		new GameObject("Log").AddComponent<MissionDataLog>();
		EngineLoop.Step(1f / 60f);
		Application.logMessageReceived -= record;
		// One line per mission, Mission1 through Mission30, listing soft and hard prize and
		// required level.
		Assert.Equal(30, logs.Count);
		Assert.Equal("Mission1  Soft 500   Hard  0  Level needed 150", logs[0]);
		Assert.Equal("Mission10  Soft 1400   Hard  10  Level needed 375", logs[9]);
		Assert.Equal("Mission30  Soft 2400   Hard  30  Level needed 575", logs[29]);
	}

	[Fact]
	public void TheCrashTestsCountSurvivesItsCrashIntoTheSaveOnPause()
	{
		new GameObject("Crash").AddComponent<CrashRollbackTest>();
		// Two MONEY presses and then CRASH, one frame each; the crash logs exactly one
		// IndexOutOfRangeException.
		foreach (string button in new[] { "MONEY", "MONEY", "CRASH" })
		{
			GUI.Press(button);
			EngineLoop.Step(1f / 60f);
		}
		Assert.StartsWith("IndexOutOfRangeException", Assert.Single(errors));
		errors.Clear();
		// After the crash the profile still saves: SAVE writes the current cash to disk.
		save.ModifyMoney(5);
		GUI.Press("SAVE");
		EngineLoop.Step(1f / 60f);
		Assert.Equal(save.cash, LitJson.JsonMapper.ToObject<DRSaveGame>(File.ReadAllText(Path.Combine(dataDir, "DRSaveGame.json"))).cash);

		// The application sent to the background.
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Select(b => b.gameObject).Distinct())
		{
			go.SendMessage("OnApplicationPause", true, SendMessageOptions.DontRequireReceiver);
		}
		// The user history written on pause keeps the count of 20 despite the earlier crash.
		Assert.Equal(20, LitJson.JsonMapper.ToObject<UserHistoryData>(File.ReadAllText(Path.Combine(dataDir, "UserHistoryData.json"))).colors);
	}

	[Fact]
	public void TheWeaponTesterFiresTheMainWeaponsOnTheLeftButtonAndTheSecondaryOnTheRight()
	{
		// A tagged main camera with its controller is created before the car is spawned.
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<CameraController>();
		GameObject car = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Cars/Car"));
		GameObject tester = new GameObject("Tester");
		// The tester stays inactive until its weapons are assigned, so the collection is set
		// before its components wake.
		tester.SetActive(false);
		WeaponCollection weapons = tester.AddComponent<WeaponTester>().weapons = car.GetComponent<WeaponCollection>();
		tester.SetActive(true);
		RaceScene.Step(0.5f);
		Input.PressMouseButton(0);
		RaceScene.Step(0.5f);
		Input.ReleaseMouseButton(0);
		RaceScene.Step(0.5f);
		// Holding the left button for half a second fires the main weapon more than once and the
		// secondary not at all.
		float shots = weapons.MainWeapons[0].GetTotalShots();
		Assert.True(shots > 1);
		Assert.Equal(0, weapons.SecondaryWeapons[0].GetTotalShots());
		Input.PressMouseButton(1);
		RaceScene.Step(0.1f);
		Input.ReleaseMouseButton(1);
		// A short right-button press fires exactly one secondary shot and leaves the main weapon's
		// count unchanged.
		Assert.Equal(1, weapons.SecondaryWeapons[0].GetTotalShots());
		Assert.Equal(shots, weapons.MainWeapons[0].GetTotalShots());
	}
}
