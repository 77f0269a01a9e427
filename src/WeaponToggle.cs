/*
 * Drives a two-weapon selector. A click on the toggle button slides an icon between two positions,
 * plays a sound and swaps which weapon sprite is fully opaque and which is dimmed. Each frame,
 * both sprites' fill shows their weapon's reload progress. Initialize binds a pair of weapons and
 * resets the selector to primary, using the icon position that Start cached.
 */
using UnityEngine;
using Holoville.HOTween;

public class WeaponToggle : MonoBehaviour
{	
	public UIEventListener toggleButton;
	public Transform toggleIcon;
	public float toggleXDisplacement;
	public UISprite primaryWeaponSprite;
	public UISprite secondaryWeaponSprite;
	public float alphaForNonSelectedState = 0.2f;
	public AudioClip toggleSound;

	private Vector3 originalPosition;
	private Vector3 targetPosition;
	private bool isInOriginalPosition;
	private Weapon mainWeapon;
	private Weapon secondaryWeapon;
	private Tweener primaryReloadingTweener;
	private Tweener secondaryReloadingTweener;

	/// <summary>
	/// The alternate position lies toggleXDisplacement units below the original, in local space.
	/// </summary>
	void Start()
	{
		originalPosition = toggleIcon.localPosition;
		targetPosition = toggleIcon.localPosition + Vector3.down * toggleXDisplacement;
		toggleButton.onClick += HandleToggleClick;
	}
	
	void OnDisable()
	{
		if (mainWeapon != null)
		{
			mainWeapon.OnReloading -= HandleMainWeaponReloading;
		}

		if (secondaryWeapon != null)
		{
			secondaryWeapon.OnReloading -= HandleSecondaryReloading;
		}
	}
	
	/// <summary>
	/// Both new weapons must be non-null. The reloading handlers of the previous pair are removed
	/// before the new pair is bound.
	/// </summary>
	public void Initialize(Weapon _mainWeapon, Weapon _secondaryWeapon, bool _selectPrimary = true)
	{
		if (mainWeapon != null)
		{
			mainWeapon.OnReloading -= HandleMainWeaponReloading;
		}
		
		if (secondaryWeapon != null)
		{
			secondaryWeapon.OnReloading -= HandleSecondaryReloading;
		}
		
		mainWeapon = _mainWeapon;
		secondaryWeapon = _secondaryWeapon;
		
		mainWeapon.OnReloading += HandleMainWeaponReloading;
		secondaryWeapon.OnReloading += HandleSecondaryReloading;
		mainWeapon.OnReloaded += HandlePrimaryOnReloaded;
		secondaryWeapon.OnReloaded += HandleSecondaryOnReloaded;

		// If some weapon is already reloading, we should consider that.
		if (mainWeapon.IsReloading())
		{
			HandleMainWeaponReloading(mainWeapon.reloadTime);
		}

		if (secondaryWeapon.IsReloading())
		{
			HandleSecondaryReloading(secondaryWeapon.reloadTime);
		}

		toggleIcon.localPosition = originalPosition;
		
		secondaryWeaponSprite.alpha = alphaForNonSelectedState;
		primaryWeaponSprite.alpha = 1;

		isInOriginalPosition = true;

		// Selecting the secondary simulates one click from the reset primary state, which also
		// plays the toggle sound.
		if (!_selectPrimary)
		{
			HandleToggleClick(toggleButton.gameObject);
		}
	}
	

	
	void HandleMainWeaponReloading(float _relaodTime)
	{

	}

	void HandleSecondaryReloading(float _relaodTime)
	{

	}

	void HandlePrimaryOnReloaded() 
	{ 

	}

	void HandleSecondaryOnReloaded() 
	{ 

	}


	void Update()
	{
		if (mainWeapon != null)
		{
			primaryWeaponSprite.fillAmount = mainWeapon.GetReloadProgress();
		}

		if (secondaryWeapon != null)
		{
			secondaryWeaponSprite.fillAmount = secondaryWeapon.GetReloadProgress();
		}
	}

	void HandleToggleClick(GameObject _who)
	{
		// isInOriginalPosition being true means the primary weapon is shown as selected.
		if (isInOriginalPosition)
		{
			toggleIcon.localPosition = targetPosition;
			secondaryWeaponSprite.alpha = 1;
			primaryWeaponSprite.alpha = alphaForNonSelectedState;
		}
		else
		{
			toggleIcon.localPosition = originalPosition;
			secondaryWeaponSprite.alpha = alphaForNonSelectedState;
			primaryWeaponSprite.alpha = 1;
		}

		isInOriginalPosition = !isInOriginalPosition;

		SoundManager.Instance.PlaySound(toggleSound, false);
	}
}
