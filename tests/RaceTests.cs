/*
 * Drives the campaign and the race scene through xUnit facts on a started game. CampaignTests asks
 * CampaignManager.GetRace for races, feeds their outcomes to EndRace, and reads back the
 * selection, the mission indices, the rewards and the counters in the save game. RaceTests builds
 * a scene around a selected season mission of the first campaign and wakes it. It then steps time,
 * taps, collides cars and crosses triggers to walk the game-mode state machine from the intro to
 * the race's end. Both constructors start the game and select the first campaign before each fact.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The campaign: the races CampaignManager builds and the progress its EndRace records.
public class CampaignTests : RaceTest
{
	/// <summary>
	/// Taken from the Blackboard after StartGame, so each fact works on the manager the started
	/// game set up, with the first campaign selected.
	/// </summary>
	private readonly CampaignManager campaign;
	private readonly DRSaveGame save;

	/// <summary>
	/// Order matters: StartGame comes first so the Blackboard holds a manager and a save game, and
	/// the campaign is selected before any race is asked for.
	/// </summary>
	public CampaignTests()
	{
		RaceScene.StartGame();
		campaign = Blackboard.campaignManager;
		campaign.SelectCampaign(campaign.campaigns[0]);
		save = Blackboard.saveGame;
	}

	[Fact]
	public void ASeasonMissionWonMovesTheSeasonOnAndALostOneIsRetried()
	{
		// GetRace also makes the race the selected one; with nothing won yet the next mission
		// index is 0, so this is the first mission.
		Race race = campaign.GetRace(RaceType.SeasonMission, campaign.GetNextSeasonMissionIndex());
		Assert.Same(race, CampaignManager.SelectedRace);
		Assert.Equal(new object[] { "roadster", "roadster", 150, 500 }, new object[] { race.playerCar, race.enemyCar, race.enemyLevel, race.softReward });

		// A loss sends the menu back to the car upgrade screen, clears the selection and leaves
		// the mission index where it was, so the same mission comes up again.
		campaign.EndRace(race, false, 0.4f);
		Assert.Equal(MenuStates.UPGRADE_CAR, Blackboard.Instance.menuInitialState);
		Assert.Null(CampaignManager.SelectedRace);
		Assert.Equal(0, campaign.GetNextSeasonMissionIndex());
		// RetryRace puts the lost race back as the selected one.
		campaign.RetryRace();
		Assert.Same(race, CampaignManager.SelectedRace);

		// The win moves the index to 1 and the next mission to the season's second one; the save
		// counts one win and one loss, keyed by season 0 and the race type's name.
		campaign.EndRace(race, true, 0.9f);
		Assert.Equal(1, campaign.GetNextSeasonMissionIndex());
		Assert.Same(race, CampaignManager.LatestWonRace);
		Assert.Same(campaign.campaigns[0].seasons[0].missions[1], campaign.GetNextMissionRace());
		Assert.Equal(1, save.campaigns["Campaign"].racesWonCounter[0]["SeasonMission"]);
		Assert.Equal(1, save.campaigns["Campaign"].racesLostCounter[0]["SeasonMission"]);
	}

	[Fact]
	public void AMissionWithoutItsOwnCarTakesTheEquippedOneAndAFixedCarItsDefaults()
	{
		// Mission 1 has no car of its own, so it takes the equipped warden with the save's skin 1
		// and colour 2.
		save.ForceOwnCar("warden");
		save.EquipCar("warden");
		save.EquipSkin(1, 2);
		SeasonMissionRace own = (SeasonMissionRace)campaign.GetRace(RaceType.SeasonMission, 1);
		Assert.Equal(new object[] { "warden", 1, 2, "roadster", 1 }, new object[] { own.playerCar, own.playerSkin, own.playerColor, own.enemyCar, own.enemyCopilot });
		Assert.Same(campaign.campaigns[0].seasons[0].missions[1], own.missionInfo);

		// Mission 0 fixes the roadster: the race keeps the mission's colour, set here to 3, but
		// its skin falls back to 0.
		CampaignManager.SeasonMission first = campaign.campaigns[0].seasons[0].missions[0];
		first.playerColor = 3;
		SeasonMissionRace fixedCar = campaign.GenerateSeasonMissionRace(0);
		Assert.Equal(new object[] { "roadster", 0, 3 }, new object[] { fixedCar.playerCar, fixedCar.playerSkin, fixedCar.playerColor });
	}

	[Fact]
	public void ChallengesScaleTheEnemyAndTheRewardByDifficultyAndEveryFifthPaysGold()
	{
		// One challenge per difficulty 0, 1 and 2; none of them pays a special prize.
		int[] levels = new int[3];
		int[] rewards = new int[3];
		for (int difficulty = 0; difficulty < 3; difficulty++)
		{
			Race challenge = campaign.GetRace(RaceType.Challenge, difficulty);
			levels[difficulty] = challenge.enemyLevel;
			rewards[difficulty] = challenge.softReward;
			Assert.False(challenge.specialPrize);
		}
		// The equipped roadster is worth 100: 0.9, 1.1 and 1.3 times that, and 400, 600 and 900.
		Assert.Equal(new[] { 90, 110, 130 }, levels);
		Assert.Equal(new[] { 400, 600, 900 }, rewards);

		// Four wins at difficulty 1 make the next challenge the fifth, which pays 2 hard currency
		// as its special prize.
		for (int i = 0; i < 4; i++)
		{
			campaign.EndRace(campaign.GetRace(RaceType.Challenge, 1), true, 1f);
		}
		Race fifth = campaign.GetRace(RaceType.Challenge, 1);
		Assert.True(fifth.specialPrize);
		Assert.Equal(2, fifth.hardReward);
		// Losing that fifth race changes nothing, so the next challenge is still the prize one.
		campaign.EndRace(fifth, false, 0f);
		Assert.True(campaign.GetRace(RaceType.Challenge, 1).specialPrize);
	}

	[Fact]
	public void DailyRacesAreKeptPerSlotUntilRecycledAndTheLastToWinPaysTheBonus()
	{
		// The first daily race puts the player's car at its value against default specs plus 85,
		// and the enemy at that same level.
		DailyRace first = (DailyRace)campaign.GetRace(RaceType.Daily, 0);
		CarBuilder.GarageCar car = Blackboard.carBuilder.GetCar(first.playerCar);
		Assert.Equal(car.specs.GetCarValue(CarSpecs.GetDefaultSpecs(), (int)car.tier) + 85, first.playerLevel);
		Assert.Equal(first.playerLevel, first.enemyLevel);
		// Asking again for slot 0 returns the same object rather than a new race.
		Assert.Same(first, campaign.GetRace(RaceType.Daily, 0));
		Assert.Equal(new object[] { 750, 0, false }, new object[] { first.softReward, first.hardReward, first.specialPrize });

		// Winning a daily race wins its own slot.
		campaign.EndRace(campaign.GetRace(RaceType.Daily, 1), true, 1f);
		// Winning slot 1 leaves slot 0 unwon, so the next daily mission is still 0.
		Assert.False(first.alreadyWon);
		Assert.Equal(0, campaign.GetNextDailyMission());
		campaign.EndRace(first, true, 1f);
		// With slots 0 and 1 won, the last slot adds 1500 hard currency as a special prize to the
		// usual 750; once it is won too, no slot is left and the next daily mission reads -1.
		DailyRace last = (DailyRace)campaign.GetRace(RaceType.Daily, 2);
		Assert.Equal(new object[] { 750, 1500, true }, new object[] { last.softReward, last.hardReward, last.specialPrize });
		campaign.EndRace(last, true, 1f);
		Assert.Equal(-1, campaign.GetNextDailyMission());

		// Moving the reference date 25 hours back makes the slots unplayed again, and slot 0 then
		// returns a new race object.
		save.SetupDailyRacesDate("Campaign");
		save.campaigns["Campaign"].dailyRaceReferenceDate = DateTime.UtcNow.AddHours(-25).ToString();
		Assert.False(campaign.IsDailyRaceAlreadyPlayed(0));
		Assert.NotSame(first, campaign.GetRace(RaceType.Daily, 0));
		Assert.Equal(0, campaign.GetNextDailyMission());
	}

	[Fact]
	public void TheLadderRaisesTheEnemyAndTheRewardRaceByRaceToItsTop()
	{
		// The first ladder race is taken at the current ladder level; levels 5 and 10 are
		// generated directly to compare against it.
		Race bottom = campaign.GetRace(RaceType.Lader, campaign.GetCurrentLaderLevel());
		Race middle = campaign.GenerateLaderRace(5);
		Race top = campaign.GenerateLaderRace(10);
		// From (season + 1) * 100 to ((season + 2) * 100 + 75) over the 10 races; 300 + 100 a level.
		Assert.Equal(new[] { 100, 187, 275 }, new[] { bottom.enemyLevel, middle.enemyLevel, top.enemyLevel });
		Assert.Equal(new[] { 300, 800, 1300 }, new[] { bottom.softReward, middle.softReward, top.softReward });
		Assert.Equal("roadster", bottom.playerCar);

		// Each pass wins the race at the current ladder level; the ladder reads incomplete before
		// each of the ten wins and complete, at progress 1, after them.
		for (int i = 0; i < 10; i++)
		{
			Assert.False(campaign.AreAllLaderCompletedForCurrentSeason());
			campaign.EndRace(campaign.GetRace(RaceType.Lader, campaign.GetCurrentLaderLevel()), true, 1f);
		}
		Assert.Equal(1f, campaign.GetCurrentLaderProgress());
		Assert.True(campaign.AreAllLaderCompletedForCurrentSeason());
	}

	[Fact]
	public void WinningTheSeasonBossUnlocksTheNextSeasonAndEndsTheCampaign()
	{
		// Winning every mission but the last leaves the season boss as the next mission; with ten
		// missions, nine wins put the season's progress at 0.9.
		CampaignManager.SeasonMission[] missions = campaign.GetCurrentSeason().missions;
		for (int i = 0; i < missions.Length - 1; i++)
		{
			Assert.False(campaign.IsFinalMission());
			campaign.EndRace(campaign.GetRace(RaceType.SeasonMission, campaign.GetNextSeasonMissionIndex()), true, 1f);
		}
		Assert.True(campaign.IsFinalMission());
		Assert.Same(campaign.GetSeasonBossMission(), campaign.GetNextMissionRace());
		Assert.Equal("Warden", campaign.GetSeasonBossMission().bossName);
		Assert.Equal(0.9f, campaign.GetSeasonProgress(0), 3);
		Assert.False(campaign.AllSeasonsCompleted());
		Assert.False(campaign.AreAllSeasonMissionCompleted());

		// The boss is mission 9: the warden at level 375, paying 10 hard currency.
		SeasonMissionRace boss = (SeasonMissionRace)campaign.GetRace(RaceType.SeasonMission, 9);
		Assert.Equal(new object[] { "warden", 375, 10 }, new object[] { boss.enemyCar, boss.enemyLevel, boss.hardReward });
		// Beating it completes season 0, makes season 1 available and resets the next mission
		// index to 0.
		campaign.EndRace(boss, true, 1f);
		Assert.Equal(1, campaign.GetLastSeasonAvailable());
		Assert.False(campaign.AllSeasonsCompleted());
		Assert.True(campaign.IsSeasonCompleted(0));
		Assert.True(campaign.AreAllSeasonMissionCompleted());
		Assert.Equal(1f, campaign.GetSeasonProgress(0));
		Assert.Equal(0, campaign.GetNextSeasonMissionIndex());

		// The later seasons won to their bosses end the campaign; then a mission won moves nothing.
		for (int season = 1; season < 3; season++)
		{
			// Each later season is selected and every mission in it won in order, ending with its
			// boss.
			campaign.SelectSeason(season);
			foreach (CampaignManager.SeasonMission mission in campaign.GetCurrentSeason().missions)
			{
				campaign.EndRace(campaign.GetRace(RaceType.SeasonMission, campaign.GetNextSeasonMissionIndex()), true, 1f);
			}
		}
		Assert.True(campaign.AllSeasonsCompleted());
		// Once every season is done, a further win leaves the index at 0 and the last available
		// season at 3.
		campaign.EndRace(campaign.GetRace(RaceType.SeasonMission, 0), true, 1f);
		Assert.Equal(0, campaign.GetNextSeasonMissionIndex());
		Assert.Equal(3, campaign.GetLastSeasonAvailable());
	}

	[Fact]
	public void SpecialConditionsAskForAPartUpgradeACarOrATier()
	{
		// Mission 2 of the first season asks for a part upgrade; a suspension level of 1 is enough
		// to meet it.
		CampaignManager.SeasonMission upgrade = campaign.GetCurrentSeason().missions[2];
		Assert.Equal(CampaignManager.RaceConditions.UPGRADE, upgrade.raceCondition);
		Assert.False(campaign.PlayerMeetsRaceSpecialConditions(upgrade));
		save.GetSpecsLevels()["SUSPENSION"] = 1;
		Assert.True(campaign.PlayerMeetsRaceSpecialConditions(upgrade));

		// A mission built with defaults has no condition the player can fail.
		CampaignManager.SeasonMission mission = new CampaignManager.SeasonMission();
		Assert.True(campaign.PlayerMeetsRaceSpecialConditions(mission));
		// Asking for the warden, or for tier 1, fails until the warden is owned and equipped;
		// after that both kinds of condition pass.
		mission.raceCondition = CampaignManager.RaceConditions.CAR;
		mission.conditionDetail = "warden";
		Assert.False(campaign.PlayerMeetsRaceSpecialConditions(mission));
		mission.raceCondition = CampaignManager.RaceConditions.TIER;
		mission.conditonValue = 1;
		Assert.False(campaign.PlayerMeetsRaceSpecialConditions(mission));
		save.ForceOwnCar("warden");
		save.EquipCar("warden");
		Assert.True(campaign.PlayerMeetsRaceSpecialConditions(mission));
		mission.raceCondition = CampaignManager.RaceConditions.CAR;
		Assert.True(campaign.PlayerMeetsRaceSpecialConditions(mission));
	}
}

// The race: its set-up, its phases and the driving.
public class RaceTests : RaceTest
{
	/// <summary>
	/// Set up as in CampaignTests so Race can select season missions of the first campaign.
	/// </summary>
	private readonly CampaignManager campaign;

	public RaceTests()
	{
		RaceScene.StartGame();
		campaign = Blackboard.campaignManager;
		campaign.SelectCampaign(campaign.campaigns[0]);
	}

	/// <summary>
	/// Selects the given season mission with copilot 1 for the player, builds the scene, sets the
	/// camera intro to _introTime and its enemyTime to half that, lets _setUp add objects, and only
	/// then wakes the scene so its initializer sees them.
	/// </summary>
	private RaceScene Race(int _mission = 0, float _introTime = 1f, Action<RaceScene> _setUp = null)
	{
		campaign.GetRace(RaceType.SeasonMission, _mission).playerCopilot = 1;
		RaceScene race = RaceScene.Build();
		race.camera.introState.introTime = _introTime;
		race.camera.introState.enemyTime = _introTime / 2f;
		if (_setUp != null)
		{
			_setUp(race);
		}
		return race.Wake();
	}

	/// <summary>
	/// Builds a track named _name starting at (_x, 0, 40), flagged short or long and eligible or
	/// not, with a fixed width offset of 2. With _selector set, its PathSelector leads back to the
	/// loop; without it, the branch's end offers no next path.
	/// </summary>
	private static Circuit Branch(RaceScene _race, string _name, bool _short, bool _eligible = true, float _x = 0f, bool _selector = true)
	{
		Circuit branch = _race.Track(_name, new Vector3(_x, 0f, 40f), Vector3.zero, new Vector3(0f, 0f, 20f), new Vector3(0f, 0f, 40f), new Vector3(0f, 0f, 60f));
		branch.isShort = _short;
		branch.nonElegible = !_eligible;
		branch.gameObject.AddComponent<CircuitWidth>().fixedOffset = 2f;
		if (_selector)
		{
			branch.gameObject.AddComponent<PathSelector>().nextPossiblePaths = new[] { _race.loop };
		}
		return branch;
	}

	[Fact]
	public void TheSceneInitializerBuildsAndPlacesBothCarsStartsTheRaceAndWakesItsListeners()
	{
		// Mission 9 is the season boss; the six-second intro lets the first asserts run before the
		// countdown.
		RaceScene race = Race(9, 6f);
		Transform player = race.player.CarTransform;
		Transform enemy = race.enemy.CarTransform;
		Assert.Equal(new object[] { "roadster", "Player", LayerMask.NameToLayer("Player") }, new object[] { player.name, player.tag, player.gameObject.layer });
		Assert.Equal(new object[] { "warden", "Enemy", LayerMask.NameToLayer("Enemy") }, new object[] { enemy.name, enemy.tag, enemy.gameObject.layer });
		// The cars start 2 m either side of the centre line, both 4 m forward.
		Assert.Equal(new Vector2(-2f, 4f), new Vector2(player.position.x, player.position.z));
		Assert.Equal(new Vector2(2f, 4f), new Vector2(enemy.position.x, enemy.position.z));
		Assert.Equal("Untagged", enemy.Find("WeaponsCamera").tag);
		Assert.Same(race.startTrack, race.enemy.Ia.GetCircuit());
		Assert.Same(race.player, race.mode.PlayerVehicle);
		Assert.Same(race.mode.introState, race.mode.Fsm.GetCurrentState());
		Assert.Same(race.camera.introState, race.camera.Fsm.GetCurrentState());
		Assert.Equal(new[] { "Gunner", "Rookie" }, new[] { race.player.Copilot.name, race.enemy.Copilot.name });
		Assert.Same(player.Find("Root/Body/Copilot_Anchor"), race.player.Copilot.transform.parent);
		// The enemy's level of 375 against the roadster's 100 scales its life and guns.
		Assert.Equal(new[] { 100f, 375f }, new[] { race.player.LifeModule.maxLife, race.enemy.LifeModule.maxLife });
		Assert.Equal(7.5f, race.enemy.Weapons.MainWeapons[0].weaponDamage);

		// What waited for OnInitialize: the HUD shows the boss's name, the labels follow the
		// enemy's life, the ragdolls wait and the start lights follow the race.
		Assert.Equal("Warden", DRHud.Instance.transform.Find("RightPanel/Name").GetComponent<UILabel>().text);
		// An enemy ragdoll already exists before any death.
		Assert.NotNull(Get<GameObject>(race.mode.GetComponent<RagdollController>(), "instanitatedEnemyRagdoll"));
		// 15 damage on the boss must shrink the HUD's life bar and raise a floating label.
		race.enemy.LifeModule.ApplyDamage(15f, player.gameObject, enemy, enemy.position, Vector3.up, false, LifeModule.DamageTypes.NORMAL);
		Assert.Equal(192, DRHud.Instance.transform.Find("RightPanel/LifeBar").GetComponent<UISprite>().width);
		Assert.NotNull(FloatingLabelManager.Instance.transform.Find("Floating Parent/150"));
		// Six seconds finish the intro, and the mode reaches its countdown.
		RaceScene.Step(6f);
		// A later hit of the same size but another kind takes the same label, in its own colour.
		FloatingLabelManager.Instance.heavy = Color.red;
		race.enemy.LifeModule.ApplyDamage(15f, player.gameObject, enemy, enemy.position, Vector3.up, false, LifeModule.DamageTypes.HEAVY);
		Assert.Equal(Color.red, FloatingLabelManager.Instance.transform.Find("Floating Parent/150").GetComponent<UILabel>().color);
		Assert.Same(race.mode.countdownState, race.mode.Fsm.GetCurrentState());
		// One second into the countdown the red light is on; 2.5 more bring acceleration, with
		// only the green light lit.
		RaceScene.Step(1f);
		Assert.True(race.lights.redLight.gameObject.activeSelf);
		RaceScene.Step(2.5f);
		Assert.Same(race.mode.accelerationState, race.mode.Fsm.GetCurrentState());
		Assert.Equal(new[] { true, false, false }, new[] { race.lights.greenLight.gameObject.activeSelf, race.lights.yellowLight.gameObject.activeSelf, race.lights.redLight.gameObject.activeSelf });
	}

	/// <summary>
	/// Reads the current value of one score type from the mode's score system.
	/// </summary>
	private static float Score(RaceScene _race, ScoreTypes _type)
	{
		return _race.mode.ScoreSystem.GetScore(_type).Value;
	}

	// Keeps the curve slider's arrow on the green zone by tilting the device after it.
	private static void TiltAfterTheZone(float _seconds)
	{
		// The tilt's x follows the green zone's local x scaled down by 350, and time advances one
		// 60 Hz frame per pass.
		Transform green = DRHud.Instance.curveSlider.goodZoneSp.transform;
		for (float t = 0f; t < _seconds; t += 1f / 60f)
		{
			Input.SetAcceleration(new Vector3(green.localPosition.x / 350f, 0f, 0f));
			EngineLoop.Step(1f / 60f);
		}
	}

	[Fact]
	public void TheRacePlaysItsPhasesIntoTheEndAndItsScoresAddUp()
	{
		// Mission 0 with a one-second intro; Launch brings the mode to acceleration with an exit
		// score of 100.
		RaceScene race = Race();
		List<string> states = new List<string>();
		// Records every state the mode enters, in order, for the comparison at the end.
		race.mode.Fsm.OnStateChange += (_old, _new) => states.Add(_new.ToString());
		race.Launch();
		Assert.Same(race.mode.accelerationState, race.mode.Fsm.GetCurrentState());
		Assert.Equal(100f, Score(race, ScoreTypes.EXIT));

		// The charge's quick-time event launches after 0.2 s; while it waits for a press, time
		// runs below half speed.
		race.mode.chargingState.timeToLaunchQTE = 0.2f;
		race.Mode(GameModeTypes.CHARGE);
		RaceScene.Until(() => DRHud.Instance.chargeQTE.gameObject.activeSelf);
		Assert.Same(race.enemy.chargingState, race.enemy.Fsm.GetCurrentState());
		Assert.True(Time.timeScale < 0.5f);
		// A tap once the event has run 0.92 s grades excellent and lets the player charge; the
		// collision then takes 15 from the enemy's 150 life, leaving 135.
		RaceScene.Until(() => race.mode.chargingState.timeSinceQteLaunched >= 0.92f);
		RaceScene.Tap();
		Assert.Equal(PlayerActionQuality.EXCELLENT, race.mode.chargingState.lastEvaluation);
		Assert.Same(race.player.chargingState, race.player.Fsm.GetCurrentState());
		RaceScene.Collide(race.enemy.CarTransform);
		Assert.Equal(135f, race.enemy.LifeModule.GetCurrentLife());

		// Each switch between modes passes through TransitionIntroState, as the recorded list
		// shows.
		race.Mode(GameModeTypes.CURVE, true);
		Assert.Same(race.mode.curveState, race.mode.Fsm.GetCurrentState());
		// Three seconds of tilting after the zone keep the curve in the green, which grades GOOD
		// at the end.
		TiltAfterTheZone(3f);
		race.Mode(GameModeTypes.ATTACK);
		Assert.Equal(new FSM.FSMState[] { race.player.attackingState, race.enemy.defendingState }, new[] { race.player.Fsm.GetCurrentState(), race.enemy.Fsm.GetCurrentState() });
		RaceScene.Step(2f);
		race.Mode(GameModeTypes.DEFENSE);
		Assert.Equal(new FSM.FSMState[] { race.player.defendingState, race.enemy.attackingState }, new[] { race.player.Fsm.GetCurrentState(), race.enemy.Fsm.GetCurrentState() });
		Assert.True(race.player.Copilot.gameObject.activeSelf);
		RaceScene.Step(2f);
		// Winning saves one race won and moves the season mission index to 1.
		race.mode.EndGame(true);
		Assert.Equal(new[] { "CountdownState", "AccelerationState", "TransitionIntroState", "ChargingState", "TransitionIntroState", "CurveState",
			"TransitionIntroState", "AttackingState", "TransitionIntroState", "DefenseState", "RaceEndState" }, states);
		Assert.Equal(1, Blackboard.saveGame.racesWon);
		Assert.Equal(1, campaign.GetNextSeasonMissionIndex());
		// The charge's collision counts as critical damage; the HUD shows the total.
		Assert.Equal(15f, Score(race, ScoreTypes.CRITICAL_DAMAGE));
		// 215 is the sum of every score but the curve's, the exit's 100 and the 15 of critical
		// damage among them; the total adds the curve score and rounds.
		Assert.Equal(Mathf.RoundToInt(215f + Score(race, ScoreTypes.CURVE)), race.mode.ScoreSystem.GetTotal());
		Assert.Equal(race.mode.ScoreSystem.GetTotal().ToString(), DRHud.Instance.transform.Find("Score").GetComponent<UILabel>().text);
		// A start and a charge, both excellent, full health, no accuracy, and the curve.
		Assert.Equal("GOOD", race.mode.GetCurveQuality());
		int score = Mathf.FloorToInt((1f + 1f + 0f + 1f + race.mode.curveState.GetNormalizedScore()) * 100f);
		Assert.Equal(score, race.mode.GetRaceScore());
		Assert.Equal(score, Blackboard.saveGame.accumulatedScore);
	}

	// Seconds into the countdown when the start is pressed, or never.
	[Theory]
	[InlineData(0.2f, PlayerActionQuality.TOO_EARLY, -20f)]
	[InlineData(0.7f, PlayerActionQuality.GOOD, 50f)]
	[InlineData(2.2f, PlayerActionQuality.TOO_LATE, -10f)]
	[InlineData(-1f, PlayerActionQuality.TOO_LATE, -10f)]
	public void TheStartPressIsGradedByItsTimeInTheCountdown(float _press, PlayerActionQuality _quality, float _score)
	{
		// Waits for the countdown so the press is timed from its start.
		RaceScene race = Race();
		RaceScene.Until(() => race.mode.Fsm.GetCurrentState() == race.mode.countdownState);
		// Without a press, stepping 3.3 s runs the countdown out, which grades the same as a late
		// press.
		if (_press >= 0f)
		{
			RaceScene.Step(_press);
			RaceScene.Tap();
		}
		else
		{
			RaceScene.Step(3.3f);
		}
		Assert.Same(race.mode.accelerationState, race.mode.Fsm.GetCurrentState());
		Assert.Equal(_quality.ToString(), race.mode.GetStartLineQuality());
		// The normalized countdown score is the exit score over 100, so a good start's 50 gives
		// 0.5; in every case the player's AI then drives at full throttle with control on.
		Assert.Equal(_score, Score(race, ScoreTypes.EXIT));
		Assert.Equal(_score / 100f, race.mode.countdownState.GetNormalizedScore());
		Assert.Equal(1f, race.player.Ia.throttle);
		Assert.True(race.player.Ia.controEnabled);
	}

	[Fact]
	public void AChargePressedTooEarlyOrNotAtAllHurtsThePlayerAndTheNextChargeIsThePlayers()
	{
		RaceScene race = Race();
		race.Launch();
		race.mode.chargingState.timeToLaunchQTE = 0.2f;
		race.Mode(GameModeTypes.CHARGE);
		RaceScene.Until(() => DRHud.Instance.chargeQTE.gameObject.activeSelf);
		// Tapping as soon as the event appears is too early: the player stays running, the enemy's
		// ram costs 10 of 100 life, and the charge scores -20 of a possible 100.
		RaceScene.Tap();
		Assert.Equal(PlayerActionQuality.TOO_EARLY, race.mode.chargingState.lastEvaluation);
		Assert.Same(race.player.runningState, race.player.Fsm.GetCurrentState());
		RaceScene.Collide(race.enemy.CarTransform);
		Assert.Equal(90f, race.player.LifeModule.GetCurrentLife());
		Assert.Equal(new[] { -20f, 100f }, new[] { Score(race, ScoreTypes.CHARGE), Score(race, ScoreTypes.CHARGE_MAX) });

		// The player's turn: its car rams, and a collision before any press is too late.
		RaceScene.Until(() => race.player.Fsm.GetCurrentState() == race.player.chargingState, 6f);
		// Colliding with no press grades too late and costs 20 more, so 30 of 100 life lost reads
		// as -0.3; one too-early and one too-late charge average to FAIR.
		RaceScene.Collide(race.player.CarTransform);
		Assert.Equal(PlayerActionQuality.TOO_LATE, race.mode.chargingState.lastEvaluation);
		Assert.Equal(70f, race.player.LifeModule.GetCurrentLife());
		Assert.Equal(-0.3f, race.mode.DamageReceivedCharging(), 3);
		Assert.Equal(PlayerActionQuality.FAIR, race.mode.chargingState.GetAverageQuality());
	}

	[Fact]
	public void TheCarsFollowTheirPathsTakeTheNextAtItsEndAndTheEnemyKeepsItsDistance()
	{
		// Records the circuit the player's AI moves onto at each lap.
		RaceScene race = Race();
		List<string> next = new List<string>();
		race.player.Ia.OnLap += _ia => next.Add(_ia.GetCircuit().name);
		race.Launch();
		race.Mode(GameModeTypes.ATTACK);
		// Eight seconds of attack carry the player off the start track onto the loop, with the
		// enemy held 8 to 13 m ahead in the player's frame.
		RaceScene.Step(8f);
		Assert.Equal(new[] { "Loop" }, next);
		Assert.Same(race.loop, race.enemy.Ia.GetCircuit());
		Assert.True(race.distance.enabled);
		Assert.InRange(race.player.CarTransform.InverseTransformPoint(race.enemy.CarTransform.position).z, 8f, 13f);

		race.Mode(GameModeTypes.DEFENSE);
		RaceScene.Step(8f);
		// In defense the enemy holds the same gap behind.
		Assert.InRange(race.player.CarTransform.InverseTransformPoint(race.enemy.CarTransform.position).z, -13f, -8f);
		// Round the loop, which leads to itself, keeping to its lane.
		RaceScene.Until(() => next.Count == 2, 20f);
		Assert.Equal(new[] { "Loop", "Loop" }, next);
		// After a second lap of the loop the player aims at one of its first points and stays 35
		// to 45 m from (40, 0, 40).
		Assert.InRange(race.player.Ia.TargetPoint, 0, 2);
		Assert.InRange((race.player.CarTransform.position - new Vector3(40f, 0f, 40f)).magnitude, 35f, 45f);
	}

	[Fact]
	public void TheNextPathIsChosenByTheModeTheRoleAndTheGapAndTheChargingCarsShareIt()
	{
		Circuit[] branches = null;
		// Branches A and B are short but ineligible, Short is short and eligible, Long is long and
		// eligible.
		RaceScene race = Race(0, 1f, _race => branches = new[] { Branch(_race, "A", true, false), Branch(_race, "B", true, false), Branch(_race, "Short", true), Branch(_race, "Long", false) });
		PathSelector selector = race.startTrack.GetComponent<PathSelector>();
		// In charge mode the start track's selector offers Short or Long, and both cars must end
		// up on the same one.
		selector.nextPossiblePathsCharge = new[] { branches[2], branches[3] };
		race.Launch();
		race.Mode(GameModeTypes.CHARGE);
		RaceScene.Until(() => race.player.Ia.GetCircuit() != race.startTrack && race.enemy.Ia.GetCircuit() != race.startTrack);
		Assert.Same(race.player.Ia.GetCircuit(), race.enemy.Ia.GetCircuit());

		// The attacking enemy takes a short branch, never an ineligible one; the attacking player
		// any, but a long one when the enemy is over 20 m from its place.
		selector.nextPossiblePaths = branches;
		race.Mode(GameModeTypes.ATTACK);
		HashSet<string> enemy = new HashSet<string>();
		HashSet<string> player = new HashSet<string>();
		// Twenty draws per car collect every branch each of them can get.
		for (int i = 0; i < 20; i++)
		{
			enemy.Add(selector.SelectNewPath(race.enemy.CarTransform).name);
			player.Add(selector.SelectNewPath(race.player.CarTransform).name);
		}
		Assert.Equal(new[] { "Short" }, enemy);
		Assert.True(player.SetEquals(new[] { "Short", "Long" }));
		// A target distance of 40 puts the enemy's place beyond 20 m, which forces the long branch
		// for the player.
		race.distance.targetDistance = 40f;
		Assert.Same(branches[3], selector.SelectNewPath(race.player.CarTransform));
		// With only ineligible branches, one of them is still taken.
		selector.nextPossiblePaths = new[] { branches[0] };
		Assert.Same(branches[0], selector.SelectNewPath(race.enemy.CarTransform));
	}

	[Fact]
	public void AMissionsPathDefinitionChoosesTheStartTheModesAndEachCarsPaths()
	{
		PathsCollection.PathDefinition paths = new PathsCollection.PathDefinition();
		Circuit playerPath = null;
		// Adds a second start at x 100 with its own acceleration track, a player path at x 98
		// without a PathSelector and an enemy path at x 102 with one, and registers them under one
		// path definition.
		RaceScene race = Race(0, 1f, _race =>
		{
			GameObject start = _race.Add("SecondStart", new Vector3(100f, 0f, 0f));
			StartPoint point = start.AddComponent<StartPoint>();
			point.playerPosition = _race.Add("PlayerPosition", new Vector3(-2f, 0f, 4f), start.transform).transform;
			point.enemyPosition = _race.Add("EnemyPosition", new Vector3(2f, 0f, 4f), start.transform).transform;
			point.accelerationTrack = _race.Track("SecondTrack", new Vector3(100f, 0f, 0f), Vector3.zero, new Vector3(0f, 0f, 10f), new Vector3(0f, 0f, 20f), new Vector3(0f, 0f, 30f));
			point.accelerationTrack.gameObject.AddComponent<CircuitWidth>();
			point.accelerationTrack.gameObject.AddComponent<PathSelector>();
			playerPath = Branch(_race, "PlayerPath", false, true, 98f, false);
			Circuit enemyPath = Branch(_race, "EnemyPath", false, true, 102f);
			paths.name = "Mission1";
			paths.startPoint = point;
			paths.gameModesSequence.Add(GameModeTypes.CURVE);
			paths.gameModeTriggers.Add(_race.modeTrigger);
			paths.playerPaths.Add(playerPath);
			paths.enemyPaths.Add(enemyPath);
			_race.Add("Paths").AddComponent<PathsCollection>().pathsCollection.Add(paths);
		});
		// Taking the definition's start disables the scene's own start point, gives the trigger
		// the definition's first mode and places the player near x 100.
		Assert.False(race.startPoint.gameObject.activeSelf);
		Assert.Equal(GameModeTypes.CURVE, race.modeTrigger.newMode);
		Assert.InRange(race.player.CarTransform.position.x, 95f, 100f);
		race.Launch();
		RaceScene.Until(() => race.enemy.Ia.GetCircuit().name == "EnemyPath");
		Assert.Same(playerPath, race.player.Ia.GetCircuit());

		// A path without a PathSelector ends the driving.
		RaceScene.Until(() => errors.Count > 0);
		// Reaching the end of PlayerPath logs an error naming it; the player's control then goes
		// off and the enemy stops steering.
		Assert.StartsWith("No path selector for the path: PlayerPath", errors[0]);
		errors.Clear();
		Assert.False(race.player.Ia.controEnabled);
		Assert.Equal(0f, race.enemy.Controller.Steering);

		// The asserts show that removing at an index drops that path and every later one: four
		// player paths cut at 1 keep only the first, three enemy paths cut at 0 keep none.
		paths.playerPaths.AddRange(new[] { race.loop, race.loop, race.startTrack });
		paths.RemovePlayerPath(1);
		paths.enemyPaths.AddRange(new[] { race.loop, race.loop });
		paths.RemoveEnemyPath(0);
		Assert.Equal(new[] { playerPath }, paths.playerPaths);
		Assert.Empty(paths.enemyPaths);
	}

	[Fact]
	public void ALeftCurveLeadsTheZoneLeftAndATiltOffTheBarFails()
	{
		RaceScene race = Race();
		race.Launch();
		race.Mode(GameModeTypes.CURVE);
		// A full right tilt with curve smoothing 2 pulls the green zone left past -20 within 0.9 s
		// and turns the slider red.
		Input.SetAcceleration(new Vector3(1f, 0f, 0f));
		Assert.Equal(2f, DRInput.Instance.accelerometerLerpSmooth);
		RaceScene.Step(0.9f);
		Assert.True(DRHud.Instance.curveSlider.goodZoneSp.transform.localPosition.x < -20f);
		Assert.Equal(CurveSlider.CurveColor.RED, DRHud.Instance.curveSlider.GetCurrentColor());
		RaceScene.Step(2f);
		// Leaving the curve restores smoothing 10; the curve scored under a tenth of its maximum
		// and grades FAIL.
		race.Mode(GameModeTypes.ATTACK);
		Assert.Equal(10f, DRInput.Instance.accelerometerLerpSmooth);
		Assert.InRange(Score(race, ScoreTypes.CURVE), 0f, 0.1f * Score(race, ScoreTypes.CURVE_MAX));
		Assert.Equal(new object[] { "FAIL", 100 }, new object[] { race.mode.GetCurveQuality(), race.mode.GetCurveScore() });
	}

	[Fact]
	public void ThePlayersCarKilledEndsTheRaceLost()
	{
		RaceScene race = Race();
		race.Launch();
		race.Mode(GameModeTypes.ATTACK);
		RaceScene.Step(1f);
		Transform car = race.player.CarTransform;
		// 1000 damage kills the player at once, ending the race in the attack mode it was in.
		race.player.LifeModule.ApplyDamage(1000f, race.enemy.CarTransform.gameObject, car, car.position, Vector3.up, false, LifeModule.DamageTypes.NORMAL);
		Assert.Same(race.mode.raceEndState, race.mode.Fsm.GetCurrentState());
		Assert.Same(race.mode.attackingState, race.mode.LatestGameModeBeforeEnd);
		Assert.Same(race.player.raceEndState, race.player.Fsm.GetCurrentState());
		Assert.Same(race.enemy.raceEndState, race.enemy.Fsm.GetCurrentState());
		Assert.True(race.player.LifeModule.IsDead());
		Assert.Same(race.camera.deathState, race.camera.Fsm.GetCurrentState());
		// The loss is saved and the menu sent back to upgrades with no race selected, while the
		// played race stays recorded.
		Assert.Equal(new[] { 0, 1 }, new[] { Blackboard.saveGame.racesWon, Blackboard.saveGame.racesLost });
		Assert.Equal(MenuStates.UPGRADE_CAR, Blackboard.Instance.menuInitialState);
		Assert.Equal(0, campaign.GetNextSeasonMissionIndex());
		Assert.Null(CampaignManager.SelectedRace);
		Assert.NotNull(CampaignManager.LatestPlayedRace);
		// A second after the death the player's car has no throttle.
		RaceScene.Step(1f);
		Assert.Equal(0f, race.player.Controller.Throttle);
	}

	[Fact]
	public void ModeTriggersDrawModesWithoutRepeatsSkipWhenToldAndRestOutsideTheRace()
	{
		GameModeTrigger[] random = new GameModeTrigger[2];
		GameModeTrigger otherPath = null;
		RaceScene race = Race(0, 1f, _race =>
		{
			// The fixed trigger asks for defense, the two random ones choose between attack and
			// defense, and the third is tied to Mission2, a path not in use.
			_race.modeTrigger.newMode = GameModeTypes.DEFENSE;
			for (int i = 0; i < 2; i++)
			{
				random[i] = _race.Add("Random" + i).AddComponent<GameModeTrigger>();
				random[i].newMode = GameModeTypes.NONE;
				random[i].possibleGameModes = new[] { GameModeTypes.ATTACK, GameModeTypes.DEFENSE };
			}
			otherPath = _race.Add("OtherPath").AddComponent<GameModeTrigger>();
			otherPath.newMode = GameModeTypes.CURVE;
			otherPath.onlyAvailableOnPath = "Mission2";
		});
		// After waking, the random triggers hold different modes and the Mission2 trigger is
		// inactive.
		Assert.Equal(GameModeTypes.DEFENSE, race.modeTrigger.newMode);
		Assert.NotEqual(random[0].newMode, random[1].newMode);
		Assert.False(otherPath.gameObject.activeSelf);

		race.Launch();
		// The enemy crosses the transition first; the mode stays in acceleration.
		race.Cross(race.transition, race.enemy);
		Assert.Same(race.mode.accelerationState, race.mode.Fsm.GetCurrentState());
		// After SkipNextActivation, two player crossings of the trigger still leave acceleration.
		race.modeTrigger.SkipNextActivation();
		race.Cross(race.modeTrigger);
		race.Cross(race.modeTrigger);
		Assert.Same(race.mode.accelerationState, race.mode.Fsm.GetCurrentState());
		// The enemy's crossing sets its own mode to defense without moving the race; the player's
		// next crossing does.
		race.Cross(race.modeTrigger, race.enemy);
		Assert.Equal(GameModeTypes.DEFENSE, race.mode.GetCurrentGameMode(race.enemy.CarTransform));
		Assert.Same(race.mode.accelerationState, race.mode.Fsm.GetCurrentState());
		race.Cross(race.modeTrigger);
		Assert.Same(race.mode.defenseState, race.mode.Fsm.GetCurrentState());

		// Once the race has ended, crossings no longer change its state.
		race.mode.EndGame(true);
		race.Cross(race.transition);
		race.Cross(random[0]);
		Assert.Same(race.mode.raceEndState, race.mode.Fsm.GetCurrentState());
	}

	[Fact]
	public void WithoutASelectedRaceThePlayerRacesAloneInTheEquippedCar()
	{
		// No race is selected, so the scene takes the equipped brawler, leaves the enemy
		// uninitialized and gives no copilot.
		Blackboard.saveGame.ForceOwnCar("brawler");
		Blackboard.saveGame.EquipCar("brawler");
		RaceScene race = RaceScene.Build();
		race.camera.introState.introTime = 1f;
		race.Wake();
		Assert.Equal("brawler", race.player.CarTransform.name);
		Assert.False(race.enemy.IsInitialized());
		Assert.Null(race.player.Copilot);
		race.Launch();
		race.Mode(GameModeTypes.CURVE);
		RaceScene.Step(2f);
		// A solo win still ends in the race end state, with three seconds before the game-over
		// window, and counts as a race won.
		race.mode.EndGame(true);
		Assert.Same(race.mode.raceEndState, race.mode.Fsm.GetCurrentState());
		Assert.Equal(3f, race.mode.raceEndState.timeToLaunchGameOverWindow);
		Assert.Equal(1, Blackboard.saveGame.racesWon);
	}
}
