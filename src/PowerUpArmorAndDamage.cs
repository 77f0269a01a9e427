/*
 * Scales the player's damage modifier by damageReduction and the enemy's by damageIncrease while
 * the power-up runs, and shows a screen effect through the ScreenResolutionChanger's render
 * material. Initialize finds the changer, saves both modifiers and hooks shots from the player's
 * main and secondary weapons. ToggleOn swaps in the effect material, scales the modifiers and
 * hooks player hits, and ToggleOff restores all of it. Each hit or shot flashes the effect to 1.0
 * and plays a sound.
 */
using UnityEngine;
using IxvoZo;

public class PowerUpArmorAndDamage : PowerUps {

	public Material onScreenEffectMaterial;
	private Material originalMaterial;
	private ScreenResolutionChanger screenResolutionChanger;
	
	public float damageReduction = 0.5f;
	public float damageIncrease = 2.0f;
	public float intensityTarget = 0.5f;
	public AudioClip absorbDamage;
	public AudioClip damageExtraShoot;
	
	private float originalPlayerDamageModifier;
	private float originalEnemyDamageModifier;
	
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
			// Gives the effect material the same texture as the current render material, so
			// swapping materials keeps the rendered screen image.
			onScreenEffectMaterial.mainTexture = originalMaterial.mainTexture;
		}		
		
		RegisterWeapons(GameMode.Instance.PlayerVehicle.Weapons.MainWeapons);
		RegisterWeapons(GameMode.Instance.PlayerVehicle.Weapons.SecondaryWeapons);
		
		// Saved once here; ToggleOff writes these exact values back rather than dividing, so any
		// other change to the modifiers while active is lost.
		originalPlayerDamageModifier = GameMode.Instance.PlayerVehicle.LifeModule.damageModifier;
		originalEnemyDamageModifier = GameMode.Instance.EnemyVehicle.LifeModule.damageModifier;
	}
	
	private void RegisterWeapons(Weapon[] _weapons, bool _unregister = false)
	{
		foreach(Weapon weapon in _weapons)
		{
			if (!_unregister)
			{
				weapon.OnBulletShoot += HandleOnBulletShoot;
			}
			else
			{
				weapon.OnBulletShoot -= HandleOnBulletShoot;
			}
		}
	}

	protected override void Update()
	{
		base.Update();
		// Eases toward intensityTarget at 5 units per second: the 2.0 set by ToggleOn reaches 0.5
		// in 0.3 s, and a hit's 1.0 settles in 0.1 s.
		currentIntensity = Mathf.MoveTowards(currentIntensity, intensityTarget, Time.deltaTime*5.0f);
		onScreenEffectMaterial.SetFloat("_Intensity",currentIntensity);
	}
	
	
	private void HandleOnLifeChange(GameObject killer, Transform _hitPart, Vector3  _hitPosition, Vector3 _hitNormal, float _oldLife, float _newLife, LifeModule.DamageTypes _damageTypes)
	{
		currentIntensity = 1.0f;
		SoundManager.Instance.PlaySound(absorbDamage);
	}
	
	private void HandleOnBulletShoot (Vector3 _shotDirection, Weapon who, Transform target)
	{
		currentIntensity = 1.0f;
		SoundManager.Instance.PlaySound(damageExtraShoot);
	}

	protected override void ToggleOn ()
	{	
		screenResolutionChanger.renderMaterial = onScreenEffectMaterial;
		
		// With both modifiers at 1.0 and the default fields, the enemy's becomes 2.0 and the
		// player's 0.5.
		GameMode.Instance.EnemyVehicle.LifeModule.damageModifier *= damageIncrease;
		GameMode.Instance.PlayerVehicle.LifeModule.damageModifier *= damageReduction;
		
		currentIntensity = 2.0f;

		GameMode.Instance.PlayerVehicle.LifeModule.OnLifeChange += HandleOnLifeChange;
	}

	protected override void ToggleOff ()
	{
		GameMode.Instance.PlayerVehicle.LifeModule.OnLifeChange -= HandleOnLifeChange;
		RegisterWeapons(GameMode.Instance.PlayerVehicle.Weapons.MainWeapons,true);
		RegisterWeapons(GameMode.Instance.PlayerVehicle.Weapons.SecondaryWeapons,true);
		 
		screenResolutionChanger.renderMaterial = originalMaterial;
		
		GameMode.Instance.PlayerVehicle.LifeModule.damageModifier = originalPlayerDamageModifier;
		GameMode.Instance.EnemyVehicle.LifeModule.damageModifier = originalEnemyDamageModifier;
		
		currentIntensity = 0.0f;
	}
}
