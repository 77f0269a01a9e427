/*
 * Shows a chest reward and grants it when the window closes. ShowPopup reads the reward at the
 * given index from the rewards manager, records its key and amount, fills the reward display and
 * opens the window. Close applies the reward to the loaded save according to the key and then
 * closes. The save game is cached in ShowPopup, so Close relies on ShowPopup having run first.
 */
using UnityEngine;

public class ChestRewardPopup : DRWindow
{
    private RewardsManager manager;
    [SerializeField] private RewardObject reward;
    [SerializeField] private GameObject thanksBtn;
    private DRSaveGame saveGame;
    private string rewardStr;
    private int rewardAmount;

    public void ShowPopup(int _index)
    {
        FillDailyRewardObject(reward, _index);
        Open();
        saveGame = SaveGame<DRSaveGame>.LoadedSaveGame;
        // The handler is removed at the start of Close, so calling ShowPopup again does not stack
        // listeners.
        UIEventListener.Get(thanksBtn).onClick += Close;
    }

    public override void Close(bool _withAnimation)
    {
        UIEventListener.Get(thanksBtn).onClick -= Close;

        // Coins go to cash and gold to the other currency, both through ModifyMoney with no
        // discount, and experience adds rewardAmount. Each remaining key adds exactly one free
        // item whatever the amount, and an unmatched key grants nothing.
        var isCash = rewardStr == "_rewardCoins";

        if (isCash || rewardStr == "_rewardGold")
        {
            Blackboard.Instance.ModifyMoney(rewardAmount, isCash, 0);
        }
        else if (rewardStr == "_rewardExperience")
        {
            saveGame.AddExp(rewardAmount);
        }
        else if (rewardStr == "_rewardColor")
        {
            saveGame.freeColors++;
        }
        else if (rewardStr == "_rewardSkin")
        {
            saveGame.freeSkins++;
        }
        else if (rewardStr == "_rewardCar")
        {
            saveGame.freeCars++;
        }
        else if (rewardStr == "_rewardCopilot")
        {
            saveGame.freeCopilots++;
        }
        else if (rewardStr == "_rewardUpgrade")
        {
            saveGame.freeUpgrades++;
        }
        else if (rewardStr == "_rewardPowerUp")
        {
            saveGame.freePowerUps++;
        }

        base.Close(_withAnimation);
    }

    private void FillDailyRewardObject(RewardObject _object, int _index)
    {
        var reward = Blackboard.rewardManager.chestRewards[_index];
        var isCash = reward.key == "_rewardCoins";
        rewardStr = reward.key;
        rewardAmount = reward.amount;
        _object.Setup(reward.sprite, Localization.Get(reward.key), isCash, reward.amount);
    }
}
