/*
 * Turns off the button's collider once its power-up is used. Each frame it then fills the circle
 * with the power-up's elapsed fraction, and turns the collider back on when the fill reaches 1.
 */
using UnityEngine;

public class PowerUpButtonCircle : MonoBehaviour {

	public UISprite circle;
	private bool used = false;
	private PowerUps powerUp;
	
	void Start()
	{
		used = false;
	}
	
	public void PowerUpUsed(PowerUps _powerUp)
	{
		powerUp = _powerUp;
		collider.enabled = false;
		used = true;
	}
	
	public void Update()
	{
		if(used)
		{
			circle.fillAmount = powerUp.GetProgress();
			
			if(circle.fillAmount >= 1.0f){
				
				used = false;
				collider.enabled = true;
			}
		}
	}
}
