/*
 * An immediate-mode debug screen for the campaign flow. It picks a campaign and season, offers
 * ladder, daily, challenge and season mission races, shows the selected race's cars and levels,
 * and either loads a scene or starts a dialog. Awake initializes the Blackboard, takes its
 * CampaignManager and subscribes to DialogManager events. Those events fill two sentence slots
 * that OnGUI prints under the menus. The race details block reads the static
 * CampaignManager.SelectedRace rather than any local state.
 */
using UnityEngine;

public class CampaignAndRaceTest : MonoBehaviour {

	private CampaignManager campaignManager;
	/// <summary>
	/// When cleared, Play Race calls EndRace with true and 1 and reloads this scene instead of
	/// loading the race level.
	/// </summary>
	private bool launchGame = true;

	/// <summary>
	/// Slot 1 follows the first speaker of a dialog, and slot 2 holds the latest line from any
	/// other character.
	/// </summary>
	private DialogManager.Sentence latestSentence1;
	private DialogManager.Sentence latestSentence2;

	void Awake(){
		Blackboard.Instance.Initialize();
		campaignManager = Blackboard.Instance.GetComponent<CampaignManager> ();

		DialogManager.Instance.OnDialogCompleted += HandleOnDialogCompleted;
		DialogManager.Instance.OnDialogProgresses += HandleOnDialogProgresses;

		//check if a season mission dialog has to be displayed at start
		if (CampaignManager.LatestPlayedRace != null && CampaignManager.LatestPlayedRace.raceType == RaceType.SeasonMission
			&& CampaignManager.LatestWonRace == CampaignManager.LatestPlayedRace){

			// This cast holds because raceType was checked as SeasonMission above. The
			// post-mission dialog starts only when its id is non-empty.
			SeasonMissionRace _sMissionRace = (SeasonMissionRace) CampaignManager.LatestPlayedRace;
			if (!string.IsNullOrEmpty(_sMissionRace.missionInfo.postMissionDialog)){
				DialogManager.Instance.StartDialogIfFirstTime(_sMissionRace.missionInfo.postMissionDialog);
			}
		}
	}

	/// <summary>
	/// Clearing both slots hides the dialog block in OnGUI, which draws only while latestSentence1
	/// is set.
	/// </summary>
	private void HandleOnDialogCompleted (DialogManager.Dialog _dialog)
	{
		latestSentence1 = null;
		latestSentence2 = null;
	}

	private void HandleOnDialogProgresses (DialogManager.Dialog _dialog, DialogManager.Sentence _sentence)
	{
		// After a completion slot 1 is null, so the first line lands there. Later lines by that
		// character replace it, and any other character's line goes to slot 2. For example, A, B,
		// A, C leaves the second A line in slot 1 and C in slot 2.
		if (latestSentence1 == null || (latestSentence1 != null && _sentence.character == latestSentence1.character)){
			latestSentence1 = _sentence;
		}else if(latestSentence1 != null && _sentence.character != latestSentence1.character){
			latestSentence2 = _sentence;
		}
	}

	void OnGUI(){
		DRSaveGame _save = SaveGame<DRSaveGame>.LoadedSaveGame;

		// With no campaign selected, only the first campaign can be picked, so campaigns needs at
		// least one entry.
		if (campaignManager.SelectedCampaign == null){
			string _campaignFirstId = campaignManager.campaigns[0].id;
			if (GUILayout.Button("Select Campaign: " + _campaignFirstId)){
				campaignManager.SelectCampaign(campaignManager.campaigns[0]);
			}
		}else{
			GUILayout.Label ("Selected Campaign: " + campaignManager.SelectedCampaign.id);

			for (int i = 0; i < campaignManager.SelectedCampaign.seasons.Length; i++){
				// Unavailable seasons are drawn disabled. GUI.enabled is reset after the loop so
				// later controls stay clickable.
				bool _seasonAvailable = campaignManager.IsSeasonAvailable(i);

				if (_seasonAvailable){
					GUI.enabled = true;
				}else{
					GUI.enabled = false;
				}
				if (GUILayout.Button("Season: " + i)){
					// A save with no current car gets the Blackboard default car bought and
					// equipped before the season is selected.
					if (string.IsNullOrEmpty(_save.currentCar)){
						_save.BuyCar(Blackboard.Instance.defaultCar);
						_save.EquipCar(Blackboard.Instance.defaultCar);
					}
					campaignManager.SelectSeason(i);
				}
			}
			GUI.enabled = true;

			//currently selected season
			GUILayout.Label ("Selected Season: " + campaignManager.SelectedSeasonIndex);

			//LADER
			GUILayout.Label ("LADER RACES");

			// Ladder buttons below the current level are green and disabled, the current one is
			// white and clickable, and higher ones are red and disabled. At level 2 of 5, buttons
			// 0 and 1 are green, 2 is white, and 3 and 4 are red.
			int _currentLaderLevel = campaignManager.GetCurrentLaderLevel();
			if (campaignManager.AreAllLaderCompletedForCurrentSeason()){
				GUILayout.Label ("ALL COMPLETED");
			}
			GUILayout.BeginHorizontal();
			for (int i = 0; i < campaignManager.GetCurrentSeason().maxLaderRaces; i++){
				if (_currentLaderLevel == i){
					GUI.enabled = true;
					GUI.backgroundColor = Color.white;
				}else if (i < _currentLaderLevel){
					GUI.enabled = false;
					GUI.backgroundColor = Color.green;
				}else if (i > _currentLaderLevel){
					GUI.enabled = false;
					GUI.backgroundColor = Color.red;
				}

				if (GUILayout.Button ("Lader: " + i)){
					campaignManager.GetRace (RaceType.Lader, i);
				}
			}
			GUILayout.EndHorizontal ();
			GUI.backgroundColor = Color.white;
			GUI.enabled = true;

			GUILayout.BeginHorizontal();
			// Daily races already played are green and disabled. The rest stay white and
			// clickable.
			for (int i = 0; i < campaignManager.dailyMissionsQuantity; i++){
				if (campaignManager.IsDailyRaceAlreadyPlayed(i)){
					GUI.enabled = false;
					GUI.backgroundColor = Color.green;
				}else{
					GUI.enabled = true;
					GUI.backgroundColor = Color.white;
				}
				if (GUILayout.Button ("Daily: " + i)){
					campaignManager.GetRace (RaceType.Daily, i);
				}
			}
			GUI.enabled = true;
			GUI.backgroundColor = Color.white;
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			// EASY, NORMAL and HARD map to challenge indices 0, 1 and 2.
			if (GUILayout.Button ("Challenge: " + Difficulty.EASY)){
				campaignManager.GetRace (RaceType.Challenge, 0);
			}
			if (GUILayout.Button ("Challenge: " + Difficulty.NORMAL)){
				campaignManager.GetRace (RaceType.Challenge, 1);
			}
			if (GUILayout.Button ("Challenge: " + Difficulty.HARD)){
				campaignManager.GetRace (RaceType.Challenge, 2);
			}
			GUILayout.EndHorizontal();

			//HISTORY MISSIONS
			GUILayout.Label ("HISTORY MISSIONS");

			GUILayout.BeginHorizontal();
			int _nextSeasonMission = campaignManager.GetNextSeasonMissionIndex();
			CampaignManager.SeasonMission _sMission = campaignManager.GetCurrentSeason().missions[_nextSeasonMission];
			if (!campaignManager.IsSeasonCompleted(campaignManager.SelectedSeasonIndex)){
				// The final mission's button is tinted red, and the others are white.
				if (campaignManager.IsFinalMission()){
					GUI.backgroundColor = Color.red;
				}else{
					GUI.backgroundColor = Color.white;
				}
				if (GUILayout.Button ("Mission: " + _sMission.bossName)){
					campaignManager.GetRace (RaceType.SeasonMission, _nextSeasonMission);
				}
			}else{
				GUILayout.Label ("ALL MISSIONS COMPLETED");
			}
			GUILayout.EndHorizontal();
			GUI.backgroundColor = Color.white;
		}


		if (CampaignManager.SelectedRace != null){
			GUILayout.BeginHorizontal();
			GUILayout.Label ("Race Type: " + CampaignManager.SelectedRace.raceType.ToString());

			int _playerLevel = CampaignManager.SelectedRace.playerLevel;
			// A race player level of -1 means the level shown is the current car's value from the
			// save.
			if (_playerLevel == -1){
				_playerLevel = _save.GetCarValue();
			}
			GUILayout.Label ("Player Level: " + _playerLevel);
			GUILayout.Label ("Race Level: " + CampaignManager.SelectedRace.enemyLevel);
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.BeginVertical();
			DrawCarLabels (CampaignManager.SelectedRace, true);
			GUILayout.EndVertical();
			GUILayout.BeginVertical();
			DrawCarLabels (CampaignManager.SelectedRace, false);
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			launchGame = (GUILayout.Toggle (launchGame, "Launch Game"));

			// Play controls are not drawn while a dialog is active.
			if (!DialogManager.Instance.IsDialogActive()){
				// This stays true except for season missions whose race condition is not NONE and
				// which the player does not meet.
				bool _canPlay = true;

				//if is a season race ...
				if (CampaignManager.SelectedRace.raceType == RaceType.SeasonMission){
					SeasonMissionRace _sRace = (SeasonMissionRace) CampaignManager.SelectedRace;
					//if it has a race condition ...
					if (_sRace.missionInfo.raceCondition != CampaignManager.RaceConditions.NONE){
						//check conditions
						_canPlay = campaignManager.PlayerMeetsRaceSpecialConditions(_sRace.missionInfo);
					}
				}

				if (_canPlay){
					GUI.enabled = true;
				}else{
					GUI.enabled = false;
					// This cast holds because _canPlay is false only after the SeasonMission
					// branch above.
					SeasonMissionRace _sRace = (SeasonMissionRace) CampaignManager.SelectedRace;
					GUIStyle _style = new GUIStyle("label");
					_style.normal.textColor = Color.red;

					GUILayout.Label ("Special condition: " + _sRace.missionInfo.raceCondition + " " 
					                 + _sRace.missionInfo.conditionDetail + " " + _sRace.missionInfo.conditonValue, _style);
				}

				if (GUILayout.Button ("Play Race")){
					//Check dialogs for Season Race
					bool _mustPlayPreIntroDialog = false;
					if (CampaignManager.SelectedRace.raceType == RaceType.SeasonMission){
						SeasonMissionRace _sRace = (SeasonMissionRace) CampaignManager.SelectedRace;
						// When this returns true, no scene is loaded on this click.
						_mustPlayPreIntroDialog = DialogManager.Instance.StartDialogIfFirstTime(_sRace.missionInfo.preMissionDialog);
					}

					//Load dialog or game scene
					if (!_mustPlayPreIntroDialog){
						// Without launching, the race is ended in place and this scene reloads.
						// Otherwise the race's own level loads, falling back to the season level
						// when the race's level name is empty.
						if (!launchGame){
							campaignManager.EndRace(CampaignManager.SelectedRace, true, 1f);
							SceneLoader.LoadScene(Application.loadedLevelName);
						}else{
							//take the map of the race or from the season
							string _lvlToLoad = CampaignManager.SelectedRace.levelName;
							
							if (string.IsNullOrEmpty(_lvlToLoad)) _lvlToLoad = campaignManager.GetCurrentSeason().seasonLevelName;
							SceneLoader.LoadScene(_lvlToLoad);
						}	
					}
				}
				GUI.enabled = true;
			}
			GUILayout.EndHorizontal();
		}

		//Dialogs text
		GUILayout.BeginHorizontal();
		if (latestSentence1 != null){
			GUILayout.Label ("Dialog: " + DialogManager.Instance.ActiveDialog.dialogId);
			string _str = string.Format ("Character: {0} '{1}'", latestSentence1.character, latestSentence1.localizationKey); 
			GUILayout.Label (_str);

			// OnGUI runs several times per frame while GetMouseButtonDown stays true for the whole
			// frame. Checking for Repaint advances the dialog only once per click.
			if (Input.GetMouseButtonDown (0) && Event.current.type == EventType.Repaint){
				DialogManager.Instance.AdvanceDialogManually();
			}
		}
		if (latestSentence2 != null){
			string _str = string.Format ("Character: {0} '{1}'", latestSentence2.character, latestSentence2.localizationKey); 
			GUILayout.Label (_str);
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Fills one column with car, skin and color labels, for the player side when _player is true
	/// and for the enemy side otherwise.
	/// </summary>
	private void DrawCarLabels(Race _race, bool _player){
		if (_player){
			GUILayout.Label ("Player");
			GUILayout.Label ("Car: " + _race.playerCar);
			GUILayout.Label ("Skin: " + _race.playerSkin);
			GUILayout.Label ("Color: " + _race.playerColor);
		}else{
			GUILayout.Label ("Enemy");
			GUILayout.Label ("Car: " + _race.enemyCar);
			GUILayout.Label ("Skin: " + _race.enemySkin);
			GUILayout.Label ("Color: " + _race.enemyColor);
		}
	}
}
