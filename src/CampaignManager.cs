/*
 * Builds the Race objects for season missions, challenges, daily races and ladder races from the
 * selected campaign and season, and writes results back to the loaded DRSaveGame. SelectCampaign
 * must be called before most other methods, since they read SelectedCampaign and
 * SelectedSeasonIndex. GetRace stores the race it builds in the static SelectedRace. EndRace
 * records the outcome, advances the matching progress counter on a win, moves the race into
 * LatestPlayedRace and clears SelectedRace, which RetryRace can then restore. Unlocked seasons,
 * mission and ladder levels, challenge counts and saved daily races are kept in the save game, not
 * in this component.
 */
using UnityEngine;

public class CampaignManager : MonoBehaviour {

	/// <summary>
	/// One campaign, whose seasons are played in array order. SelectedSeasonIndex indexes into
	/// seasons.
	/// </summary>
	[System.Serializable]
	public class Campaign
	{
		public string id;
		public Season[] seasons;
	}

	[System.Serializable]
	public class Season
	{
		public string difficulty;
		/// <summary>
		/// Multiplies the challenge base reward in GetChallengeSoftReward. The default of 1 leaves
		/// the base unchanged.
		/// </summary>
		public float challengeCashPrizeIncrement = 1;
		/// <summary>
		/// Used as the divisor for ladder progress and the ladder difficulty threshold. The ladder
		/// counts as complete when the saved ladder level equals this value.
		/// </summary>
		public int maxLaderRaces;
		/// <summary>
		/// The last entry is both the boss mission and the mission that IsFinalMission checks for.
		/// </summary>
		public SeasonMission[] missions;
		public string seasonLevelName;
	}

	[System.Serializable]
	public class SeasonMission
	{
		public string pathsDefinitionId;
		public string bossName;
		public string playerCar;
		public int enemyLevel;
		/// <summary>
		/// A value of -1 for playerSkin or playerColor makes GenerateSeasonMissionRace use the
		/// authored car's default. playerLevel is copied to the race as it is.
		/// </summary>
		public int playerLevel = -1;
		public string enemyCar;
		public int enemySKin;
		public int enemyColor;
		public int enemyCopilot;
		public int playerSkin = -1;
		public int playerColor = -1;
		public SceneLightningSetup.DAY_TIME dayTime;
		public string descriptionKey;
		public string specialLevelName;
		public string preMissionDialog;
		public string postMissionDialog;
		/// <summary>
		/// Read by PlayerMeetsRaceSpecialConditions. For UPGRADE, conditionDetail names a spec and
		/// conditonValue is its minimum level. For CAR, conditionDetail is the required car. For
		/// TIER, conditonValue is the minimum tier group.
		/// </summary>
		public RaceConditions raceCondition;
		public string conditionDetail;
		public int conditonValue;
		public int softReward;
		public int hardReward;
		public RaceModifiers[] playerRaceModifiers;
		public RaceModifiers[] enemyRaceModifiers;
		
		public float secondsToChangeDifficulty = 100;
		public float difficultyOffsetMultiplier = 1;
	}
	
	public Campaign[] campaigns;
	/// <summary>
	/// Enemy names are drawn from this list at random. It must not be empty, because GetRandomName
	/// indexes it directly.
	/// </summary>
	public string[] listNames;
	/// <summary>
	/// Number of daily race slots, indexed from 0.
	/// </summary>
	public int dailyMissionsQuantity;
	public string defaultLevelName;
	/// <summary>
	/// Passed to the save game with every daily race lookup.
	/// </summary>
	public int dailyRacesRecycleHours = 24;
	/// <summary>
	/// Multipliers on the player's car value that give the challenge enemy level, for difficulty 0,
	/// difficulty 1 and any higher difficulty.
	/// </summary>
	public float challengeEasyDifficultyMult;
	public float challengeNormalDifficultyMult;
	public float challengeHardDifficultyMult;
	/// <summary>
	/// Ladder soft reward is base plus level times this multiplier. For example, level 3 gives 300
	/// + 3 * 100 = 600.
	/// </summary>
	public float laderRaceBaseReward = 300;
	public float laderRaceRewardLevelMult = 100;
	public int dailyRaceReward = 750;
	public int dailyRaceWinAllReward = 1500;
	/// <summary>
	/// Every challenge whose ordinal is a multiple of this value pays challengeSpecialPrizeQuantity
	/// as its hard reward. The value must not be zero, because it is used as a modulus.
	/// </summary>
	public int challengeRacesForSpecialPrize = 5;
	public int challengeSpecialPrizeQuantity = 2;
	public float challengeDifficultyClampMult;
	/// <summary>
	/// Scales only the upper end of the ladder enemy level range.
	/// </summary>
	public float laderEnemyLevelMult;
	public AnimationCurve ladderDifficultyCurve;
	/// <summary>
	/// Daily enemy level is the floor of playerLevel times this value.
	/// </summary>
	public float dailyRaceEnemyLevelMult;
	/// <summary>
	/// Indexed directly by challenge difficulty, so it needs an entry for every difficulty passed
	/// to GenerateChallengeRace.
	/// </summary>
	public int[] challengeDifficultyReward;
	public Campaign SelectedCampaign{ get; private set; }

	public int SelectedSeasonIndex{ get; private set; }
	/// <summary>
	/// Static, so it is shared across instances and DebugSelectRace can set it without one.
	/// </summary>
	public static Race SelectedRace { get; private set; }
	public static Race LatestWonRace{ get; private set; }
	public static Race LatestPlayedRace{ get; private set; }

	private DRSaveGame saveGame;
	private CarBuilder carBuilder;
	
	public enum RaceConditions
	{
		NONE,
		UPGRADE,
		CAR,
		TIER
	};
	
	/// <summary>
	/// Blackboard is initialized before its CarBuilder is fetched. All progress reads and writes
	/// below go through the save game cached here, except SaveRaceResult in EndRace, which uses
	/// Blackboard.saveGame.
	/// </summary>
	void Awake(){
		Blackboard.Instance.Initialize();
		this.saveGame = SaveGame<DRSaveGame>.LoadedSaveGame;
		this.carBuilder = Blackboard.Instance.GetComponent<CarBuilder>();
	}

	
	/// <summary>
	/// The meaning of _indexOrLevel depends on the type: mission index, challenge difficulty, daily
	/// slot or ladder level. A type not listed in the switch leaves SelectedRace null.
	/// </summary>
	public Race GetRace(RaceType _raceType, int _indexOrLevel)
	{
		Race currentRace = null;
		switch(_raceType){
		case RaceType.SeasonMission:
			currentRace = GenerateSeasonMissionRace(_indexOrLevel);
			break;
		case RaceType.Challenge:
			currentRace = GenerateChallengeRace(_indexOrLevel);
			break;
		case RaceType.Daily:
			currentRace = GenerateOrRescueDailyRace(_indexOrLevel);
			break;
		case RaceType.Lader:
			currentRace = GenerateLaderRace(_indexOrLevel);
			break;
		}
		
		SelectedRace = currentRace;
		return currentRace;
	}
	
	/// <summary>
	/// Restores a race only when none is selected. Because EndRace clears SelectedRace, a retry
	/// after a finished race replays LatestPlayedRace.
	/// </summary>
	public void RetryRace()
	{
		if(SelectedRace == null){
			SelectedRace = LatestPlayedRace;
		}
	}
	
	/// <summary>
	/// Nothing is saved when no campaign is selected, and a null race is ignored. A loss changes no
	/// progress and only sends the menu to the upgrade screen.
	/// </summary>
	public void EndRace(Race _race, bool _playerWins, float _normalizedRaceScore)
	{
		int proceedure = 0;
		
		if(SelectedCampaign == null){
			Debug.LogWarning("Can't end race because no campaign is selected");
			return;
		}
		
		if(_race != null){
			Blackboard.saveGame.SaveRaceResult(this.SelectedCampaign.id, _race.season, _race.raceType, _playerWins);
			

			if(_playerWins){
				
				switch(_race.raceType){
				case RaceType.SeasonMission:
					// Winning the final mission unlocks the next season, and winning any earlier
					// mission advances the mission level. Once all seasons are completed, neither
					// counter moves.
					if(IsFinalMission() && !AllSeasonsCompleted()){
						var newlyCreatedEventObject = new EventTracker.SeasonRacesCounterTrackingInfo(SelectedCampaign.id, _race.season, _playerWins, _race.raceType);// just to create the event suscription
						this.saveGame.UnlockNextSeason(SelectedCampaign.id);
					}else if(!IsFinalMission() && !AllSeasonsCompleted()){
						this.saveGame.IncreaseSeasonMissionLevel(SelectedCampaign.id);
					}
					SeasonMissionRace mission = _race as SeasonMissionRace;

					break;
				case RaceType.Challenge:
					this.saveGame.IncreseChallengesCounter(SelectedCampaign.id, SelectedSeasonIndex);
					break;
					
				case RaceType.Daily:
					// Marks the daily slot that was actually played as won.
					this.saveGame.EndDailyRace(SelectedCampaign.id, _race.levelOrIndex);
					break;
					
				case RaceType.Lader:
					this.saveGame.IncreaseLaderLevel(SelectedCampaign.id, SelectedSeasonIndex);
					break;
				}
				
				// Updated only on wins. LatestPlayedRace below is updated on every finished race.
				LatestWonRace = _race;
			}else{
				Blackboard.Instance.menuInitialState = MenuStates.UPGRADE_CAR;
			}
			
			LatestPlayedRace = _race;
			// Clearing this lets RetryRace fall back to LatestPlayedRace.
			SelectedRace = null;
		}
	}
	
	public static Race DebugSelectRace(Race _debugRace){
		SelectedRace = _debugRace;
		return SelectedRace;
	}
	
	//CAMPAIGN SELECTION
	public void SelectCampaign(Campaign _campaign)
	{
		// The campaign's save data is created the first time the campaign is selected. Selecting a
		// campaign always resets the season to 0.
		if(!this.saveGame.IsCampaignStarted(_campaign.id)){
			this.saveGame.StartNewCampaign(_campaign.id);
		}
		
		this.SelectedCampaign = _campaign;
		SelectedSeasonIndex = 0;
	}
	
	/// <summary>
	/// Has no null check, so a campaign must already be selected.
	/// </summary>
	public int GetLastSeasonAvailable()
	{
		return this.saveGame.GetLatestSeasonUnlocked(this.SelectedCampaign.id);
	}
	
	
	/// <summary>
	/// With 3 seasons and a latest unlocked season of 2, seasons 0 to 2 are available, only 0 and 1
	/// are completed, and AllSeasonsCompleted is false until the value reaches 3.
	/// </summary>
	public bool IsSeasonAvailable(int _seasonIndex)
	{
		if(this.SelectedCampaign == null){
			Debug.LogError("[ERROR] You must select a campaign before using this method");
			return false;
		}
		
		return GetLastSeasonAvailable() >= _seasonIndex;
	}
	
	public bool IsSeasonCompleted(int _seasonIndex)
	{
		if(this.SelectedCampaign == null){
			Debug.LogError("[ERROR] You must select a campaign before using this method");
			return false;
		}
		
		return GetLastSeasonAvailable() > _seasonIndex;
	}
	
	public bool AllSeasonsCompleted()
	{
		
		if(this.SelectedCampaign == null){
			Debug.LogError("[ERROR] You must select a campaign before using this method");
			return false;
		}
		
		return this.SelectedCampaign.seasons.Length == GetLastSeasonAvailable();
	}
	
	/// <summary>
	/// Both checks only log an error. The index is assigned even when the season is unavailable or
	/// no campaign is selected.
	/// </summary>
	public void SelectSeason(int _selectedSeason)
	{
		
		if(this.SelectedCampaign == null){
			Debug.LogError("[ERROR] You must select a campaign before using this method");
		}
		
		if(!IsSeasonAvailable(_selectedSeason)){
			Debug.LogError("[ERROR] You are trying to select a season "+_selectedSeason+" that isn't available");
		}
		
		SelectedSeasonIndex = _selectedSeason;
	}
	
	/// <summary>
	/// Returns null with a logged error instead of throwing. Callers that dereference the result
	/// still need a valid selection.
	/// </summary>
	public Season GetCurrentSeason()
	{
		if(this.SelectedCampaign == null){
			Debug.LogError("[ERROR] You must select a campaign before using this method");
			return null;
		}
		
		if(SelectedSeasonIndex >= this.SelectedCampaign.seasons.Length){
			Debug.LogError("[ERROR] You are trying to acces to season: "+SelectedSeasonIndex+" but for the current campaign the max is: "+(this.SelectedCampaign.seasons.Length-1));
			return null;
		}
		
		return this.SelectedCampaign.seasons[SelectedSeasonIndex];
	}
	
	public int GetCurrentLaderLevel()
	{
		return saveGame.GetLaderLevel(this.SelectedCampaign.id, SelectedSeasonIndex);
	}
	
	/// <summary>
	/// Returns the saved ladder level as a fraction of the season's ladder length, for example 4 of
	/// 10 gives 0.4.
	/// </summary>
	public float GetCurrentLaderProgress()
	{
		return (float)GetCurrentLaderLevel() / (float)GetCurrentSeason().maxLaderRaces;
	}
	
	public bool AreAllLaderCompletedForCurrentSeason()
	{
		return this.saveGame.GetLaderLevel(this.SelectedCampaign.id, SelectedSeasonIndex) == GetCurrentSeason().maxLaderRaces;
	}
	
	/// <summary>
	/// One less than the next mission index, so a next index of 2 gives 1.
	/// </summary>
	public int GetCurrentSeasonMissionLevel()
	{
		return saveGame.GetNextSeasonMissionLevel(this.SelectedCampaign.id) - 1;
	}
	
	/// <summary>
	/// Seasons before the latest unlocked one report 1. Otherwise the next mission index is divided
	/// by the mission count of the currently selected season, for example 2 of 5 gives 0.4.
	/// </summary>
	public float GetSeasonProgress(int _season)
	{
		int lastSeasonAvailable = GetLastSeasonAvailable();
		
		if(_season < lastSeasonAvailable)
			return 1;
		
		
		return (float)GetNextSeasonMissionIndex() / (float)GetCurrentSeason().missions.Length;
	}
	
	/// <summary>
	/// True once the season after the selected one has been unlocked.
	/// </summary>
	public bool AreAllSeasonMissionCompleted()
	{
		// Winning the last mission unlocks the next season and starts the mission index again.
		return IsSeasonCompleted(SelectedSeasonIndex);
	}
	
	/// <summary>
	/// The threshold is ladder level divided by ladder length. It switches on the enemy car flags
	/// at 0.35 and 0.6 and places the enemy level between a season-based minimum and maximum.
	/// </summary>
	public LaderRace GenerateLaderRace(int _laderLevel)
	{
		LaderRace laderRace = new LaderRace();
		laderRace.raceType = RaceType.Lader;
		laderRace.levelOrIndex = _laderLevel;
		laderRace.season = this.SelectedSeasonIndex;
		laderRace.levelName = this.GetCurrentSeason().seasonLevelName;
		laderRace.enemyName = Blackboard.Instance.GetComponent<CampaignManager>().GetRandomName(); 
		
		
		float clampedLaderLevelThreshold = (float)_laderLevel / (float)this.GetCurrentSeason().maxLaderRaces;

		ConfigurePlayerCarFromSaveGame(laderRace);

		bool bought = false;
		bool equipped = false;

		if(clampedLaderLevelThreshold >= .35f){
			equipped = true;
		}

		if(clampedLaderLevelThreshold >= .6f){
			bought = true;
		}

		this.carBuilder.SetRaceRandomCar(this.SelectedSeasonIndex, laderRace, false, equipped, bought, true);

		float minLevel = (this.SelectedSeasonIndex + 1) * 100f;
		// Example: in season 0 with a multiplier of 1, level 5 of 10 gives a threshold of 0.5, a
		// range of 100 to 275, and an enemy level of 187.
		float maxLevel = ((this.SelectedSeasonIndex + 2) * 100f + 75f) * this.laderEnemyLevelMult;
		
		
		laderRace.enemyLevel = (int)Mathf.Lerp(minLevel, maxLevel, clampedLaderLevelThreshold);
		laderRace.softReward = (int)(laderRaceBaseReward + (_laderLevel * laderRaceRewardLevelMult));
		return laderRace;
	}
	
	/// <summary>
	/// Returns the first slot not yet won, or -1 when every slot is won or there are no slots.
	/// </summary>
	public int GetNextDailyMission()
	{
		for(int i = 0; i < dailyMissionsQuantity; i++){
			if(!IsDailyRaceAlreadyPlayed(i)){
				return i;
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// Reuses the race saved for this slot when the save game returns one. Otherwise it builds a
	/// new race and saves it. Rewards are reassigned on every call, including for reused races.
	/// </summary>
	public DailyRace GenerateOrRescueDailyRace(int _index)
	{
		DailyRace daily = this.saveGame.GetDailyRace (this.SelectedCampaign.id, _index, this.dailyRacesRecycleHours);

		if(daily == null){
			// Cars come from the season after the selected one, clamped to the last season. With 3
			// seasons and season 2 selected, Clamp(3, 0, 2) gives 2.
			int seasonDailyRaces = Mathf.Clamp(this.SelectedSeasonIndex + 1, 0, SelectedCampaign.seasons.Length-1);
			daily = new DailyRace();
			daily.raceType = RaceType.Daily;
			daily.levelOrIndex = _index;
			daily.season = this.SelectedSeasonIndex;
			daily.levelName = this.GetCurrentSeason().seasonLevelName;
			daily.enemyName = Blackboard.Instance.GetComponent<CampaignManager>().GetRandomName(); 
			
			this.carBuilder.SetRaceRandomCar(seasonDailyRaces, daily, true, true, true, false);
			// The player car is set up first and its level raised by 85 before the enemy car is
			// chosen. The enemy level is derived from that raised level, for example 300 with a
			// multiplier of 1.5 gives 450.
			daily.playerLevel += 85;
			this.carBuilder.SetRaceRandomCar(seasonDailyRaces, daily, false, true, true, false);

			daily.enemyLevel = Mathf.FloorToInt(daily.playerLevel * this.dailyRaceEnemyLevelMult);
			this.saveGame.SaveDailyRace(this.SelectedCampaign.id, daily, _index);
		}


		// Counts consecutive won slots from slot 0 and stops at the first slot not yet won.
		int completedDailyRacesCounter = 0;
		for(int i = 0; i < dailyMissionsQuantity; i++){
			if(IsDailyRaceAlreadyPlayed(i)){
				completedDailyRacesCounter++;				
			}else{
				break;
			}
		}
		
		// Exactly all but one slot won from the start makes this race the special one. For
		// example, with 3 slots and slots 0 and 1 won, the counter is 2, which equals 3 - 1.
		if(completedDailyRacesCounter == (dailyMissionsQuantity-1)){
			daily.specialPrize = true;
			daily.softReward = this.dailyRaceReward;
			daily.hardReward = this.dailyRaceWinAllReward;
		}else{
			daily.softReward = this.dailyRaceReward;
		}
		return daily;
	}
	
	/// <summary>
	/// A slot counts as played only when a saved race exists for it and is marked as won.
	/// </summary>
	public bool IsDailyRaceAlreadyPlayed(int _index)
	{
		DailyRace daily = saveGame.GetDailyRace(SelectedCampaign.id, _index, dailyRacesRecycleHours);
		return daily != null && daily.alreadyWon;
	}
	
	/// <summary>
	/// Difficulty 0 is easy and 1 is normal; any other value uses the hard multiplier. The enemy
	/// level is the player's car value times that multiplier, truncated, so 1000 * 1.25 gives 1250.
	/// </summary>
	public ChallengeRace GenerateChallengeRace(int _difficulty)
	{
		ChallengeRace challenge = new ChallengeRace();
		challenge.raceType = RaceType.Challenge;
		challenge.levelOrIndex = _difficulty;
		challenge.season = this.SelectedSeasonIndex;
		challenge.levelName = this.GetCurrentSeason().seasonLevelName;
		challenge.enemyName = Blackboard.Instance.GetComponent<CampaignManager>().GetRandomName(); 
		
		float multTotal = 1;
		
		if(_difficulty == 0){
			multTotal = this.challengeEasyDifficultyMult;
		}else if(_difficulty == 1){
			multTotal = this.challengeNormalDifficultyMult;
		}else{
			multTotal = this.challengeHardDifficultyMult;
		}


		ConfigurePlayerCarFromSaveGame(challenge);


		bool bought = (_difficulty > 0) ? true : false;
		bool equipped = (_difficulty > 1) ? true : false;
		this.carBuilder.SetRaceRandomCar(this.SelectedSeasonIndex, challenge, false, bought, equipped, true);

		challenge.enemyLevel = (int)(this.saveGame.GetCarValue(null) * multTotal);
		
		challenge.softReward = GetChallengeSoftReward(_difficulty, System.Array.IndexOf(this.campaigns, this.SelectedCampaign), this.SelectedSeasonIndex);

		// This race is the special one when it would be the Nth challenge. With N = 5 and 4
		// challenges done, 5 % 5 is 0.
		if((saveGame.GetTotalChallenges(SelectedCampaign.id, this.SelectedSeasonIndex) + 1) % challengeRacesForSpecialPrize == 0){
			challenge.specialPrize = true;
			challenge.hardReward = challengeSpecialPrizeQuantity;
		}
		return challenge;
	}
	
	/// <summary>
	/// Base reward for the difficulty times the season increment, truncated, e.g. 400 * 1.5 = 600.
	/// GenerateChallengeRace passes the selected campaign's index.
	/// </summary>
	public int GetChallengeSoftReward(int _difficulty, int _campaign, int _season)
	{
		// Indexes challengeDifficultyReward directly by difficulty, and campaigns by the campaign
		// index passed in.
		float diffMult = this.challengeDifficultyReward[_difficulty];
		float challengeIncMult = this.campaigns[_campaign].seasons[_season].challengeCashPrizeIncrement;
		return (int)(diffMult * challengeIncMult);
	}
	
	/// <summary>
	/// Throws an index error when the next mission index equals the mission count.
	/// </summary>
	public SeasonMission GetNextMissionRace()
	{
		return GetCurrentSeason().missions[GetNextSeasonMissionIndex()];
	}
	
	/// <summary>
	/// Copies the authored mission into the race. The level comes from specialLevelName rather than
	/// the season level. The player's saved car is used when no car is authored; otherwise the
	/// authored car is used, with -1 skin or color replaced by that car's default.
	/// </summary>
	public SeasonMissionRace GenerateSeasonMissionRace(int _missionLevel)
	{
		SeasonMissionRace missionRace = new SeasonMissionRace();
		SeasonMission mission = GetCurrentSeason().missions[_missionLevel];
		

		missionRace.raceType = RaceType.SeasonMission;
		missionRace.levelOrIndex = _missionLevel;
		missionRace.season = this.SelectedSeasonIndex;
		
		missionRace.enemyLevel = mission.enemyLevel;
		missionRace.playerLevel = mission.playerLevel;
		missionRace.levelName = mission.specialLevelName;
		

		missionRace.missionInfo = mission;
		missionRace.softReward = mission.softReward;
		missionRace.hardReward = mission.hardReward;
		if(string.IsNullOrEmpty(mission.playerCar)){
			ConfigurePlayerCarFromSaveGame(missionRace);
		}else{
			missionRace.playerCar = mission.playerCar;

			if(mission.playerSkin != -1){
				missionRace.playerSkin = mission.playerSkin;
			}else{
				missionRace.playerSkin = this.carBuilder.GetCar(mission.playerCar).defaultSkin;
			}

			if(mission.playerColor != -1){
				missionRace.playerColor = mission.playerColor;
			}else{
				missionRace.playerColor = this.carBuilder.GetCar(mission.playerCar).defaultColor;
			}
		}

		missionRace.enemyCar = mission.enemyCar;
		missionRace.enemySkin = mission.enemySKin;
		missionRace.enemyCopilot = mission.enemyCopilot;
		missionRace.enemyColor = mission.enemyColor;
		missionRace.enemyCopilot = mission.enemyCopilot;

		return missionRace;
	}
	
	public int GetNextSeasonMissionIndex()
	{
		return saveGame.GetNextSeasonMissionLevel(SelectedCampaign.id);
	}
	
	
	/// <summary>
	/// Example: with 5 missions, a next mission index of 4 makes this true.
	/// </summary>
	public bool IsFinalMission()
	{
		int currentMission = saveGame.GetNextSeasonMissionLevel(SelectedCampaign.id);

		return currentMission == GetCurrentSeason().missions.Length-1;
	}
	
	/// <summary>
	/// For UPGRADE, conditionDetail must name a CarSpecs.SpecType, because Enum.Parse throws
	/// otherwise. The same string is the key into the saved spec levels. NONE and any other
	/// condition always pass.
	/// </summary>
	public bool PlayerMeetsRaceSpecialConditions(SeasonMission _mission)
	{
		bool meetsCondition = false;
		if(_mission.raceCondition == RaceConditions.UPGRADE){
			
			CarSpecs.SpecType type = (CarSpecs.SpecType)System.Enum.Parse(typeof(CarSpecs.SpecType), _mission.conditionDetail);
			
			int minLevelToMeetCondition =  _mission.conditonValue;
			int currentLevel = saveGame.GetSpecsLevels()[_mission.conditionDetail];
			
			meetsCondition = minLevelToMeetCondition <= currentLevel;
			
		}else if(_mission.raceCondition == RaceConditions.CAR){
			
			meetsCondition = saveGame.currentCar == _mission.conditionDetail;
			
		}else if(_mission.raceCondition == RaceConditions.TIER){
			
			meetsCondition = Blackboard.Instance.GetComponent<CarBuilder>().GetCar(saveGame.currentCar).GetTierGroup() >= _mission.conditonValue;
			
		}else{
			
			meetsCondition = true;
			
		}		
		
		return meetsCondition;
	}


	/// <summary>
	/// Copies the current car and its equipped color and skin from the save game.
	/// </summary>
	public void ConfigurePlayerCarFromSaveGame(Race _race){
		_race.playerCar = saveGame.currentCar;
		_race.playerColor = saveGame.GetEquippedColor();
		_race.playerSkin =  saveGame.GetEquippedSkin();
	}
	
	/// <summary>
	/// The integer Random.Range excludes its upper bound, so every index in the list can be chosen.
	/// </summary>
	public string GetRandomName()
	{
		return listNames[Random.Range(0, listNames.Length)];
	}
	
	/// <summary>
	/// Retrieves the boss mission of the current season.
	/// </summary>
	/// <returns>The boss mission or null if there are no seasons selected</returns>
	public SeasonMission GetSeasonBossMission()
	{
		Season currentSeason = this.GetCurrentSeason();

		if(currentSeason == null){
			return null;
		}

		return currentSeason.missions[currentSeason.missions.Length - 1];
	}
}
