/*
 * Chooses which power-ups the shop offers and runs the shop panel's opening and closing sequences.
 * Awake collects every PowerUps object in the scene and replaces that list with a short selection.
 * During the tutorial, and for one season and race, any power-up with a given name key is kept and
 * two random others are added; otherwise three random ones are kept. Initialize fills the slots
 * from this selection in order, and Close animates the slots out before hiding the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PowerUpsShop : MonoBehaviour
{
	public PowerUpItemShop[] powerUpItems;
	public UILabel mySoftCoins;
	public UILabel myHardCoins;
	public GameObject myMoney;

    private List<PowerUps> availablePowerUps = new List<PowerUps>();

    void Awake()
    {
		this.gameObject.SetActive(false);

        availablePowerUps.AddRange(FindObjectsOfType<PowerUps>());

	    // The tutorial check comes first, so the season and race case is never reached while the
	    // tutorial is running.
	    if ((int) TutorialManager.Instance.activeStage < (int) TutorialManager.Stages.ENDED)
	    {
		    HackShuffle("X Ray", ref availablePowerUps);
            return;
	    }

        if (Blackboard.campaignManager.SelectedSeasonIndex == 2 && CampaignManager.SelectedRace.levelOrIndex == 7)
        {
            HackShuffle("Armor & Damage +", ref availablePowerUps);
        }
        else
        {
            Shuffle(ref availablePowerUps);
        }
    }
    public IEnumerator Initialize()
    {
		this.gameObject.SetActive(true);
	    mySoftCoins.text = SaveGame<DRSaveGame>.LoadedSaveGame.cash.ToString();
	    myHardCoins.text = SaveGame<DRSaveGame>.LoadedSaveGame.gold.ToString();

		if(Blackboard.Instance.premiumMode)
		{
			// Hide hard coins
			myHardCoins.transform.parent.gameObject.SetActive(false);
			mySoftCoins.transform.parent.transform.localPosition = Vector3.down * 15;
			mySoftCoins.transform.parent.GetComponent<UIWidget>().width = 184;
		}

		int i = 0;
		foreach(PowerUpItemShop _powerUpItem in powerUpItems)
		{
            // Slot i takes the i-th selected power-up, so there must be no more slots than
            // selected entries.
            _powerUpItem.Initialize(availablePowerUps[i],this);
			i++;
			// WaitForSeconds counts scaled time, so scaling by timeScale keeps the gap near 0.2
			// real seconds. At a timeScale of 0.5 it waits 0.1 scaled seconds, which is 0.2 real
			// seconds.
			yield return new WaitForSeconds(0.2f * Time.timeScale);
		}
		
	}
    public IEnumerator Close(PowerUpItemShop _boughtPowerUp = null)
    {
		foreach(PowerUpItemShop _powerUpItem in powerUpItems)
		{
			// The bought slot is skipped here so it closes last, after the others.
			if(_boughtPowerUp != null && _boughtPowerUp == _powerUpItem)
			{
				continue;
			}
            float animTime = _powerUpItem.Close();
            yield return new WaitForSeconds(animTime);
		}
        if (_boughtPowerUp != null)
        {
	        float animTime = _boughtPowerUp.Close();
            yield return new WaitForSeconds(animTime);
        }
		this.gameObject.SetActive(false);
	}

	private void HackShuffle(string _powerupName, ref List<PowerUps> _list)
	{
		List<PowerUps> newList = new List<PowerUps>();
		foreach (PowerUps powerUps in _list)
		{
			if (powerUps.nameKey == _powerupName)
			{
				newList.Add(powerUps);
			}
		}
		int nrChosenPowerUps = 0;
		// Random picks that are already in newList are rejected and retried, so exactly two new
		// distinct entries are added.
		while (nrChosenPowerUps < 2)
		{
			var pickedPowerup = _list[Random.Range(0, _list.Count)];
			if (!newList.Contains(pickedPowerup))
			{
				newList.Add(pickedPowerup);
				nrChosenPowerUps++;
			}
		}


		// Because the list is passed by ref, the caller's list is replaced rather than edited.
		_list = newList;
	}

    private void Shuffle(ref List<PowerUps> _list)
    {               
        List<PowerUps> newList = new List<PowerUps>();
        int nrChosenPowerUps = 0;
        while (nrChosenPowerUps < 3)
        {
            var pickedPowerup = _list[Random.Range(0, _list.Count)];
            if (!newList.Contains(pickedPowerup))
            {
                newList.Add(pickedPowerup);
                nrChosenPowerUps++;
            }
        }

        _list = newList;
    }

}
