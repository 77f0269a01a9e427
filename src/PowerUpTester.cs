/*
 * Lets the keyboard drive a power-up: O toggles it on and L toggles it off.
 */
using UnityEngine;

public class PowerUpTester : MonoBehaviour {

	public PowerUps powerUpToTest;
	
	private void Update()
	{
		if(Input.GetKeyDown(KeyCode.O))
		{
			powerUpToTest.Toggle(true);
		}
		if(Input.GetKeyDown(KeyCode.L))
		{
			powerUpToTest.Toggle(false);
		}
	}
}
