/*
 * Shows a weapon's ammo and reload state. Initialize subscribes to the weapon's reloading,
 * reloaded and bullet-shot events. These events switch the ammo label between the magazine count
 * and a localized reload text, show or hide the fill bar, and recolour the icon, bar and label.
 * While the weapon reloads, Update feeds reload progress into the bar each frame. Disable
 * unsubscribes and sets the normal colour again.
 */
using UnityEngine;

public class ReloadingCircle : MonoBehaviour {
	public UISprite icon;
	public UIFillBar reloadBar;
	public UILabel ammo;
	public string reloadKey;
	public Color normalColor;
	public Color reloadingColor;
	public Color spriteColor; 
	public Color sprReloadingColor; 
	public UISprite secondIcon;
	
	Weapon weapon = null;
	
	[HideInInspector]
	public float fillAmount = 0.0f;
	
	void Awake(){}
	
	public void Initialize( Weapon _weapon )
	{
		weapon = _weapon;
		
		_weapon.OnReloading += HandleOnRealoding;
		_weapon.OnReloaded += HandleOnReloaded;
		_weapon.OnBulletShoot += HandleOnBulletShoot;
		
		if ( ammo != null )
		{
			ammo.text = _weapon.GetCurrentMagzine().ToString();
		}
		
		// If the weapon is already reloading, the reloading handler is called directly so the
		// display matches straight away. Its time argument is not used.
		if ( !weapon.IsReloading() )
		{
			reloadBar.gameObject.SetActive( false );
		}
		else
		{
			HandleOnRealoding( 0.0f );
		}
	}
	
	public void Disable()
	{
		weapon.OnReloading -= HandleOnRealoding;
		weapon.OnReloaded -= HandleOnReloaded;
		weapon.OnBulletShoot -= HandleOnBulletShoot;
	
		SetColor( normalColor );
	}
	
	void Update()
	{
		// The null check covers frames before Initialize has assigned a weapon.
		if ( weapon!=null && weapon.IsReloading() )
		{
			reloadBar.UpdateStatValue( weapon.GetReloadProgress(), true );
		}
	}

	void HandleOnRealoding (float _relaodTime)
	{
		reloadBar.gameObject.SetActive( true );
		if ( ammo != null )
		{
			ammo.text = Localization.Get(reloadKey);
		}
		
		// Progress is read from the weapon rather than from the event's reload-time argument.
		float percent = weapon.GetReloadProgress();
		
		reloadBar.UpdateStatValue( percent, true  );

		SetColor( reloadingColor );
		if ( secondIcon != null)
		{
			secondIcon.color = sprReloadingColor;
		}
	}
	
	void HandleOnReloaded ()
	{
		if ( ammo != null )
		{
			ammo.text = weapon.GetCurrentMagzine().ToString();
		}
		
		reloadBar.gameObject.SetActive( false );
		
		SetColor( normalColor );
		if ( secondIcon != null)
		{
			secondIcon.color = spriteColor;
		}
	}
	
	void ReloadTweenUpdate()
	{
		reloadBar.UpdateStatValue( fillAmount, true );
	}
	
	void HandleOnBulletShoot( Vector3 _shotDirection, Weapon _who, Transform _target )
	{
		if ( ammo != null )
		{
			ammo.text = weapon.GetCurrentMagzine().ToString();
		}
	}
	
	/// <summary>
	/// The icon and ammo label are optional, but the reload bar's front sprite is always
	/// recoloured.
	/// </summary>
	void SetColor( Color _newColor )
	{
		if ( icon != null )
		{
			icon.color = _newColor;
		}
		reloadBar.frontBarSp.color = _newColor;
		if ( ammo != null )
		{
			ammo.color = _newColor;
		}
	}
}
