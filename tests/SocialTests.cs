/*
 * Drives the game's scripts through the engine loop and checks what they leave behind: dialog
 * bubbles, the strings recorded in GameAnalytics.Sent, Facebook and Play Services flows that are
 * cancelled or fail, the options popup's saved settings, and video offers that never arrive. Each
 * test boots the game, builds the objects a scene would hold with the base class's helpers, and
 * then steps the loop or sends the messages that input would send. Analytics checks read only the
 * entries sent after a count taken beforehand, so earlier entries are ignored. The constructor and
 * Dispose clear static state, so a campaign race, a dialog save or a localization table cannot
 * carry over into the next test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameAnalyticsSDK;
using UnityEngine;
using Xunit;

// Story dialogs, analytics, the social services, the options and the ads, through the game's scripts.
public class SocialTests : EngineTest
{

	public SocialTests()
	{
		// xUnit builds a new instance for each test, so the static last played race is cleared
		// before every test.
		typeof(CampaignManager).GetProperty("LatestPlayedRace").SetValue(null, null);
	}

	public override void Dispose()
	{
		// The loaded dialog save and the private static localization table are cached statically;
		// clearing both makes the next Boot load them again.
		typeof(SaveGame<DialogsData>).GetProperty("LoadedSaveGame").SetValue(null, null);
		typeof(Localization).GetField("table", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		base.Dispose();
	}

	/// <summary>
	/// The press and the release each get a frame of their own, so a script that polls the mouse
	/// every frame sees a frame with the button down and then a frame with it up.
	/// </summary>
	private static void Click()
	{
		Input.PressMouseButton(0);
		EngineLoop.Step(1f / 60f);
		Input.ReleaseMouseButton(0);
		EngineLoop.Step(1f / 60f);
	}

	/// <summary>
	/// The flag is stored on this sentence, but the second test shows that it decides the bubble
	/// for the sentence after it.
	/// </summary>
	private static DialogManager.Sentence Line(string character, string key, bool sameOtherName = false)
	{
		return new DialogManager.Sentence { character = character, localizationKey = key, nextDialogSamePersonOtherName = sameOtherName };
	}

	// The dialog manager with one dialog, and the window with its two tables and the bubble prefabs (under
	// an inactive holder, so that they wake only as copies, as prefabs do).
	private static ManagerDialogWindow DialogScene(params DialogManager.Sentence[] sentences)
	{
		GameObject manager = Make("Dialogs", typeof(DialogManager));
		// The dialogs are assigned before the object is activated, so they are already in place
		// when the manager wakes.
		manager.GetComponent<DialogManager>().dialogs = new[] { new DialogManager.Dialog { dialogId = "intro", sentences = sentences } };
		manager.SetActive(true);
		GameObject prefabs = Make("Prefabs");
		GameObject go = Make("DialogWindow", typeof(ManagerDialogWindow));
		ManagerDialogWindow window = go.GetComponent<ManagerDialogWindow>();
		window.tableLeft = Child<UITable>("Left", go.transform);
		window.tableRight = Child<UITable>("Right", go.transform);
		window.leftBoxDialogResource = Bubble(prefabs, "LeftBox");
		window.rightBoxDialogResource = Bubble(prefabs, "RightBox");
		go.SetActive(true);
		// One frame lets the window's start-up code run before a test starts a dialog.
		EngineLoop.Step(1f / 60f);
		return window;
	}

	/// <summary>
	/// A bubble with the name, text, avatar and flash children that the window fills in for a
	/// speaker.
	/// </summary>
	private static BoxDialog Bubble(GameObject parent, string name)
	{
		BoxDialog box = Child<BoxDialog>(name, parent.transform);
		box.namePerson = Child<UILabel>("Name", box);
		box.dialog = Child<UILabel>("Text", box);
		box.avatar = Child<UITexture>("Avatar", box);
		box.flash = Child<UITexture>("Flash", box);
		return box;
	}

	[Fact]
	public void ADialogTypesEachBubbleAndIsShownOnlyOnceAlsoAfterARestart()
	{
		Boot();
		ManagerDialogWindow window = DialogScene(Line("Boss", "_intro1"), Line("Boss", "_intro2"), Line("Rookie", "_intro3"));
		int finished = 0;
		window.OnFinishDialog += () => finished++;

		// This returns true only for a dialog that has not been shown yet; the same call returns
		// false at the end of the dialog.
		Assert.True(DialogManager.Instance.StartDialogIfFirstTime("intro"));
		Step(0.1f);
		BoxDialog first = window.currentDialog;
		Assert.Same(window.tableLeft.transform, first.transform.parent);
		Assert.Equal("Boss", first.namePerson.text);
		// The arguments are reversed on purpose: the full key must start with the text shown so
		// far. "_intro1" has 7 characters, so a length from 1 to 6 means the text is partly typed
		// after 0.1 s.
		Assert.StartsWith(first.dialog.text, "_intro1");
		Assert.InRange(first.dialog.text.Length, 1, 6);
		// A click while it types shows the whole sentence; the next click moves on, in the same bubble.
		Click();
		Assert.Equal("_intro1", first.dialog.text);
		Click();
		// A second is enough for the typing to finish before the text is checked.
		Step(1f);
		// The speaker is the same, so the window reuses the bubble and only replaces its text.
		Assert.Same(first, window.currentDialog);
		Assert.Equal("_intro2", first.dialog.text);
		// Another speaker answers in a bubble on the other side.
		Click();
		Step(1f);
		Assert.Same(window.tableRight.transform, window.currentDialog.transform.parent);
		Assert.Equal("Rookie", window.currentDialog.namePerson.text);
		Assert.Equal("_intro3", window.currentDialog.dialog.text);
		Assert.Equal(0, finished);
		Click();
		// The click after the last sentence ends the dialog, and OnFinishDialog fires exactly
		// once.
		Assert.Equal(1, finished);
		Assert.False(DialogManager.Instance.IsDialogActive());
		Assert.False(DialogManager.Instance.StartDialogIfFirstTime("intro"));

		// A reset followed by a boot acts as a restart. The shown state survives it, so
		// StartDialogIfFirstTime refuses, while StartDialog ignores that state and plays the
		// dialog.
		EngineLoop.Reset();
		Boot();
		DialogScene(Line("Boss", "_intro1"));
		Assert.False(DialogManager.Instance.StartDialogIfFirstTime("intro"));
		Assert.True(DialogManager.Instance.StartDialog("intro"));
	}

	[Fact]
	public void ANewSpeakerGetsANewBubbleUnlessTheLineBeforeAnnouncesTheSamePersonUnderAnotherName()
	{
		Boot();
		// Only the second sentence carries the flag, so only the move from "Stranger" to "Masked"
		// keeps the same bubble.
		ManagerDialogWindow window = DialogScene(Line("Boss", "_a"), Line("Stranger", "_b", true), Line("Masked", "_c"));
		DialogManager.Instance.StartDialog("intro");
		Step(1f);
		BoxDialog boss = window.currentDialog;
		Click();
		Step(1f);
		// The stranger's line carries the flag for the line after it, so it still opens its own bubble.
		Assert.NotSame(boss, window.currentDialog);
		Assert.Equal("Stranger", window.currentDialog.namePerson.text);
		Assert.Equal("_b", window.currentDialog.dialog.text);
		BoxDialog stranger = window.currentDialog;
		Click();
		Step(1f);
		Assert.Same(stranger, window.currentDialog);
		// The reused bubble takes the new speaker's name, so the name label changes even though
		// the bubble does not.
		Assert.Equal("Masked", stranger.namePerson.text);
		Assert.Equal("_c", stranger.dialog.text);
	}

	private static List<string> SentSince(int start)
	{
		// Sent only grows, so skipping the count taken beforehand leaves just the entries sent
		// since then.
		return GameAnalytics.Sent.Skip(start).ToList();
	}

	// A profile with its first car, bought with cash.
	private static DRSaveGame Player()
	{
		Blackboard.Instance.ModifyMoney(50000, true);
		// The purchase is paid with cash, which is why the analytics test expects a SoftCoin sink
		// of 20000 for the car.
		Assert.True(Blackboard.Instance.BuyIfMoneyIsEnough(20000, true));
		Blackboard.saveGame.BuyCar("brawler");
		Blackboard.saveGame.EquipCar("brawler");
		return Blackboard.saveGame;
	}

	// EndGame's report of a race, with the cash and gold it added.
	private static void EndRace(Race race, bool win, int cash, int gold)
	{
		// The object is not kept; its constructor sends the report, which the tests then read from
		// Sent. The race may be null, as the analytics test shows. The cash and gold arguments are
		// the amounts the race added.
		new EventTracker.EndRaceTrackingInfo(race, null, 4000, cash, gold, cash - 100, 100, gold, 60f, 0.5f, 0f,
			10f, 0.5f, 0.6f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f, 2f, 3f, 4f, 2, "None", "AttackingState", win, 10f, 20f, 5f, 5f, "GOOD");
	}

	[Fact]
	public void TheGamesEventsReachTheAnalyticsServiceTheFirstStartOnce()
	{
		// The count is taken before Boot, because the first-start event is sent while the game
		// boots.
		int start = GameAnalytics.Sent.Count;
		Boot();
		Player();
		Blackboard.Instance.DecreaseFuel(EventTracker.DecreaseFuel.Modes.Start);
		Blackboard.Instance.FillFuel(EventTracker.FillFuel.Modes.VideoAd);
		new EventTracker.LevelUpEvent(2);
		new EventTracker.TutorialWindowOpenedTrckingInfo("_charge");
		EndRace(new Race { raceType = RaceType.Challenge, levelOrIndex = 2, playerCar = "brawler", playerLevel = 3, enemyLevel = 5 }, true, 400, 0);
		// A win reported without its race still counts.
		EndRace(null, true, 400, 0);
		List<string> sent = SentSince(start);
		// The first-start event comes before anything else this test sends.
		Assert.Equal("Design: FIRST EXECUTION", sent[0]);
		Assert.Contains("Resource: Sink SoftCoin 20000, Car, brawler", sent);
		Assert.Contains("Resource: Sink Gas 1, Continuity, Start", sent);
		Assert.Contains("Resource: Source Gas 1, Continuity, VideoAd", sent);
		Assert.Contains("Design: Level Up:2 = 1", sent);
		Assert.Contains("Design: Tutorial Window Opened:_charge", sent);
		Assert.Contains("Design: Challenge Race Results Counter:HARD:WIN", sent);
		// The level difference is the player's level minus the enemy's: 3 - 5 = -2.
		Assert.Contains("Design: Challenge Race Results:HARD:WIN:LEVEL DIFFERENCE = -2", sent);
		Assert.Contains("Design: Economy:SOFT COINS:TOTAL = 400", sent);

		// After the restart, the first start is remembered and its event is not sent again.
		EngineLoop.Reset();
		start = GameAnalytics.Sent.Count;
		Boot();
		Assert.DoesNotContain("Design: FIRST EXECUTION", SentSince(start));
	}

	[Fact]
	public void AStoryRaceBooksWhatItPaidAndReportsTheBanksBalance()
	{
		Boot();
		DRSaveGame save = Player();
		Blackboard.campaignManager.SelectCampaign(Blackboard.campaignManager.campaigns[0]);
		// Passing false gives the second currency a balance as well, so both bank lines carry
		// values set by this test.
		save.ModifyMoney(70, false);
		int start = GameAnalytics.Sent.Count;
		SeasonMissionRace race = new SeasonMissionRace { raceType = RaceType.SeasonMission, playerCar = "brawler", missionInfo = new CampaignManager.SeasonMission { pathsDefinitionId = "M1" } };
		EndRace(race, false, 300, 20);
		List<string> sent = SentSince(start);
		// The balances are read after the report, so the expected strings use whatever the save
		// holds once the rewards were booked.
		Assert.Contains("Design: Story Mission:M1:HARD COINS IN BANK = " + save.gold, sent);
		Assert.Contains("Design: Story Mission:M1:SOFT COINS IN BANK = " + save.cash, sent);
		Assert.Contains("Resource: Source SoftCoin 300, Reward, EndGame", sent);
		Assert.Contains("Resource: Source HardCoin 20, Reward, EndGame", sent);
		// The race was lost (win is false), so the campaign's progression is reported as a Fail.
		Assert.Contains("Progression: Fail " + Blackboard.campaignManager.campaigns[0].id + ":0:0", sent);
	}

	[Fact]
	public void TheSnapshotsTellWhetherTheTankHasFuelAndThePurchaseDumpItsCurrency()
	{
		List<string> log = new List<string>();
		Application.LogCallback record = (text, trace, type) => log.Add(text);
		Application.logMessageReceived += record;
		Boot();
		// Debug output is turned on before the purchase, so the purchase dump is logged while the
		// log is being recorded.
		EventTracker.Instance.showDebugInfo = true;
		Player();
		Application.logMessageReceived -= record;
		Assert.Contains(log, l => l.Contains("Buy Car: {") && l.Contains("[isCash,True]") && l.Contains("[currencyId,SoftCoin]"));

		Blackboard.campaignManager.SelectCampaign(Blackboard.campaignManager.campaigns[0]);
		int start = GameAnalytics.Sent.Count;
		// Play time is kept in seconds; 30 * 60 + 1 = 1801 is just past thirty minutes, and one
		// frame lets the tracker send its snapshot.
		Blackboard.saveGame.playTime = 30 * 60 + 1;
		EngineLoop.Step(1f / 60f);
		Assert.Contains("Design: First 30 min:FUEL:YES", SentSince(start));
		// The tracker logs each snapshot it sends as an error.
		Assert.Equal("TRACKING TIME INFO", Assert.Single(errors).Split('\n')[0]);
		// Once checked, the expected error is removed, so it does not stay in the list after the
		// test.
		errors.Clear();
	}

	[Fact]
	public void TheFacebookReminderAsksForALoginThatIsCancelledAndPaysNothing()
	{
		Boot();
		Assert.True(FacebookManager.instance.enabled);
		GameObject go = Make("Reminder", typeof(FacebookReminderPopUp));
		FacebookReminderPopUp reminder = go.GetComponent<FacebookReminderPopUp>();
		reminder.fbLabel = Child<UILabel>("Fb", go.transform);
		reminder.cashLabel = Child<UILabel>("Cash", go.transform);
		reminder.fbReward = Child<Transform>("Reward", go.transform).gameObject;
		reminder.fbRewardPremium = Child<Transform>("Premium", go.transform).gameObject;
		// The login listener is a private field, so it is set by name.
		Set(reminder, "facebookLogin", Child<UIEventListener>("Login", go.transform));
		Window<FacebookReminderPopUp>(go, "crossBtn", Child<Transform>("crossBtn", go.transform).gameObject);
		// The popup stays inactive until Open is called.
		Assert.False(go.activeSelf);
		DRSaveGame save = Blackboard.saveGame;
		int cash = save.cash, gold = save.gold, start = GameAnalytics.Sent.Count;
		List<bool> answers = new List<bool>();
		Blackboard.Instance.onFbRequest += answers.Add;

		reminder.Open();
		// The label shows the login reward, and only the normal reward group is visible, not the
		// premium one.
		Assert.Equal("+10", reminder.fbLabel.text);
		Assert.True(reminder.fbReward.activeSelf);
		Assert.False(reminder.fbRewardPremium.activeSelf);
		go.transform.Find("Login").gameObject.SendMessage("OnClick");
		// Tapping login closes the popup at once; the login's answer comes on a later frame.
		Assert.False(go.activeSelf);
		Step(0.1f);
		// The login comes back refused once, so no flag, money or analytics event may change.
		Assert.Equal(new[] { false }, answers);
		Assert.False(save.hasLoggedInFb);
		Assert.Equal(cash, save.cash);
		Assert.Equal(gold, save.gold);
		Assert.Empty(SentSince(start));
	}

	[Fact]
	public void SharingTheResultsWithoutALoginAsksForOneAndStopsWhenItIsCancelled()
	{
		Boot();
		EndGame endGame = Make("EndGame", typeof(EndGame)).GetComponent<EndGame>();
		List<bool> answers = new List<bool>();
		Blackboard.Instance.onFbRequest += answers.Add;
		int start = GameAnalytics.Sent.Count;

		// Tapped twice, it waits for the login's answer once.
		MethodInfo share = typeof(EndGame).GetMethod("OnShareTouch", BindingFlags.NonPublic | BindingFlags.Instance);
		// OnShareTouch is private and takes one argument; null stands in for the touched object.
		share.Invoke(endGame, new object[] { null });
		share.Invoke(endGame, new object[] { null });
		// However many times it is tapped, EndGame subscribes to the login answer only once.
		Assert.Single(Get<Blackboard.OnFbLogin>(Blackboard.Instance, "onFbRequest").GetInvocationList(), d => d.Target == endGame);
		Step(0.5f);
		// The test's own handler hears a refusal for each tap, and the share stops with no login
		// recorded.
		Assert.Equal(new[] { false, false }, answers);
		Assert.False(Blackboard.saveGame.hasLoggedInFb);
		// Nothing is asked of the Graph API: its failures would be logged as errors.
		Assert.Empty(SentSince(start));
	}

	[Fact]
	public void TheLeaderboardButtonsSignInFailsAndScoresAreNotPostedSignedOut()
	{
		Boot();
		// The leaderboard needs the button and the event listener on the same object, which is
		// then activated and stepped once so it wakes.
		GameObject go = Make("Ranking", typeof(UIButton), typeof(UIEventListener), typeof(PlayServicesLeaderboard));
		PlayServicesLeaderboard board = go.GetComponent<PlayServicesLeaderboard>();
		board.leaderboardId = "global";
		board.loadingSprite = Child<Transform>("Loading", go.transform);
		board.rankingSprite = Child<Transform>("Icon", go.transform);
		go.SetActive(true);
		EngineLoop.Step(1f / 60f);
		List<string> log = new List<string>();
		Application.LogCallback record = (text, trace, type) => log.Add(text);
		Application.logMessageReceived += record;

		go.SendMessage("OnClick");
		Step(0.1f);
		// The failed sign-in is logged, the loading sprite is hidden again and the ranking icon
		// comes back.
		Assert.Contains("ERROR LOGGING IN PLAY SERVICES", log);
		Assert.False(board.loadingSprite.gameObject.activeSelf);
		Assert.True(board.rankingSprite.gameObject.activeSelf);
		Assert.False(Blackboard.saveGame.googlePlayAuthenticated);

		Make("Race", typeof(GameMode)).GetComponent<GameMode>().PostScores(1200, "global");
		Application.logMessageReceived -= record;
		// When the user is not signed in, PostScores only logs that it skipped the post, with the
		// score, and that message is the last one logged.
		Assert.Equal("Skipping post scores because user isn't authenticated: 1200", log.Last());
	}

	// The wins' achievements are incremental and go to Play Games; a full ladder's goes to Social.
	[Fact]
	public void TheWinAtTheTopOfTheLadderReachesSocialWithTheLaddersAchievement()
	{
		Boot();
		Player();
		CampaignManager campaign = Blackboard.campaignManager;
		campaign.SelectCampaign(campaign.campaigns[0]);
		// The ladder as the race's end leaves it after its top race is won; then EndGame's report.
		for (int i = 0; i < campaign.GetCurrentSeason().maxLaderRaces; i++) Blackboard.saveGame.IncreaseLaderLevel("Campaign", 0);
		List<string> log = new List<string>();
		Application.LogCallback record = (text, trace, type) => log.Add(text);
		Application.logMessageReceived += record;

		EndRace(campaign.GenerateLaderRace(9), true, 300, 0);
		Application.logMessageReceived -= record;
		// Exactly one Social call is logged: the ladder achievement reported at 100 percent.
		Assert.Equal(new[] { "Social ReportProgress: achievement_season_0_ladder_completed 100" }, log.Where(l => l.StartsWith("Social")));
	}

	/// <summary>
	/// The background and thumb sprites are private fields of the switch; tests toggle it by
	/// touching its "Bg" child.
	/// </summary>
	private static UISwitch Switch(GameObject parent, string name)
	{
		UISwitch toggle = Child<UISwitch>(name, parent.transform);
		Set(toggle, "backgroundSp", Child<UISprite>("Bg", toggle));
		Set(toggle, "thumbSp", Child<UISprite>("Thumb", toggle));
		return toggle;
	}

	private static OptionsPopup Options()
	{
		GameObject go = Make("Options", typeof(OptionsPopup));
		OptionsPopup options = go.GetComponent<OptionsPopup>();
		// The popup's private fields are filled by name with newly made children, so Touch can
		// find them later by path.
		foreach (string name in new[] { "musicSwitch", "soundSwitch", "invertX", "invertY" }) Set(options, name, Switch(go, name));
		foreach (string name in new[] { "fbBtnLbl", "appVersionLbl", "fbRewardLbl", "fbRewardPremiumLbl" }) Set(options, name, Child<UILabel>(name, go.transform));
		Set(options, "languageSp", Child<UITexture>("Flag", go.transform));
		foreach (string name in new[] { "closeCross", "leftArrow", "rightArrow", "fbBtn", "restoreBtn", "fbLoginRewardGrp", "fbRewardPremium" }) Set(options, name, Child<Transform>(name, go.transform).gameObject);
		// Window leaves the popup inactive until Open is called.
		Window<OptionsPopup>(go);
		Assert.False(go.activeSelf);
		return options;
	}

	/// <summary>
	/// The language arrows react to a press and its release rather than to OnClick, so they take
	/// the second branch.
	/// </summary>
	private static void Touch(OptionsPopup options, string path, string message = "OnClick")
	{
		GameObject go = options.transform.Find(path).gameObject;
		if (message == "OnClick") go.SendMessage("OnClick");
		else
		{
			go.SendMessage("OnPress", true);
			go.SendMessage("OnPress", false);
		}
	}

	[Fact]
	public void OptionsSaveTheSwitchesAndTheLanguageAndHideTheRestoreButton()
	{
		Boot();
		OptionsPopup options = Options();
		int start = GameAnalytics.Sent.Count;
		options.Open();
		// Opening the options hides the restore button.
		Assert.False(options.transform.Find("restoreBtn").gameObject.activeSelf);
		UILabel fbLabel = options.transform.Find("fbBtnLbl").GetComponent<UILabel>();
		Assert.Equal("Log in", fbLabel.text);
		// Each switch is touched once: music and sound go off, invertY goes on, and invertX, left
		// untouched, stays off.
		Touch(options, "musicSwitch/Bg");
		Touch(options, "soundSwitch/Bg");
		Touch(options, "invertY/Bg");
		// The arrows cycle through the languages both ways; the labels follow.
		Touch(options, "leftArrow", "OnPress");
		Assert.Equal("Spanish", Localization.language);
		Assert.Equal("Conectar", fbLabel.text);
		Touch(options, "rightArrow", "OnPress");
		// After two presses on the right arrow the language is Spanish again.
		Touch(options, "rightArrow", "OnPress");
		Assert.Equal("Spanish", Localization.language);
		Touch(options, "closeCross");
		Assert.False(options.gameObject.activeSelf);
		// The language changed three times, but closing sends a single Language Change event.
		Assert.Equal(new[] { "Design: Language Change" }, SentSince(start));

		// Loading the save reads it from storage, which shows that closing the popup stored the
		// settings.
		DRSaveGame saved = SaveGame<DRSaveGame>.Load();
		Assert.False(saved.music);
		Assert.False(saved.sound);
		Assert.False(saved.invertX);
		Assert.True(saved.invertY);
		Assert.Equal("Spanish", saved.language);
	}

	[Fact]
	public void WithNoVideoTheEndGameOfferLeavesThePerformanceCashSingle()
	{
		Boot();
		GameObject hud = Make("Hud", typeof(Camera));
		// The HUD camera is found by its tag, so the end game panel is placed under an object
		// tagged that way.
		hud.tag = "HudCamera";
		hud.SetActive(true);
		GameObject go = Make("EndGame", typeof(UIPanel), typeof(EndGame));
		go.transform.parent = hud.transform;
		EndGame endGame = go.GetComponent<EndGame>();
		GameObject offer = Make("Offer", typeof(CounterVideoReward));
		SetAll(offer.GetComponent<CounterVideoReward>(), "watchBtn", Child<Transform>("Watch", offer.transform).gameObject, "crossBtn", Child<Transform>("Cross", offer.transform).gameObject);
		offer.SetActive(true);
		// The reward window's prefab: its cash counter and the video bonus mark.
		GameObject prefabs = Make("Prefabs");
		GameObject reward = Child<UIWidget>("Reward", prefabs.transform).gameObject;
		EndGameRewardWindow window = reward.AddComponent<EndGameRewardWindow>();
		window.totalMoneyLbl = Child<UILabel>("Total", reward.transform);
		window.earnedMoneyLbl = Child<UILabel>("Earned", reward.transform);
		SetAll(window, "titleLbl", Child<UILabel>("Title", reward.transform), "specificNameLbl", Child<UILabel>("Name", reward.transform), "cashGrp", Child<Transform>("Cash", reward.transform).gameObject, "goldGrp", Child<Transform>("Gold", reward.transform).gameObject);
		Child<UILabel>("x2Icon", reward.transform);
		DRSaveGame save = Blackboard.saveGame;
		SetAll(endGame, "fbRewardLbl", Child<UILabel>("Fb", go.transform), "fbRewardPremiumLbl", Child<UILabel>("FbPremium", go.transform),
			"counterPopup", offer.GetComponent<CounterVideoReward>(), "resultsGrp", Child<Transform>("Results", go.transform).gameObject,
			"fuelPopup", Child<FuelPopup>("Fuel", prefabs.transform), "rewardsParentGrid", Child<UIGrid>("Grid", Child<Transform>("Rewards", go.transform)), "rewardGrp", reward,
			"saveGame", save, "oldSaveGame", LitJson.JsonMapper.ToObject<DRSaveGame>(LitJson.JsonMapper.ToJson(save)), "earnedCashByPerformance", 450, "audioSourceArray", new List<AudioSource>());
		go.SetActive(true);
		Step(0.1f);
		int cash = save.cash;

		// The score sequence ends by offering the video.
		offer.GetComponent<CounterVideoReward>().Open((System.Action<bool>)System.Delegate.CreateDelegate(typeof(System.Action<bool>), endGame, "videoPopUpClose"));
		// Watch is tapped but no video arrives, so the callback reports that no video was watched.
		offer.transform.Find("Watch").gameObject.SendMessage("OnClick");
		Step(0.8f);
		Assert.False(offer.activeSelf);
		// The 450 performance cash is paid once, not doubled.
		Assert.Equal(cash + 450, save.cash);
		UILabel mark = go.GetComponentsInChildren<UILabel>(true).First(l => l.name == "x2Icon");
		Assert.Equal("Video Bonus NOT Applied (x2)", mark.text);
		// "n0" formats the total with digit group separators and no decimals.
		Assert.Equal((cash + 450).ToString("n0"), mark.transform.parent.Find("Total").GetComponent<UILabel>().text);
	}

	[Fact]
	public void AnInterstitialIsAskedForAndNoneIsShownWhenNoneCame()
	{
		Boot();
		int start = GameAnalytics.Sent.Count;
		// The interstitial is requested, and the long step gives the request time to be answered.
		AdManager.Instance.CacheIntersitial();
		Step(200f, 1f);
		AdManager.Instance.TryToShowCacheIntersitial();
		Step(0.1f);
		// No interstitial came, so none is shown and no analytics event is sent.
		Assert.False(Blackboard.saveGame.hasShowedIntersitial);
		Assert.Empty(SentSince(start));
	}

	[Fact]
	public void TheSpecialOffersVideoThatNeverCameMovesTheTutorialOnAndPaysNothing()
	{
		Boot();
		GameObject tutorial = Make("TutorialManager", typeof(TutorialManager));
		// The tutorial waits at the unique reward stage and uses the game's save, so its progress
		// can be read back with Load.
		tutorial.GetComponent<TutorialManager>().activeStage = TutorialManager.Stages.UNIQUEREWARD;
		Set(tutorial.GetComponent<TutorialManager>(), "saveGame", Blackboard.saveGame);
		tutorial.SetActive(true);
		GameObject go = Make("Offer", typeof(InfoPopupExt));
		InfoPopupExt popup = Window<InfoPopupExt>(go, "titleLbl", Child<UILabel>("Title", go.transform), "descLbl", Child<UILabel>("Desc", go.transform),
			"crossBtn", Child<Transform>("crossBtn", go.transform).gameObject, "videoButton", Child<Transform>("videoButton", go.transform).gameObject);
		Assert.False(go.activeSelf);
		int cash = Blackboard.saveGame.cash, start = GameAnalytics.Sent.Count;

		popup.SetupWithoutLocalization("SPECIAL OFFER", "Get enough money to start with an SP!");
		popup.Open();
		go.transform.Find("videoButton").gameObject.SendMessage("OnClick");
		// While the video loads, the video button is hidden and the description reads
		// "Loading...".
		Assert.False(go.transform.Find("videoButton").gameObject.activeSelf);
		Assert.Equal("Loading...", go.transform.Find("Desc").GetComponent<UILabel>().text);
		// One frame later the video has not come, so the popup closes without paying anything.
		Step(0.1f);
		Assert.False(go.activeSelf);
		Assert.Equal(cash, Blackboard.saveGame.cash);
		// Even though the video failed, the tutorial moves on to car selection, and that stage is
		// saved.
		Assert.Equal((int)TutorialManager.Stages.CARSCROLLSELECT, SaveGame<DRSaveGame>.Load().tutorialStage);
		// The video click is the only event sent.
		Assert.Equal(new[] { "Design: VideoClicked:UniqueOfferSPCar" }, SentSince(start));
	}
}
