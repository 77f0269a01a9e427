/*
 * Slides a racer's info card in from one side and back out to it: the player name, car name, level
 * and skull. The object starts hidden. Launch fills the labels from the save game or the selected
 * race, then plays the entry tweens. Hide plays the exit tweens, and the last of them hides the
 * object again. Each set of tweens is built on its first use and kept alive, so later calls only
 * restart it.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class CarPresentation : MonoBehaviour
{
	public UILabel playerName;
	public UILabel carName;
	public UILabel levelName;
	
	public Transform skull;

	/// <summary>
	/// Offset in local units, along animationDir, from which the elements enter and toward which
	/// they leave.
	/// </summary>
	private float tweenDistance = 500;

	private Tweener tweener1;
	private Tweener tweener2;
	private Tweener tweener3;
	private Tweener tweener4;
	
	/// <summary>
	/// Exit tweens are created by the first Hide call; Launch rewinds them before replaying the
	/// entry tweens.
	/// </summary>
	private Tweener tweener1Hide;
	private Tweener tweener2Hide;
	private Tweener tweener3Hide;
	private Tweener tweener4Hide;

	/// <summary>
	/// Read only in Awake, so changing it afterwards does not change the slide direction.
	/// </summary>
	public bool leftAnimation = false;
	
	private Vector3 animationDir;

	void Awake()
	{
		gameObject.SetActive(false);

		if(leftAnimation)
			animationDir = Vector3.left;
		else
			animationDir = Vector3.right;
	}

	public void Launch(bool _isPlayer)
	{
		gameObject.SetActive(true);
	
		string name = string.Empty;
		// The player's card uses the saved name. Otherwise a season mission uses its boss name and
		// other races use the enemy name. With no selected race, an opponent's name stays empty.
		if(_isPlayer)
		{
			name = SaveGame<DRSaveGame>.LoadedSaveGame.GetMyName();
		}
		else if(CampaignManager.SelectedRace != null && CampaignManager.SelectedRace.raceType == RaceType.SeasonMission)
		{
			name = (CampaignManager.SelectedRace as SeasonMissionRace).missionInfo.bossName;
		}
		else if(CampaignManager.SelectedRace != null && CampaignManager.SelectedRace.raceType != RaceType.SeasonMission)
		{
			name = CampaignManager.SelectedRace.enemyName;
		}
		
		playerName.text = name;

		// Car Name
		if(CampaignManager.SelectedRace != null)
		{
			if(_isPlayer)
			{
				carName.text = Blackboard.carBuilder.GetDisplayNameByUniqueName(CampaignManager.SelectedRace.playerCar);
				levelName.text = CampaignManager.SelectedRace.playerLevel.ToString();
			}
			else
			{
				carName.text = Blackboard.carBuilder.GetDisplayNameByUniqueName(CampaignManager.SelectedRace.enemyCar);
				levelName.text = CampaignManager.SelectedRace.enemyLevel.ToString();
			}
		}
		else
		{
			Debug.LogWarning("No SelectedRace found");
		}

		// Relative From tweens start each element animationDir*500 away from its current position
		// and end at that position. Delays of 0.15 s and 0.25 s stagger the car name, level and
		// skull. Turning off autoKillOnComplete keeps the tweens alive for Restart.
		if(tweener1 == null)
		{
			tweener1 = HOTween.From(playerName.transform,    0.5f, new TweenParms().Prop("localPosition", animationDir*tweenDistance, true).Ease(EaseType.EaseOutCirc));
			tweener2 = HOTween.From(carName.transform,  0.5f, new TweenParms().Prop("localPosition", animationDir*tweenDistance, true).Ease(EaseType.EaseOutCirc).Delay(0.15f));
			tweener3 = HOTween.From(levelName.transform,   0.5f, new TweenParms().Prop("localPosition", animationDir*tweenDistance, true).Ease(EaseType.EaseOutCirc).Delay(0.25f));
			tweener4 = HOTween.From(skull,  0.5f, new TweenParms().Prop("localPosition", animationDir*tweenDistance, true).Ease(EaseType.EaseOutCirc).Delay(0.25f));

			tweener1.autoKillOnComplete = false;
			tweener2.autoKillOnComplete = false;
			tweener3.autoKillOnComplete = false;
			tweener4.autoKillOnComplete = false;
			

		}
		else
		{
			// Rewind hide tweeners
			if(tweener1Hide != null)
			{
				// Rewinding returns the elements to the points where the exit tweens began before
				// the entry tweens replay.
				tweener1Hide.Rewind();
				tweener2Hide.Rewind();
				tweener3Hide.Rewind();
				tweener4Hide.Rewind();
			}
			// Play enter tweners
			tweener1.Restart();
			tweener2.Restart();
			tweener3.Restart();
			tweener4.Restart();
		}

	}

	public void Hide()
	{
		if(tweener1Hide == null)
		{
			// Relative To tweens move each element animationDir*500 from where it sits, with no
			// delay. Only the skull's tween deactivates the object on completion, so the card
			// stays visible until that 0.5 s tween ends.
			tweener1Hide = HOTween.To(playerName.transform,    0.5f, new TweenParms().Prop("localPosition", animationDir*tweenDistance, true).Ease(EaseType.EaseInCirc));
			tweener2Hide = HOTween.To(carName.transform,  0.5f, new TweenParms().Prop("localPosition", animationDir*tweenDistance, true).Ease(EaseType.EaseInCirc));
			tweener3Hide = HOTween.To(levelName.transform,   0.5f, new TweenParms().Prop("localPosition", animationDir*tweenDistance, true).Ease(EaseType.EaseInCirc));
			tweener4Hide = HOTween.To(skull,  0.5f, new TweenParms().Prop("localPosition", animationDir*tweenDistance, true).Ease(EaseType.EaseInCirc).OnComplete(()=>{ gameObject.SetActive(false); }));

			tweener1Hide.autoKillOnComplete = false;
			tweener2Hide.autoKillOnComplete = false;
			tweener3Hide.autoKillOnComplete = false;
			tweener4Hide.autoKillOnComplete = false;
		}
		else
		{
			tweener1Hide.Restart();
			tweener2Hide.Restart();
			tweener3Hide.Restart();
			tweener4Hide.Restart();
		}
	}
}
