/*
 * Shows a pulsing label when the player's current secondary weapon has finished reloading. After
 * SceneInitializer's event it stores the label colours and listens for game-mode state changes.
 * Each change picks the vehicle's secondary weapon in ATTACK or the copilot's in DEFENSE. It then
 * shows the label at once or schedules HandleOnReloaded for when the reload ends. A new reload
 * hides the label and schedules the next reveal.
 */
using UnityEngine;
using Holoville.HOTween;

public class SecondaryWeaponAvailableUI : MonoBehaviour {

	public UILabel availableLabel;
	
	Color originalColor;
	Color targetColor;
	
	Tweener tweener;
	
	Weapon secondaryWeapon;
	
	void Awake()
	{
		SceneInitializer init = FindObjectOfType<SceneInitializer>();
		init.OnInitialize += HandleOnInitialize;
		availableLabel.gameObject.SetActive(false);
	}
	
	void HandleOnInitialize ()
	{
		originalColor = availableLabel.color;
		targetColor = originalColor;
		// The pulse fades between the label's own colour and that colour at alpha 0.3.
		targetColor.a = 0.3f;
		
		GameMode.Instance.Fsm.OnStateChange += HandleOnStateChange;
	}
	
	void HandleOnStateChange (FSM.FSMState _oldState, FSM.FSMState _newState)
	{
		if ( GameMode.Instance.GetCurrentGameMode() == GameModeTypes.ATTACK )
		{
			secondaryWeapon = GameMode.Instance.PlayerVehicle.Weapons.SecondaryWeapons[0];
		}
		else if ( GameMode.Instance.GetCurrentGameMode() == GameModeTypes.DEFENSE )
		{
			// In DEFENSE with no copilot, secondaryWeapon keeps whatever it held before.
			if ( GameMode.Instance.PlayerVehicle.Copilot != null )
			{
				secondaryWeapon = GameMode.Instance.PlayerVehicle.Copilot.weaponCollection.SecondaryWeapons[0];
			}
		}
		else
		{
			secondaryWeapon = null;
		}
				
		// Cancel any pending reveal left from the previous state or weapon.
		CancelInvoke("HandleOnReloaded");
		
		if ( secondaryWeapon != null )
		{
			// Removing before adding keeps a single subscription when the same weapon is picked
			// again on later state changes.
			secondaryWeapon.OnReloading -= HandleOnReloading;
			secondaryWeapon.OnReloading += HandleOnReloading;
			
			if ( secondaryWeapon.IsReloading() )
			{
				// The remaining reload time is (1 − progress) × reloadTime. For example, progress
				// 0.25 with reloadTime 4 shows the label after 3 seconds.
				Invoke("HandleOnReloaded", ((1f - secondaryWeapon.GetReloadProgress())*secondaryWeapon.reloadTime) );
			}
			else
			{
				HandleOnReloaded();
			}
		}
	}
	
	void HandleOnReloading (float _reloadTime)
	{
		availableLabel.gameObject.SetActive(false);
		
		if ( secondaryWeapon != null && secondaryWeapon.IsReloading() )
		{
			Invoke("HandleOnReloaded", ((1f - secondaryWeapon.GetReloadProgress())*secondaryWeapon.reloadTime) );
		}
	}
	
	void HandleOnReloaded ()
	{
		if ( TutorialManager.Instance.activeStage > TutorialStage.bomberMissileTutorial1 )
		{
			availableLabel.gameObject.SetActive(true);
			if ( tweener == null )
			{
				tweener = HOTween.To( availableLabel, 0.25f, new TweenParms()
	                     .Prop("color", targetColor)
	                     .Loops (-1, LoopType.Yoyo) );
				tweener.autoKillOnComplete = false;
			}
		}
	}
}
