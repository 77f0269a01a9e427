/*
 * Initializes a WeaponCollection with the main camera's CameraController in both slots and the
 * strings Player and PlayerBullet. The left mouse button drives the main weapons and the right
 * button the secondary, each on while the button is held.
 */
using UnityEngine;

public class WeaponTester : MonoBehaviour
{
	public WeaponCollection weapons;

	private void Awake ()
	{
		weapons.Initialize(Camera.main.GetComponent<CameraController>(), Camera.main.GetComponent<CameraController>(), "Player", "PlayerBullet");
	}

	void Update ()
	{
		if(Input.GetMouseButtonDown(0))
		{
			weapons.ToggleMainWeapons(true);
		}
		if(Input.GetMouseButtonUp(0))
		{
			weapons.ToggleMainWeapons(false);
		}
		if(Input.GetMouseButtonDown(1))
		{
			weapons.ToggleSecondaryWeapon(true);
		}
		if(Input.GetMouseButtonUp(1))
		{
			weapons.ToggleSecondaryWeapon(false);
		}
	}
}
