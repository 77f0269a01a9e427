/*
 * Multiplies the magazine capacity of the player's main weapons and the copilot's first main
 * weapon while the power-up runs, with a pulsing screen effect through the
 * ScreenResolutionChanger's render material. Initialize saves the original capacities. ToggleOn
 * scales the weapons, calls ReloadCompleted on each and swaps the material, and ToggleOff writes
 * the saved capacities and material back.
 */
using UnityEngine;
using System.Collections.Generic;
using IxvoZo;

public class PowerUpExtraAmmo : PowerUps {

	public Material onScreenEffectMaterial;
	private Material originalMaterial;
	private ScreenResolutionChanger screenResolutionChanger;
	
	public float magazineCapacityModifier = 2.0f;
	public float intensityTarget = 0.5f;
	
	private List<int> originalMagazineCapacity = new List<int>();
	private int originalCopilotMagazineCapacity;
	
	private float currentIntensity;
	
	private float originalIntensityTarget;
	
	protected override void Initialize ()
	{
		//INTERFACE EFFECT
		screenResolutionChanger = (ScreenResolutionChanger) FindObjectOfType(typeof(ScreenResolutionChanger));
		if (screenResolutionChanger==null)
		{
			Debug.LogError("[ERROR] The ScreenResolution changer object is disabled or not in the scene");
		}
		else
		{
			originalMaterial = screenResolutionChanger.renderMaterial;
			onScreenEffectMaterial.mainTexture = originalMaterial.mainTexture;
		}		

		//AMMO EFFECT
		foreach(Weapon weapon in GameMode.Instance.PlayerVehicle.Weapons.MainWeapons)
		{
			originalMagazineCapacity.Add(weapon.magazineCapacity);
		}
		
		originalCopilotMagazineCapacity = GameMode.Instance.PlayerVehicle.Copilot.weaponCollection.MainWeapons[0].magazineCapacity;
		
		originalIntensityTarget = intensityTarget;
	}

	protected override void Update()
	{
		base.Update();
		// The target swings 0.2 either side of its starting value, so between 0.3 and 0.7 with the
		// default 0.5, one cycle every 2π seconds of level time.
		intensityTarget = originalIntensityTarget + (0.2f * Mathf.Cos(Time.timeSinceLevelLoad));
		// MoveTowardsAngle treats the values as degrees; for values this small it acts like
		// MoveTowards, at 10 units per second.
		currentIntensity = Mathf.MoveTowardsAngle(currentIntensity, intensityTarget, Time.deltaTime*10.0f);
		onScreenEffectMaterial.SetFloat("_Intensity",currentIntensity);
	}
	
	protected override void ToggleOn ()
	{
		//AMMO EFFECT
		foreach(Weapon weapon in GameMode.Instance.PlayerVehicle.Weapons.MainWeapons)
		{
			// Scales the current capacity, not the saved one, and floors the result: 15 becomes 30
			// with the default 2.0, and 7 with 1.5 becomes 10.
			weapon.magazineCapacity = Mathf.FloorToInt(magazineCapacityModifier * weapon.magazineCapacity);
			weapon.ReloadCompleted(false);
		}
		Weapon w = GameMode.Instance.PlayerVehicle.Copilot.weaponCollection.MainWeapons[0];
		int magazineCapacity = Mathf.FloorToInt(w.magazineCapacity * magazineCapacityModifier);
		w.magazineCapacity = magazineCapacity;
		w.ReloadCompleted(false);
		
		//INTERFACE EFFECT
		screenResolutionChanger.renderMaterial = onScreenEffectMaterial;		
		currentIntensity = 2.0f;
	}

	protected override void ToggleOff ()
	{
		for(int i=0;i<GameMode.Instance.PlayerVehicle.Weapons.MainWeapons.Length;i++)
		{
			// Restores by index, so MainWeapons must keep the order and count it had when
			// Initialize filled the list.
			GameMode.Instance.PlayerVehicle.Weapons.MainWeapons[i].magazineCapacity = originalMagazineCapacity[i];
		}
		
		GameMode.Instance.PlayerVehicle.Copilot.weaponCollection.MainWeapons[0].magazineCapacity = originalCopilotMagazineCapacity;
		
		screenResolutionChanger.renderMaterial = originalMaterial;
		
		currentIntensity = 0.0f;
	}
}
