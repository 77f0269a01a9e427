/*
 * Tints a fill bar with the reloading colour on Initialize, then shows the power-up's current
 * percent every frame while the power-up is enabled.
 */
using UnityEngine;

public class PowerUpReload : MonoBehaviour{

	public UIFillBar reloadBar;
	public Color reloadingColor;
	
	PowerUps powerUp;
	
	public void Initialize( PowerUps _powerUps )
	{
	    powerUp = _powerUps;
		reloadBar.frontBarSp.color = reloadingColor;
	}
	
	void Update()
	{
		if ( powerUp.IsEnabled() )
		{
			reloadBar.UpdateStatValue( powerUp.GetCurrentPercent(), true );
		}
	}
}
