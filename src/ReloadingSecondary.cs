/*
 * Drives a weapon's reload indicator. Initialize subscribes to the weapon's reload events, the
 * handlers switch sprite and bar colours, and Update keeps the fill bar tracking reload progress
 * while reloading and restores normal colours otherwise. Disable unsubscribes and resets the
 * colour, so it needs a prior Initialize because it uses the stored weapon.
 */
using UnityEngine;
using Holoville.HOTween;

public class ReloadingSecondary : MonoBehaviour {

    public UISprite background;
    public UISprite icon;
    public UIFillBar reloadBar;
    public Color normalColor;
    public Color reloadingColor;
    public Color spriteColor;
    public Color sprReloadingColor;

    Weapon weapon;

    [HideInInspector]
    public float fillAmount = 0;

    void Awake()
    {
	
    }

    public void Initialize (Weapon _weapon)
    {
        weapon = _weapon;
        _weapon.OnReloading += HandleOnRealoding;
        _weapon.OnReloaded += HandleOnReloaded;
    }

    public void Disable()
    {
        weapon.OnReloading -= HandleOnRealoding;
        weapon.OnReloaded -= HandleOnReloaded;
        SetColor(normalColor);
    }

    void Update()
    {
        // The reload event fires once, so progress is polled every frame to keep the bar moving.
        if ( weapon != null && weapon.IsReloading() )
        {
            reloadBar.UpdateStatValue ( weapon.GetReloadProgress(), true);
        }

        if (weapon !=null && !weapon.IsReloading())
        {
            if (icon != null)
            {
                icon.color = spriteColor;
            }
            SetColor(normalColor);
        }
    }

    void HandleOnRealoding(float _relaodTime)
    {
        float reloadProgress = weapon.GetReloadProgress();
        icon.color = sprReloadingColor;
        reloadBar.UpdateStatValue(reloadProgress, true);
        SetColor(reloadingColor);
    }

    void HandleOnReloaded()
    {
        icon.color = spriteColor;
        SetColor(normalColor);
    }

    void ReloadTweenUpdate()
    {
        reloadBar.UpdateStatValue(fillAmount, true);
    }

    void SetColor(Color _newColor)
    {
        if (background != null)
        {
            background.color = _newColor;
        }
        // The bar's front sprite is always recoloured, while the background sprite is optional.
        reloadBar.frontBarSp.color = _newColor;
    }
}
