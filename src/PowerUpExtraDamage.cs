/*
 * Scales the enemy's damage modifier by damageIncrease while the power-up runs, with a pulsing
 * screen effect through the ScreenResolutionChanger's render material. Initialize saves the enemy
 * modifier and the material. It also hooks shots from the player's and the copilot's main and
 * secondary weapons, and each shot flashes the effect to 1.0 and plays a sound. ToggleOn applies
 * the material and modifier, and ToggleOff restores them and unhooks every weapon.
 */
using UnityEngine;
using IxvoZo;

public class PowerUpExtraDamage : PowerUps {

	public Material onScreenEffectMaterial;
	private Material originalMaterial;
	private ScreenResolutionChanger screenResolutionChanger;
	
	public float damageIncrease = 1.5f;
	public float intensityTarget = 0.5f;
	public AudioClip damageExtraShoot;
	
	private float originalDamageModifier;
	
	private float currentIntensity;
	
	private float originalIntensityTarget;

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
		
		RegisterWeapons(GameMode.Instance.PlayerVehicle.Weapons.MainWeapons);
		RegisterWeapons(GameMode.Instance.PlayerVehicle.Weapons.SecondaryWeapons);
		// Copilot weapons are hooked here too, and ToggleOff unhooks them with the player's own.
		RegisterWeapons(GameMode.Instance.PlayerVehicle.Copilot.weaponCollection.MainWeapons);
		RegisterWeapons(GameMode.Instance.PlayerVehicle.Copilot.weaponCollection.SecondaryWeapons);
		
		// Saved once and written back as is, so a modifier of 1.0 becomes 1.5 while active and
		// returns to 1.0.
		originalDamageModifier = GameMode.Instance.EnemyVehicle.LifeModule.damageModifier;
		
		originalIntensityTarget = intensityTarget;
	}

	protected override void Update()
	{
		base.Update();
		// The target swings 0.2 either side of its starting value, so 0.3 to 0.7 with the default
		// 0.5, and the next line eases toward it at 10 units per second.
		intensityTarget = originalIntensityTarget + (0.2f * Mathf.Cos(Time.timeSinceLevelLoad));
		currentIntensity = Mathf.MoveTowardsAngle(currentIntensity, intensityTarget, Time.deltaTime*10.0f);
		onScreenEffectMaterial.SetFloat("_Intensity",currentIntensity);
	}
	
	/// <summary>
	/// Adds the shot handler to each weapon, or removes it when _unregister is true; an empty array
	/// does nothing.
	/// </summary>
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
	
	private void HandleOnBulletShoot (Vector3 _shotDirection, Weapon who, Transform target)
	{
		currentIntensity = 1.0f;
		SoundManager.Instance.PlaySound(damageExtraShoot);
	}

	protected override void ToggleOn ()
	{	
		screenResolutionChanger.renderMaterial = onScreenEffectMaterial;
		
		GameMode.Instance.EnemyVehicle.LifeModule.damageModifier *= damageIncrease;
		
		currentIntensity = 2.0f;
	}

	protected override void ToggleOff ()
	{
		screenResolutionChanger.renderMaterial = originalMaterial;
		
		GameMode.Instance.EnemyVehicle.LifeModule.damageModifier = originalDamageModifier;
		
		currentIntensity = 0.0f;
		RegisterWeapons(GameMode.Instance.PlayerVehicle.Weapons.MainWeapons,true);
		RegisterWeapons(GameMode.Instance.PlayerVehicle.Weapons.SecondaryWeapons,true);
		RegisterWeapons(GameMode.Instance.PlayerVehicle.Copilot.weaponCollection.MainWeapons,true);
		RegisterWeapons(GameMode.Instance.PlayerVehicle.Copilot.weaponCollection.SecondaryWeapons,true);
	}
}
