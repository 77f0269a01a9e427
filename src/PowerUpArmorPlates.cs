/*
 * Scales the player's damage modifier by damageReduction while the power-up runs, and shows a
 * screen effect through the ScreenResolutionChanger's render material. Initialize saves the
 * original modifier and material. ToggleOn applies both changes and hooks player hits, which flash
 * the effect to 1.0 and play a sound, and ToggleOff restores the saved values.
 */
using UnityEngine;
using IxvoZo;

public class PowerUpArmorPlates : PowerUps {

	public Material onScreenEffectMaterial;
	private Material originalMaterial;
	private ScreenResolutionChanger screenResolutionChanger;
	
	public float damageReduction = 0.5f;
	public float intensityTarget = 0.5f;
	public AudioClip absorbDamage;
	
	private float originalDamageModifier;
	
	private float currentIntensity;

	protected override void Initialize ()
	{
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
		
		originalDamageModifier = GameMode.Instance.PlayerVehicle.LifeModule.damageModifier;
	}

	protected override void Update()
	{
		base.Update();
		// Eases toward intensityTarget at 2 units per second, so the 2.0 from ToggleOn reaches 0.5
		// in 0.75 s and a hit's 1.0 in 0.25 s.
		currentIntensity = Mathf.MoveTowards(currentIntensity, intensityTarget, Time.deltaTime*2.0f);
		onScreenEffectMaterial.SetFloat("_Intensity",currentIntensity);
	}
	
	
	private void HandleOnLifeChange(GameObject killer, Transform _hitPart, Vector3  _hitPosition, Vector3 _hitNormal, float _oldLife, float _newLife, LifeModule.DamageTypes _damageTypes)
	{
		currentIntensity = 1.0f;
		SoundManager.Instance.PlaySound(absorbDamage);
	}

	protected override void ToggleOn ()
	{	
		screenResolutionChanger.renderMaterial = onScreenEffectMaterial;
		GameMode.Instance.PlayerVehicle.LifeModule.damageModifier *= damageReduction;
		
		currentIntensity = 2.0f;

		GameMode.Instance.PlayerVehicle.LifeModule.OnLifeChange += HandleOnLifeChange;
	}

	protected override void ToggleOff ()
	{
		GameMode.Instance.PlayerVehicle.LifeModule.OnLifeChange -= HandleOnLifeChange;
		screenResolutionChanger.renderMaterial = originalMaterial;
		// Writes back the value saved in Initialize, not the current one divided by
		// damageReduction.
		GameMode.Instance.PlayerVehicle.LifeModule.damageModifier = originalDamageModifier;
		currentIntensity = 0.0f;
	}
}
