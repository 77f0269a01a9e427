/*
 * Runs the daily reward sequence kept in RewardsManager. CheckAvailability loads the save game and
 * decides whether a reward is due. Open fills the yesterday, today and tomorrow slots around
 * nextDailyRewardIndex. Close grants today's reward and advances both the index and the date.
 * CheckAvailability must run before Open, because it sets saveGame and runs the base Start, which
 * deactivates the window.
 */
using UnityEngine;
using System;

public class DailyRewardPopup : DRWindow 
{
	const string YESTERDAY_KEY = "_YESTERDAY";
	const string TODAY_KEY = "_TODAY";
	const string TOMORROW_KEY = "_TOMORROW";
	
	RewardsManager manager;

	[SerializeField]
	AudioClip giftClip;
	[SerializeField]
	RewardObject yesterday;
	[SerializeField]
	RewardObject today;
	[SerializeField]
	RewardObject tomorrow;

	DRSaveGame saveGame;
	[SerializeField]
	GameObject thanksBtn;
	string rewardStr;
	int rewardAmount;
	
	
	protected override void Start()
	{				
		manager = Blackboard.Instance.GetComponent<RewardsManager>();		
		                         
	}

	public bool CheckAvailability()
	{
		// The Start override does not call the base Start, so it is called here to mark the window
		// ready and hide it.
		base.Start();
		saveGame = SaveGame<DRSaveGame>.LoadedSaveGame;
		DateTime rewardDate;
		if(!DateTime.TryParse(saveGame.nextDailyRewardDate, out rewardDate)) {
			Debug.LogError("Bad date format for date: " + saveGame.nextDailyRewardDate);
			return false;
		}
		
		DateTime now = DateTime.UtcNow;
		// A reward is due when the UTC year or the day of the year is later than the stored date,
		// or when the forced flag is set. For example, a date stored on 3 January and checked on 4
		// January gives true.
		bool isNewDay = (now.Year > rewardDate.Year || now.DayOfYear > rewardDate.DayOfYear || Blackboard.Instance.forceDailyReward);
		
		// The check fails once the index has passed the last entry, for example an index of 7 with
		// 7 rewards.
		return isNewDay && saveGame.nextDailyRewardIndex < manager.rewards.Count;	
	}

	public override void Open()
	{
		base.Open();

		SoundManager.Instance.PlaySound(giftClip);		

		UIEventListener.Get(thanksBtn).onClick += Close;

		if(saveGame.nextDailyRewardIndex > 0) {
			yesterday.gameObject.SetActive(true);	
			FillDailyRewardObject(yesterday, saveGame.nextDailyRewardIndex - 1);
		} else {
			yesterday.gameObject.SetActive(false);
		}
		
		FillDailyRewardObject(today, saveGame.nextDailyRewardIndex);
		
		// The tomorrow slot shows only while the next index is in range: with 7 rewards and an
		// index of 6 it is hidden.
		if(saveGame.nextDailyRewardIndex < manager.rewards.Count - 1) {			
			tomorrow.gameObject.SetActive(true);
			FillDailyRewardObject(tomorrow, saveGame.nextDailyRewardIndex + 1);
		} else {			
			tomorrow.gameObject.SetActive(false);
		}
	}
	
	public override void Close(bool _withAnimation)
	{		
		base.Close(_withAnimation);
		
		UIEventListener.Get(thanksBtn).onClick -= Close;

		// The key that FillDailyRewardObject recorded for today picks the grant. Coins and gold
		// both go to ModifyMoney, and the bool tells them apart. An unknown key grants nothing,
		// but the index and date still advance.
		bool isCoins = rewardStr == "_rewardCoins";
		bool isGold = rewardStr == "_rewardGold";
		if(isCoins || isGold) {
			Blackboard.Instance.ModifyMoney(rewardAmount, isCoins);
		} else if (rewardStr == "_rewardExperience") {
			saveGame.AddExp(rewardAmount);
		} else if (rewardStr == "_rewardColor") {
			saveGame.freeColors += 1;
		} else if (rewardStr == "_rewardSkin") {
			saveGame.freeSkins += 1;
		} else if (rewardStr == "_rewardCar") {
			saveGame.freeCars += 1;
		} else if (rewardStr == "_rewardCopilot") {
			saveGame.freeCopilots += 1;
		} else if (rewardStr == "_rewardUpgrade") {
			saveGame.freeUpgrades += 1;
		} else if (rewardStr == "_rewardPowerUp") {
			saveGame.freePowerUps += 1;
		}
				
		saveGame.nextDailyRewardIndex++;
		// The date is stored as text, and CheckAvailability parses it back with TryParse.
		saveGame.nextDailyRewardDate = DateTime.UtcNow.ToString();
	}

	void FillDailyRewardObject(RewardObject _object, int _index)
	{
		DailyReward reward = manager.rewards[_index];
		bool isCoins = reward.key == "_rewardCoins";
		// Only the slot for the current index records the key and amount that Close grants.
		if(_index == saveGame.nextDailyRewardIndex) {
			rewardStr = reward.key;
			rewardAmount = reward.amount;			
		}
		
		_object.Setup(reward.sprite,Localization.Get(reward.key),isCoins,reward.amount);
	}
}
