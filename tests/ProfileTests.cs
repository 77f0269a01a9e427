/*
 * Tests the player profile and economy by booting the program into the data folder at dataDir and
 * changing the save through Blackboard. Each test then checks the saved values and the labels and
 * sprites of windows built by hand. Restart quits and boots again, so the values come back from
 * disk. Timed refills and offers run as TaskManager tasks: Age moves a task's end time back to
 * fake elapsed time, and Step advances the engine clock so tasks and windows update. Popups are
 * made through Window, given their references by field name, and driven by sending OnClick to
 * their buttons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The profile and the economy — the save, money, fuel, experience, the daily reward, chests and offers —
// through the program's start-up (GameInitializer, as the splash runs it) and the windows the menu scene
// gives them.
public class ProfileTests : EngineTest
{

	// What a new process starts without: the window stack and frozen tasks.
	public ProfileTests()
	{
		// Unfreezing the task manager before and after each test keeps a freeze left by one test,
		// such as the frozen-race test, out of the next.
		ResetStatics();
	}

	public override void Dispose()
	{
		ResetStatics();
		base.Dispose();
	}

	private static void ResetStatics()
	{
		TaskManager<TaskTypes>.Instance.Freeze(false);
	}

	// The player closes the game and starts it again with the same data folder.
	private static DRSaveGame Restart()
	{
		// The quit message goes to the old Blackboard before the engine loop is reset. Boot then
		// builds a new save from the data folder, and one frame lets start-up finish.
		Blackboard.Instance.gameObject.SendMessage("OnApplicationQuit");
		EngineLoop.Reset();
		DRSaveGame save = Boot();
		Step(1f / 60f);
		return save;
	}

	private static Task<TaskTypes> FuelTask()
	{
		List<Task<TaskTypes>> tasks = Blackboard.taskManager.GetActiveTasks(TaskTypes.FUEL);
		// The first active refill task, or null once none is running.
		return tasks.Count == 0 ? null : tasks[0];
	}

	// As if _seconds had passed since the task started.
	private static void Age(Task<TaskTypes> _task, int _seconds)
	{
		// endTime is in ticks, so 290 s moves it back 290 × 10,000,000 ticks and brings the task
		// 290 s nearer its end.
		_task.endTime -= TimeSpan.TicksPerSecond * _seconds;
	}

	[Fact]
	public void TheProfileIsWrittenToTheDataFolderAndReadBackAtTheNextStart()
	{
		DRSaveGame save = Boot();
		// A fresh profile has level 1, 100,000 cash, no gold, 5 of 5 fuel and no cars.
		Assert.Equal(new[] { 1, 100000, 0, 5, 5 }, new[] { save.level, save.cash, save.gold, save.fuel, save.maxFuel });
		Assert.Empty(save.cars);

		save.ForceOwnCar("brawler");
		save.EquipCar("brawler");
		Blackboard.taskManager.CreateTask(Blackboard.carBuilder.GetCar("brawler"), 0, TaskTypes.ARMOR, null, false);
		// Cash goes 100,000 − 4,000 = 96,000. The next call, with no second argument, adds 30
		// gold.
		Blackboard.Instance.ModifyMoney(-4000, true);
		Blackboard.Instance.ModifyMoney(30);
		// 25,000 experience gives level 2 with 5,000 left over, since the first level takes
		// 20,000.
		save.AddExp(25000);
		save.StartNewCampaign("Campaign");
		save.IncreaseSeasonMissionLevel("Campaign");
		save.SaveRaceResult("Campaign", 0, RaceType.SeasonMission, true);
		save.SaveDailyRace("Campaign", new DailyRace { raceType = RaceType.Daily, enemyCar = "warden" }, 0);
		save.tutorialStage = 7;
		// A short step lets the save reach the data folder.
		Step(0.05f);
		Assert.True(File.Exists(Path.Combine(dataDir, "DRSaveGame.json")));

		DRSaveGame loaded = Restart();
		Assert.NotSame(save, loaded);
		Assert.Equal(new[] { 2, 96000, 30, 5000, 7 }, new[] { loaded.level, loaded.cash, loaded.gold, loaded.experience, loaded.tutorialStage });
		Assert.Equal(new[] { "brawler" }, loaded.cars);
		Assert.Equal("brawler", loaded.currentCar);
		// The armor task was started with 0, and it shows as armor level 1 after loading.
		Assert.Equal(1, loaded.GetSpecsLevels()["ARMOR"]);
		Assert.Equal(1, loaded.GetNextSeasonMissionLevel("Campaign"));
		Assert.Equal(1, loaded.campaigns["Campaign"].racesWonCounter[0]["SeasonMission"]);
		Assert.Equal("warden", loaded.GetDailyRace("Campaign", 0, 24).enemyCar);
		Assert.Equal(save.copilotsArray, loaded.copilotsArray);
	}

	[Fact]
	public void AnUnreadableProfileIsReportedAndANewOneStarts()
	{
		// Truncated JSON that cannot be parsed.
		File.WriteAllText(Path.Combine(dataDir, "DRSaveGame.json"), "{\"cash\": ");
		DRSaveGame save = Boot();
		Assert.Contains(errors, e => e.StartsWith("Save file"));
		// The report is expected, so it is taken off the errors list after the check.
		errors.Clear();
		Assert.Equal(100000, save.cash);
	}

	[Fact]
	public void MoneyGoesUpAndDownAndTheMoneyWindowShowsIt()
	{
		DRSaveGame save = Boot();
		GameObject go = Make("Money", typeof(MoneyWindowController));
		MoneyWindowController window = go.GetComponent<MoneyWindowController>();
		UILabel cash = Child<UILabel>("Cash", window);
		UILabel gold = Child<UILabel>("Gold", window);
		Set(window, "cashLbl", cash);
		Set(window, "goldLbl", gold);
		Set(window, "spendCashParticles", new GameObject("Cash Fx"));
		Set(window, "spendGoldParticles", new GameObject("Gold Fx"));
		go.SetActive(true);
		List<string> changes = new List<string>();
		save.onMoneyChange += (old, now, isCash, discount) => changes.Add((isCash ? "cash " : "gold ") + old + ">" + now);
		Step(1f / 60f);
		// Amounts are shown with thousands separators.
		Assert.Equal("100,000", cash.text);
		Assert.Equal("0", gold.text);

		Blackboard.Instance.ModifyMoney(50);
		// Gold goes 50 − 30 = 20.
		Assert.True(Blackboard.Instance.BuyIfMoneyIsEnough(30, false));
		// Fails with 20 gold against 30, changes nothing and raises no event.
		Assert.False(Blackboard.Instance.BuyIfMoneyIsEnough(-30, false));
		// Cash goes 100,000 − 2,500 = 97,500. The 25 passed last does not lower the charge.
		Assert.True(Blackboard.Instance.BuyIfMoneyIsEnough(-2500, true, 25f));
		Assert.Equal(new[] { "gold 0>50", "gold 50>20", "cash 100000>97500" }, changes);
		Assert.Equal("20", gold.text);
		Assert.Equal("97,500", cash.text);
		// Spent is gold 30 plus cash 2,500 = 2,530. Earned gold is the 50 added.
		Assert.Equal(new[] { 20, 2530, 50 }, new[] { save.gold, save.cashSpent + save.goldSpent, save.goldEarned });
		// Each change leaves one particle object under the label of its currency, and these are
		// gone again within 2.1 s.
		Assert.Equal(1, gold.transform.childCount);
		Assert.Equal(1, cash.transform.childCount);
		Step(2.1f);
		Assert.Equal(0, gold.transform.childCount + cash.transform.childCount);

		// A window without a gold label shows the cash only.
		GameObject cashOnly = Make("Cash only", typeof(MoneyWindowController));
		UILabel cash2 = Child<UILabel>("Cash", cashOnly.transform);
		Set(cashOnly.GetComponent<MoneyWindowController>(), "cashLbl", cash2);
		cashOnly.SetActive(true);
		Step(1f / 60f);
		Blackboard.Instance.ModifyMoney(-20);
		// Gold goes 20 − 20 = 0 and cash 97,500 + 500 = 98,000, and both windows' cash labels
		// follow.
		Blackboard.Instance.ModifyMoney(500, true);
		Assert.Equal(new[] { "98,000", "98,000", "0" }, new[] { cash.text, cash2.text, gold.text });
	}

	[Fact]
	public void TheOtherMoneyPopupChargesTheOtherCurrencyOnBuyAndNothingOnTheCross()
	{
		DRSaveGame save = Boot();
		Blackboard.Instance.ModifyMoney(40);
		GameObject buy = new GameObject("Buy");
		GameObject cross = new GameObject("Cross");
		BuyUsingOtherMoneyPopup popup = Window<BuyUsingOtherMoneyPopup>(Make("BuyUsingOtherMoneyPopup", typeof(BuyUsingOtherMoneyPopup)), "titleLbl", Child<UILabel>("Title"), "descLbl", Child<UILabel>("Desc"),
			"priceLbl", Child<UILabel>("Price"), "cashSp", Child<UISprite>("Cash"), "goldSp", Child<UISprite>("Gold"), "buyBtn", buy, "crossBtn", cross);
		int bought = 0;

		// With 40 gold, the cross closes the popup with no charge or callback. Buy then runs the
		// callback once and takes 25 gold (40 − 25 = 15), leaving cash as it was.
		popup.Setup(false, 25, 2500, 0f, "UPGRADE", () => bought++);
		popup.Open();
		cross.SendMessage("OnClick");
		Assert.False(popup.gameObject.activeSelf);
		popup.Open();
		buy.SendMessage("OnClick");
		Assert.Equal(1, bought);
		Assert.Equal(new[] { 15, 100000 }, new[] { save.gold, save.cash });
		Assert.False(popup.gameObject.activeSelf);
	}

	private static FuelWindowController FuelWindow(out UISprite[] bars, out UILabel time)
	{
		GameObject go = Make("Fuel", typeof(FuelWindowController));
		FuelWindowController window = go.GetComponent<FuelWindowController>();
		// One bar per MAX_FUEL_AMOUNT unit. The tank test sees 5 of them shown for a 5-unit tank.
		bars = new UISprite[Blackboard.MAX_FUEL_AMOUNT];
		for (int i = 0; i < bars.Length; i++) bars[i] = Child<UISprite>("Bar" + i, window);
		time = Child<UILabel>("Time", window);
		Set(window, "fuelBars", bars);
		Set(window, "timeLabel", time);
		Set(window, "fuelWindow", go.AddComponent<UISprite>());
		Set(window, "fuelDecreaseParticles", new GameObject("Fx"));
		go.SetActive(true);
		Step(1f / 60f);
		return window;
	}

	private static int Lit(UISprite[] bars)
	{
		// A bar counts as lit only when it is both shown and white.
		return Array.FindAll(bars, b => b.gameObject.activeSelf && b.color == Color.white).Length;
	}

	[Fact]
	public void ARaceAndARetrySpendFuelWhichComesBackOneUnitPerRefillTimeAlsoAcrossARestart()
	{
		DRSaveGame save = Boot();
		FuelWindowController window = FuelWindow(out UISprite[] bars, out UILabel time);
		Assert.False(time.gameObject.activeSelf);
		// One start and two retries take the fuel from 5 to 2.
		Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Start);
		Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Retry);
		Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Retry);
		Step(1f / 60f);
		Assert.Equal(2, save.fuel);
		Assert.Equal(2, Lit(bars));
		// One particle object under each of the three spent bars, 2 to 4.
		Assert.Equal(3, bars[2].transform.childCount + bars[3].transform.childCount + bars[4].transform.childCount);
		Assert.Single(Blackboard.taskManager.GetActiveTasks(TaskTypes.FUEL));
		Assert.True(time.gameObject.activeSelf);
		// The timer reads 04:xx or 05:xx, about five minutes to the next unit.
		Assert.Matches("^0[45]:[0-5][0-9]$", time.text);

		// 290 s is not yet enough, but 310 s is. One unit arrives 10 s late, and the next is due
		// 300 − 10 = 290 s later, less the time stepped.
		Age(FuelTask(), 290);
		Step(0.1f);
		Assert.Equal(2, save.fuel);
		Age(FuelTask(), 20);
		Step(0.1f);
		Assert.Equal(3, save.fuel);
		Assert.Equal(3, Lit(bars));
		Assert.InRange(FuelTask().GetRemainingSeconds(), 285f, 290f);

		// Closed for 410 s: the unit due in 290 s came, and the next one is 120 s on its way.
		Age(FuelTask(), 410);
		save = Restart();
		Assert.Equal(4, save.fuel);
		// 300 − 120 = 180 s are left, less the frame stepped.
		Assert.InRange(FuelTask().GetRemainingSeconds(), 175f, 180f);
		// Closed for hours: the tank is full, and no more comes.
		Age(FuelTask(), 3000);
		save = Restart();
		Assert.Equal(5, save.fuel);
		// With the tank full, no refill task remains.
		Assert.Null(FuelTask());
	}

	[Fact]
	public void FuelRefilledAcrossAFrozenRaceCountsTheOverdueUnits()
	{
		DRSaveGame save = Boot();
		Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Start);
		Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Retry);
		Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Retry);
		Step(1f / 60f);
		Assert.Equal(2, save.fuel);

		// A race of 700 s holds the tasks; the unit due in 300 s is then 400 s late.
		Blackboard.Instance.TasksFreezeToggle(true);
		// Units were due at 300 s and 600 s, and the next falls at 900 s.
		Age(FuelTask(), 700);
		Step(0.1f);
		Assert.Equal(2, save.fuel);
		Blackboard.Instance.TasksFreezeToggle(false);
		Step(0.1f);
		// Both overdue units arrive once unfrozen (2 + 2 = 4), and 900 − 700 = 200 s remain.
		Assert.Equal(4, save.fuel);
		Assert.InRange(FuelTask().GetRemainingSeconds(), 195f, 200f);
	}

	[Fact]
	public void TheFuelPopupFillsTheTankForGoldOrSendsToTheShopWithoutIt()
	{
		DRSaveGame save = Boot();
		FuelWindow(out UISprite[] bars, out UILabel time);
		GameObject fill = new GameObject("Fill");
		FuelPopup popup = Window<FuelPopup>(Make("FuelPopup", typeof(FuelPopup)), "priceLbl", Child<UILabel>("Price"), "fillBtn", fill);
		int shop = 0;
		// Counts how often the popup sends the player to the shop.
		popup.showShopSinceMoneyIsntEnough += () => shop++;
		Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Start);
		// Fuel is now 4 of 5, with 9 gold.
		Blackboard.Instance.ModifyMoney(9);

		popup.Open();
		// Nine gold is too little: the shop is asked for, fuel and gold stay, and the popup
		// closes.
		fill.SendMessage("OnClick");
		Assert.Equal(new[] { 1, 4, 9 }, new[] { shop, save.fuel, save.gold });
		Assert.False(popup.gameObject.activeSelf);

		Blackboard.Instance.ModifyMoney(1);
		popup.Open();
		// With 10 gold the tank fills to 5 and gold falls to 0. The refill task ends and the timer
		// hides.
		fill.SendMessage("OnClick");
		Step(0.05f);
		Assert.Equal(new[] { 1, 5, 0 }, new[] { shop, save.fuel, save.gold });
		Assert.Equal(5, Lit(bars));
		Assert.Null(FuelTask());
		Assert.False(time.gameObject.activeSelf);
	}

	[Fact]
	public void TheTankUpgradeGivesAFullBiggerTankAndPremiumModeSpendsNoFuel()
	{
		DRSaveGame save = Boot();
		FuelWindow(out UISprite[] bars, out UILabel time);
		// Before the upgrade, 5 bars show for the 5-unit tank.
		Assert.Equal(5, Array.FindAll(bars, b => b.gameObject.activeSelf).Length);
		Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Start);
		// The upgrade raises the tank to 10 and fills it, so the unit just spent comes back and no
		// refill runs.
		Blackboard.Instance.UpgradeFuelTank();
		Step(0.05f);
		Assert.Equal(new[] { 10, 10 }, new[] { save.fuel, save.maxFuel });
		Assert.Equal(10, Lit(bars));
		Assert.Null(FuelTask());

		Blackboard.Instance.premiumMode = true;
		// In premium mode, a start takes no fuel and starts no refill.
		Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Start);
		Step(0.05f);
		Assert.Equal(10, save.fuel);
		Assert.Null(FuelTask());
	}

	[Fact]
	public void ExperienceRaisesTheLevelAtItsThresholdsAndTheWindowsShowIt()
	{
		DRSaveGame save = Boot();
		GameObject go = Make("Level", typeof(LevelWindowController));
		LevelWindowController window = go.GetComponent<LevelWindowController>();
		UISprite bar = Child<UISprite>("Bar", window);
		bar.width = 110;
		UILabel level = Child<UILabel>("Level", window);
		Set(window, "expBarSp", bar);
		Set(window, "levelLbl", level);
		Set(window, "addExpParticles", new GameObject("Fx"));
		go.SetActive(true);
		List<string> ups = new List<string>();
		save.onLevelUp += (from, to) => ups.Add(from + ">" + to);
		Step(1f / 60f);
		Assert.Equal("_LEVEL 1", level.text);

		// 19,999 of the 20,000 needed for level 2 gives no level-up yet. After the bar's animation
		// it reads 19,999 / 20,000 = 0.99995.
		save.AddExp(19999);
		Assert.Empty(ups);
		Step(3f);
		Assert.Equal(0.99995f, bar.fillAmount, 4);
		// The total reaches 45,000: 20,000 for level 2, 20,000 for level 3 and 5,000 carried over.
		// Each level raises its own event.
		save.AddExp(25001);
		Assert.Equal(new[] { "1>2", "2>3" }, ups);
		Assert.Equal(new[] { 3, 5000, 45000 }, new[] { save.level, save.experience, save.totalExperience });
		Step(1f);
		// The label passes through level 2 while the bar animates, and reaches 3 later.
		Assert.Equal("_LEVEL 2", level.text);
		Step(4f);
		Assert.Equal("_LEVEL 3", level.text);
		// 5,000 / 40,000 = 0.125, so level 3 needs 40,000.
		Assert.Equal(0.125f, bar.fillAmount, 4);

		// The level-up popup counts the levels up, then fills the tank.
		Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Start);
		// Two starts leave 3 of 5 fuel.
		Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Start);
		UILabel popupLevel = Child<UILabel>("Level", new GameObject("Group").transform);
		GameObject cross = new GameObject("Cross");
		LevelUpPopup popup = Window<LevelUpPopup>(Make("LevelUpPopup", typeof(LevelUpPopup)), "levelLbl", popupLevel, "crossBtn", cross, "fuelText", new GameObject("Text"), "fuelGameObject", new GameObject("Fuel"));
		// Counts from 1 to 3, one level per 0.3 s step. The tank is filled only when level 3
		// shows.
		popup.Setup(1, 3);
		popup.Open();
		Step(0.3f);
		Assert.Equal(new object[] { "_LEVEL 2", 3 }, new object[] { popupLevel.text, save.fuel });
		Step(0.3f);
		Assert.Equal(new object[] { "_LEVEL 3", 5 }, new object[] { popupLevel.text, save.fuel });
		cross.SendMessage("OnClick");
		Assert.False(popup.gameObject.activeSelf);
	}

	private static RewardObject Card(string name)
	{
		RewardObject card = Child<RewardObject>(name);
		// Each label is a child named after the field it fills, which is how Amount later finds
		// it.
		foreach (string label in new[] { "rewardName", "rewardAmountName", "rewardAmount" }) Set(card, label, Child<UILabel>(label, card));
		Set(card, "rewardTex", Child<UITexture>("Icon", card));
		Set(card, "rewardAmountGrp", new GameObject("Amount"));
		return card;
	}

	private static UILabel Amount(RewardObject card)
	{
		return card.transform.Find("rewardAmount").GetComponent<UILabel>();
	}

	// The popup as the menu checks it at its start; null when there is nothing to offer.
	private static DailyRewardPopup DailyReward(out GameObject thanks, out RewardObject[] cards)
	{
		thanks = new GameObject("Thanks");
		cards = new[] { Card("Yesterday"), Card("Today"), Card("Tomorrow") };
		DailyRewardPopup popup = Window<DailyRewardPopup>(Make("DailyRewardPopup", typeof(DailyRewardPopup)), "yesterday", cards[0], "today", cards[1], "tomorrow", cards[2], "thanksBtn", thanks);
		// The popup is not opened when it is unavailable.
		if (!popup.CheckAvailability()) return null;
		popup.Open();
		return popup;
	}

	[Fact]
	public void TheFirstStartOfADayOffersTheDaysRewardAndGrantsItOnClose()
	{
		DRSaveGame save = Boot();
		DailyRewardPopup popup = DailyReward(out GameObject thanks, out RewardObject[] cards);
		// On a first claim there is no yesterday card. Today shows 1,000 and tomorrow 5.
		Assert.False(cards[0].gameObject.activeSelf);
		Assert.Equal(new[] { "1,000", "5" }, new[] { Amount(cards[1]).text, Amount(cards[2]).text });
		thanks.SendMessage("OnClick");
		Assert.False(popup.gameObject.activeSelf);
		// Cash goes 100,000 + 1,000 = 101,000, and the streak index moves to 1.
		Assert.Equal(new[] { 101000, 1 }, new[] { save.cash, save.nextDailyRewardIndex });
		Assert.False(popup.CheckAvailability());

		save = Restart();
		// The claim holds across the restart: no popup the same day, and cash is unchanged.
		Assert.Null(DailyReward(out thanks, out cards));
		Assert.Equal(101000, save.cash);
	}

	[Fact]
	public void AMissedDayGoesOnWithTheStreakAndTheLastRewardEndsIt()
	{
		DRSaveGame save = Boot();
		save.nextDailyRewardIndex = 1;
		// Three missed days still give the reward at index 1, without resetting the streak.
		// Yesterday shows 1,000, today 5 and tomorrow 2,000.
		save.nextDailyRewardDate = DateTime.UtcNow.AddDays(-3).ToString();
		DailyReward(out GameObject thanks, out RewardObject[] cards);
		Assert.Equal(new[] { "1,000", "5", "2,000" }, Array.ConvertAll(cards, c => Amount(c).text));
		thanks.SendMessage("OnClick");
		Assert.Equal(new[] { 5, 2 }, new[] { save.gold, save.nextDailyRewardIndex });

		// At index 3 the day's reward is a free power-up, named by its label rather than shown as
		// an amount.
		save.nextDailyRewardIndex = 3;
		save.nextDailyRewardDate = DateTime.UtcNow.AddDays(-1).ToString();
		DailyReward(out thanks, out cards);
		Assert.Equal("_rewardPowerUp", cards[1].transform.Find("rewardAmountName").GetComponent<UILabel>().text);
		thanks.SendMessage("OnClick");
		Assert.Equal(1, save.freePowerUps);

		save.nextDailyRewardDate = DateTime.UtcNow.AddDays(-1).ToString();
		DailyReward(out thanks, out cards);
		// The last reward has no tomorrow card. Taking it adds 10 gold, so 5 + 10 = 15.
		Assert.False(cards[2].gameObject.activeSelf);
		thanks.SendMessage("OnClick");
		Assert.Equal(15, save.gold);
		save.nextDailyRewardDate = DateTime.UtcNow.AddDays(-1).ToString();
		// After the last reward nothing more is offered.
		Assert.Null(DailyReward(out thanks, out cards));
		save.nextDailyRewardDate = "";
		Assert.Null(DailyReward(out thanks, out cards));
		Assert.Single(errors, e => e.StartsWith("Bad date format"));
		errors.Clear();
	}

	[Fact]
	public void TheChestChanceGrowsAfterEachMissAndFallsBackOnADrop()
	{
		DRSaveGame save = Boot();
		// A fixed seed makes the 40 rolls repeat between runs.
		UnityEngine.Random.seed = 8;
		int drops = 0;
		int misses = 0;
		for (int i = 0; i < 40; i++)
		{
			int before = save.chestChance;
			ChestReward chest = Blackboard.rewardManager.RandomChest();
			if (chest == null)
			{
				misses++;
				// A miss adds 10 to the chance, up to 100.
				Assert.Equal(Mathf.Min(before + 10, 100), save.chestChance);
			}
			else
			{
				drops++;
				Assert.Contains(chest, Blackboard.rewardManager.chestRewards);
				// A drop sets the chance back to 10.
				Assert.Equal(10, save.chestChance);
			}
		}
		Assert.True(drops > 1 && misses > 1);
	}

	[Fact]
	public void ADropGrantsOneItemByItsWeightAndThePopupGrantsItOnClose()
	{
		DRSaveGame save = Boot();
		UnityEngine.Random.seed = 3;
		save.rewardChances.Clear();
		// Only the second item can be drawn.
		save.rewardChances.AddRange(new[] { 0, 100, 0, 0 });
		TutorialManager.Instance.activeStage = TutorialManager.Stages.ENDED;
		Assert.Equal("Gold", Blackboard.rewardManager.RandomItem().name);
		// The drawn weight of 100 falls to 20, and each 0 becomes 5.
		Assert.Equal(new[] { 5, 20, 5, 5 }, save.rewardChances);
		// In the tutorial's first missions every weight stays at its base.
		TutorialManager.Instance.activeStage = TutorialManager.Stages.START_DIALOG;
		Blackboard.rewardManager.RandomItem();
		// Every weight is back at its base: 40, 20, 20, 20.
		Assert.Equal(new[] { 40, 20, 20, 20 }, save.rewardChances);

		GameObject thanks = new GameObject("Thanks");
		RewardObject card = Card("Reward");
		ChestRewardPopup popup = Window<ChestRewardPopup>(Make("ChestRewardPopup", typeof(ChestRewardPopup)), "reward", card, "thanksBtn", thanks);
		popup.ShowPopup(1);
		// Item 1 shows 10 gold but pays only when the thanks button closes the popup.
		Assert.Equal("10", Amount(card).text);
		Assert.Equal(0, save.gold);
		thanks.SendMessage("OnClick");
		Assert.Equal(10, save.gold);
		popup.ShowPopup(3);
		thanks.SendMessage("OnClick");
		// Item 3 gives a free color and no gold.
		Assert.Equal(new[] { 10, 1 }, new[] { save.gold, save.freeColors });
		Assert.False(popup.gameObject.activeSelf);
	}

	private static OfferButton Offer(out UISprite badge, out UILabel label)
	{
		GameObject go = Make("Offer", typeof(OfferButton));
		OfferButton button = go.GetComponent<OfferButton>();
		badge = Child<UISprite>("Badge", button);
		label = Child<UILabel>("Discount", badge);
		Set(button, "offerSp", badge);
		Set(button, "offerLbl", label);
		go.SetActive(true);
		return button;
	}

	[Fact]
	public void AnOfferIsFoundByItsIdShowsItsDiscountAndIsConsumedUntilTheNextRefresh()
	{
		DRSaveGame save = Boot();
		OfferButton car = Offer(out UISprite carBadge, out UILabel carLabel);
		OfferButton part = Offer(out UISprite partBadge, out UILabel partLabel);
		Assert.False(carBadge.gameObject.activeSelf);
		car.SetOffer(OfferType.CAR, "brawler");
		// The car offer takes only an id, while the part offer adds the spec.
		part.SetOffer(OfferType.CAR_UPGRADE, "roadster", "ENGINE");
		// The car gets 25%, shown as -25% with its badge, and the engine upgrade gets 50%.
		Assert.Equal(new object[] { 25, "-25%", true }, new object[] { car.discount, carLabel.text, carBadge.gameObject.activeSelf });
		Assert.Equal(new object[] { 50, "-50%" }, new object[] { part.discount, partLabel.text });
		// No offer exists for warden.
		Assert.Null(Blackboard.offersManager.GetAvailableOffer(OfferType.CAR, "warden"));

		car.RemoveDiscount();
		// Offers are keyed by type, id and part, with NONE where there is no part. Removing the
		// discount uses that key up.
		Assert.False(save.isOfferAvailable("CAR_brawler_NONE"));
		Assert.Equal(new object[] { 0, false }, new object[] { car.discount, carBadge.gameObject.activeSelf });
		car.SetOffer(OfferType.CAR, "brawler");
		// A used offer gives no discount again.
		Assert.Equal(0, car.discount);

		// The offers come back when their days have passed.
		Task<TaskTypes> refresh = Blackboard.taskManager.GetActiveTasks(TaskTypes.OFFERS)[0];
		// One minute short of three days, the offer is still used up. 61 s more passes the
		// refresh.
		Age(refresh, 3 * Blackboard.SECONDS_IN_A_DAY - 60);
		Step(0.05f);
		Assert.False(save.isOfferAvailable("CAR_brawler_NONE"));
		Age(refresh, 61);
		Step(0.05f);
		car.SetOffer(OfferType.CAR, "brawler");
		Assert.Equal(25, car.discount);
		// The refresh task starts again, with only one active at a time.
		Assert.Single(Blackboard.taskManager.GetActiveTasks(TaskTypes.OFFERS));
	}
}
