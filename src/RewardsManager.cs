/*
 * Decides whether a chest drops and which reward it holds. The chances are kept in the save game
 * so they carry over between races. A failed chest roll raises the drop chance up to a maximum,
 * and a success resets it to the base chance. Item weights live in rewardChances, a list kept
 * parallel to chestRewards by index. After each pick, the picked item's weight is reset and the
 * others grow, or during the early tutorial they are reset as well. FillChestRewardChances appends
 * initial weights for new rewards so the two lists stay aligned.
 */
using UnityEngine;
using System.Collections.Generic;


public class RewardsManager : MonoBehaviour {

	public List<DailyReward> rewards;

	public List<ChestReward> chestRewards;

	public ChestReward RandomChest()
	{
        // Example: with chestChance 30, a roll of 20 gives -10 and a chest drops. A roll of 50
        // gives 20, so no chest drops and the chance grows by the increment, clamped between the
        // base and maximum chances.
        int chanceToGetChest = Random.Range(0, 100) - SaveGame<DRSaveGame>.LoadedSaveGame.chestChance;

        if(chanceToGetChest <= 0)
        {
            SaveGame<DRSaveGame>.LoadedSaveGame.chestChance = GameInitializer.Instance.GetActiveData().ChestBaseChance;
            return RandomItem();
        }

        SaveGame<DRSaveGame>.LoadedSaveGame.chestChance = Mathf.Clamp(SaveGame<DRSaveGame>.LoadedSaveGame.chestChance +
                                                                        GameInitializer.Instance.GetActiveData().ChestIncrementChance,
                                                                        GameInitializer.Instance.GetActiveData().ChestBaseChance,
                                                                        GameInitializer.Instance.GetActiveData().ChestMaxChance);
        //returns null: you didn't get a chest
        return null;
    }

	public ChestReward RandomItem()
	{
		ChestReward item = OpenChestRandom();

		List<int> rewardChances = SaveGame<DRSaveGame>.LoadedSaveGame.rewardChances;

        for(int i = 0; i < chestRewards.Count; i++)
        {
            if(item != chestRewards[i])
            {
                // Up to and including this tutorial stage, items that were not picked are reset to
                // their base chance instead of growing.
                if(TutorialManager.Instance.activeStage <= STAGE_ID.SEASON_FIRST_SEASON_MISSION_2)
                {
                    SaveGame<DRSaveGame>.LoadedSaveGame.rewardChances[i] = chestRewards[i].baseChance;
                }
                else
                {
                    SaveGame<DRSaveGame>.LoadedSaveGame.rewardChances[i] += chestRewards[i].increment;
                }                
            }
            else
            {
                SaveGame<DRSaveGame>.LoadedSaveGame.rewardChances[i] = chestRewards[i].baseChance;
            }
        }
        

		return item;
	}
	
	private ChestReward OpenChestRandom()
	{
		List<int> rewardChances = SaveGame<DRSaveGame>.LoadedSaveGame.rewardChances;

		int totalRewardChance = 0;
		foreach(int chance in rewardChances)
		{
			totalRewardChance += chance;
		}
		
		// Weighted pick. With weights 10 and 30 (total 40), a roll of 5 goes to 5 - 10 = -5 and
		// picks the first reward. A roll of 25 goes to 15 and then -15, and picks the second.
		int randomReward = Random.Range(0, totalRewardChance);



		for(int i = 0; i < rewardChances.Count; i++)
		{
			randomReward -= rewardChances[i];
			
			if(randomReward <= 0){
				return chestRewards[i];
			}
		}
		
		// Reached only when rewardChances is empty, because subtracting the full total from a roll
		// below it always ends at or below zero.
		return null;
	}
	
	public void GameVarsOverride(List<ChestReward> _rew)
	{
		chestRewards = _rew;
		FillChestRewardChances();
	}
	
	public void FillChestRewardChances()
	{
		foreach(ChestReward reward in chestRewards)
		{
			// Adds a weight only for reward positions beyond the saved list, so weights that are
			// already saved are kept.
			if(chestRewards.IndexOf(reward) >= SaveGame<DRSaveGame>.LoadedSaveGame.rewardChances.Count)
			{
				SaveGame<DRSaveGame>.LoadedSaveGame.rewardChances.Add(reward.initialChance);
			}
		}
	}
	
	/// <summary>
	/// When keys repeat, the last match is returned. Null is returned when there is no match.
	/// </summary>
	private ChestReward GetChestReward(string _key)
	{
		ChestReward response = null;
		foreach(ChestReward reward in chestRewards)
		{
			if(reward.key == _key)
				response = reward;
		}
		
		return response;
	}
	
	private DailyReward GetDailyReward(string _key)
	{
		DailyReward response = null;
		foreach(DailyReward reward in rewards)
		{
			if(reward.key == _key)
				response = reward;
		}
		
		return response;
	}


}
