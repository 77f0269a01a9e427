using System;
using UnityEngine;
using Xunit;

// The campaign: the races CampaignManager builds and the progress its EndRace records.
public class CampaignTests : RaceTest
{
	private readonly CampaignManager campaign;
	private readonly DRSaveGame save;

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
		Race race = campaign.GetRace(RaceType.SeasonMission, campaign.GetNextSeasonMissionIndex());
		Assert.Same(race, CampaignManager.SelectedRace);
		Assert.Equal(new object[] { "roadster", "roadster", 150, 500 }, new object[] { race.playerCar, race.enemyCar, race.enemyLevel, race.softReward });

		campaign.EndRace(race, false, 0.4f);
		Assert.Equal(MenuStates.UPGRADE_CAR, Blackboard.Instance.menuInitialState);
		Assert.Null(CampaignManager.SelectedRace);
		Assert.Equal(0, campaign.GetNextSeasonMissionIndex());
		campaign.RetryRace();
		Assert.Same(race, CampaignManager.SelectedRace);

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
		save.ForceOwnCar("warden");
		save.EquipCar("warden");
		save.EquipSkin(1, 2);
		SeasonMissionRace own = (SeasonMissionRace)campaign.GetRace(RaceType.SeasonMission, 1);
		Assert.Equal(new object[] { "warden", 1, 2, "roadster", 1 }, new object[] { own.playerCar, own.playerSkin, own.playerColor, own.enemyCar, own.enemyCopilot });
		Assert.Same(campaign.campaigns[0].seasons[0].missions[1], own.missionInfo);

		CampaignManager.SeasonMission first = campaign.campaigns[0].seasons[0].missions[0];
		first.playerColor = 3;
		SeasonMissionRace fixedCar = campaign.GenerateSeasonMissionRace(0);
		Assert.Equal(new object[] { "roadster", 0, 3 }, new object[] { fixedCar.playerCar, fixedCar.playerSkin, fixedCar.playerColor });
	}

	[Fact]
	public void ChallengesScaleTheEnemyAndTheRewardByDifficultyAndEveryFifthPaysGold()
	{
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

		for (int i = 0; i < 4; i++)
		{
			campaign.EndRace(campaign.GetRace(RaceType.Challenge, 1), true, 1f);
		}
		Race fifth = campaign.GetRace(RaceType.Challenge, 1);
		Assert.True(fifth.specialPrize);
		Assert.Equal(2, fifth.hardReward);
		campaign.EndRace(fifth, false, 0f);
		Assert.True(campaign.GetRace(RaceType.Challenge, 1).specialPrize);
	}

	[Fact]
	public void DailyRacesAreKeptPerSlotUntilRecycledAndTheLastToWinPaysTheBonus()
	{
		DailyRace first = (DailyRace)campaign.GetRace(RaceType.Daily, 0);
		CarBuilder.GarageCar car = Blackboard.carBuilder.GetCar(first.playerCar);
		Assert.Equal(car.specs.GetCarValue(CarSpecs.GetDefaultSpecs(), (int)car.tier) + 85, first.playerLevel);
		Assert.Equal(first.playerLevel, first.enemyLevel);
		Assert.Same(first, campaign.GetRace(RaceType.Daily, 0));
		Assert.Equal(new object[] { 750, 0, false }, new object[] { first.softReward, first.hardReward, first.specialPrize });

		// Winning any daily race wins the first slot still open.
		campaign.EndRace(campaign.GetRace(RaceType.Daily, 1), true, 1f);
		Assert.True(first.alreadyWon);
		Assert.Equal(1, campaign.GetNextDailyMission());
		campaign.EndRace(campaign.GetRace(RaceType.Daily, 1), true, 1f);
		DailyRace last = (DailyRace)campaign.GetRace(RaceType.Daily, 2);
		Assert.Equal(new object[] { 750, 1500, true }, new object[] { last.softReward, last.hardReward, last.specialPrize });
		campaign.EndRace(last, true, 1f);
		Assert.Equal(-1, campaign.GetNextDailyMission());

		save.SetupDailyRacesDate("Campaign");
		save.campaigns["Campaign"].dailyRaceReferenceDate = DateTime.UtcNow.AddHours(-25).ToString();
		Assert.False(campaign.IsDailyRaceAlreadyPlayed(0));
		Assert.NotSame(first, campaign.GetRace(RaceType.Daily, 0));
		Assert.Equal(0, campaign.GetNextDailyMission());
	}

	[Fact]
	public void TheLadderRaisesTheEnemyAndTheRewardRaceByRaceToItsTop()
	{
		Race bottom = campaign.GetRace(RaceType.Lader, campaign.GetCurrentLaderLevel());
		Race middle = campaign.GenerateLaderRace(5);
		Race top = campaign.GenerateLaderRace(10);
		// From (season + 1) * 100 to ((season + 2) * 100 + 75) over the 10 races; 300 + 100 a level.
		Assert.Equal(new[] { 100, 187, 275 }, new[] { bottom.enemyLevel, middle.enemyLevel, top.enemyLevel });
		Assert.Equal(new[] { 300, 800, 1300 }, new[] { bottom.softReward, middle.softReward, top.softReward });
		Assert.Equal("roadster", bottom.playerCar);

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

		SeasonMissionRace boss = (SeasonMissionRace)campaign.GetRace(RaceType.SeasonMission, 9);
		Assert.Equal(new object[] { "warden", 375, 10 }, new object[] { boss.enemyCar, boss.enemyLevel, boss.hardReward });
		campaign.EndRace(boss, true, 1f);
		Assert.True(campaign.AllSeasonsCompleted());
		Assert.True(campaign.IsSeasonCompleted(0));
		Assert.Equal(1f, campaign.GetSeasonProgress(0));
		Assert.Equal(0, campaign.GetNextSeasonMissionIndex());

		// With every season done, a mission won moves nothing.
		campaign.EndRace(campaign.GetRace(RaceType.SeasonMission, 0), true, 1f);
		Assert.Equal(0, campaign.GetNextSeasonMissionIndex());
		Assert.Equal(1, campaign.GetLastSeasonAvailable());
	}

	[Fact]
	public void SpecialConditionsAskForAPartUpgradeACarOrATier()
	{
		CampaignManager.SeasonMission upgrade = campaign.GetCurrentSeason().missions[2];
		Assert.Equal(CampaignManager.RaceConditions.UPGRADE, upgrade.raceCondition);
		Assert.False(campaign.PlayerMeetsRaceSpecialConditions(upgrade));
		save.GetSpecsLevels()["SUSPENSION"] = 1;
		Assert.True(campaign.PlayerMeetsRaceSpecialConditions(upgrade));

		CampaignManager.SeasonMission mission = new CampaignManager.SeasonMission();
		Assert.True(campaign.PlayerMeetsRaceSpecialConditions(mission));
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
