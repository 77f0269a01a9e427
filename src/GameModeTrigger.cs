using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Trigger volume that switches the player's or enemy's game mode on entry, optionally picking the
/// mode at random from possibleGameModes.
/// </summary>
public class GameModeTrigger : MonoBehaviour 
{
	[Tooltip("Only for curves")]
	public bool isRight;
	public GameModeTypes newMode;
	public GameModeTypes[] possibleGameModes;
	/// <summary>
	/// Shared by every trigger, so the history of random picks spans the whole track; it is cleared
	/// in Awake.
	/// </summary>
	private static List<GameModeTypes> randomGameModeTypes = new List<GameModeTypes>();
	
	//Avoid two new game modes in a row;
	private static bool nonActionModeUsed = false;
	
	/// <summary>
	/// Compared with Random.Range(0,10) using "&gt;", so values 6 to 9 pick a non combat mode: 4 in
	/// 10.
	/// </summary>
	private static readonly int NON_COMBAT_MODE_CHANCE = 5;
	
	private bool skipNextActivation = false;
	private int skipCount = 0;
	public string onlyAvailableOnPath;
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		randomGameModeTypes.Clear();
	}
	
	/// <summary>
	/// Raises the disable event.
	/// </summary>
	void OnDisable()
	{
		nonActionModeUsed = false;	
	}
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		// A trigger tied to a path stays active only in a season mission whose path matches; in
		// any other race it is disabled.
		if(onlyAvailableOnPath != null && !string.IsNullOrEmpty(onlyAvailableOnPath) 
			&& CampaignManager.SelectedRace != null && CampaignManager.SelectedRace.raceType == RaceType.SeasonMission){
			SeasonMissionRace race = CampaignManager.SelectedRace as SeasonMissionRace;
			if(race.missionInfo.pathsDefinitionId != onlyAvailableOnPath){
				gameObject.SetActive(false);
			}
		}
		else if(onlyAvailableOnPath != null && !string.IsNullOrEmpty(onlyAvailableOnPath)){
			gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Raises the trigger enter event.
	/// </summary>
	/// <param name="_collider">_collider.</param>
	void OnTriggerEnter(Collider _collider)
	{
		ColliderGetter gc = _collider.GetComponent<ColliderGetter>();
		
		if (gc!=null){ // trigger was changing the game mode twice on collisions
			FSM.FSMState actual_state = GameMode.Instance.Fsm.GetCurrentState();
			// Mode changes are ignored during bullet time and after the race ends.
			if (actual_state == GameMode.Instance.bulletTimeState || actual_state == GameMode.Instance.raceEndState) return;
		}
	
		if(skipNextActivation)
		{
			// SkipNextActivation sets skipCount to 2, so two entries are swallowed before the
			// trigger acts again.
			skipCount--;
			if(skipCount == 0)
			{
				skipNextActivation = false;
			}
			return;
		}
		
		if(gc != null && gc.root.CompareTag("Player")){
			GameMode.Instance.ChangeMode(GetNewGameMode(),isRight);
		}else if(gc != null && gc.root.CompareTag("Enemy")){
			GameMode.Instance.ChangeModeForEnemy(GetNewGameMode());
		}
	}
	
	/// <summary>
	/// Sets the random type of the game mode.
	/// </summary>
	public void SetRandomGameMode()
	{
		// Only triggers left as NONE or DEFINED_BY_SEQUENCE get a random mode; a fixed newMode is
		// kept.
		if(newMode != GameModeTypes.NONE && newMode != GameModeTypes.DEFINED_BY_SEQUENCE)
		{
			return;
		}
		if(possibleGameModes.Length == 0)
		{
			Debug.LogError("[ERROR] possibleGameModes can't be empty");
			// Fallback so Random.Range below never indexes an empty array.
			possibleGameModes = new GameModeTypes[2];
			possibleGameModes[0] = GameModeTypes.ATTACK;
			possibleGameModes[1] = GameModeTypes.DEFENSE;
		}
		if(randomGameModeTypes.Count == 0)
		{
			newMode = possibleGameModes[Random.Range(0,possibleGameModes.Length)];
		}
		else
		{
			GameModeTypes lastType = randomGameModeTypes[randomGameModeTypes.Count-1];			
			newMode = possibleGameModes[Random.Range(0,possibleGameModes.Length)];
			int validationCount = 99;
			
			//Avoiding more than one non action mode in a row
			if(Blackboard.Instance.onlyCombatInRandom)
			{
				//aux flags
				bool isChargePossible = SearchPossibleGameMode(GameModeTypes.CHARGE);
				bool isCurvePossible = SearchPossibleGameMode(GameModeTypes.CURVE);
				
				//Non action mode wasn't used in the last gameMode change
				if(!nonActionModeUsed && (isChargePossible || isCurvePossible))
				{	
					//generating value out of 10
					int nonCombatChance = Random.Range(0,10);
				
					//Non combat mode is used
					if(nonCombatChance > NON_COMBAT_MODE_CHANCE)
					{
						//Priority to charge, unless isn't available
						newMode = isChargePossible? GameModeTypes.CHARGE:GameModeTypes.CURVE;
						// After a charge or curve the next pick goes to the else branch and is
						// forced to attack or defence, so two non combat modes never follow each
						// other.
						nonActionModeUsed = true;
					}
				}
				else //Can't use non combat mode, attack or defense are options
				{	int selection = Random.Range(0,2);
					// This ignores possibleGameModes, so attack or defence can be chosen even if
					// not listed.
					newMode = selection == 0? GameModeTypes.ATTACK:GameModeTypes.DEFENSE;
					nonActionModeUsed = false;
				}
			}
			else //Avoiding repetition of the same game mode in a row
			{
				// With a single possible mode equal to the last one this can never succeed; the
				// 99-try limit stops the loop and keeps the repeat.
				while(newMode == lastType)
				{
					newMode = possibleGameModes[Random.Range(0,possibleGameModes.Length)];
					validationCount--;
					if(validationCount <= 0)
					{
						Debug.LogError("[ERROR] NOT ENOUGH GAME MODES FOR RANDOM, SELECTED: "+newMode);
						break;
					}
				}
			}
		}
		// Recorded so the next trigger can avoid repeating this mode.
		randomGameModeTypes.Add(newMode);
	}
	
	
		
	
	/// <summary>
	/// Searches the possible game mode.
	/// </summary>
	/// <returns><c>true</c>, if possible game mode was searched, <c>false</c> otherwise.</returns>
	/// <param name="_gameMode">_game mode.</param>
	private bool SearchPossibleGameMode(GameModeTypes _gameMode)
	{
		bool found = false;
		
		foreach(GameModeTypes gmType in possibleGameModes)
		{
			if(gmType == _gameMode)
			{
				found = true;
				break;
			}
		}
		
		return found;
	}
	
	/// <summary>
	/// Gets the new type of the game mode.
	/// </summary>
	/// <returns>The new type of the game mode.</returns>
	public GameModeTypes GetNewGameMode()
	{
		// NONE only logs an error; it is still returned to the caller.
		if(newMode == GameModeTypes.NONE)
		{
			Debug.LogError("[ERROR] Trigger can't have newMode = to NONE");
		}
		
		return newMode;
	}
	
	/// <summary>
	/// Skips the next activation.
	/// </summary>
	public void SkipNextActivation()
	{
		skipNextActivation = true;
		skipCount = 2;
	}
	
	/// <summary>
	/// Skips the flag.
	/// </summary>
	/// <returns><c>true</c>, if flag was skiped, <c>false</c> otherwise.</returns>
	public bool SkipFlag()
	{
		return skipNextActivation;
	}
}
