using UnityEngine;

/// <summary>
/// Muzzle light of the Weapon beside it: a copy of lightPrefab at the shoot point, lit for flashTime
/// after each shot. The settings are public fields, since WeaponCollection copies them onto the
/// weapons it builds.
/// </summary>
public class ShootLights : MonoBehaviour
{
	public GameObject lightPrefab;
	public float flashTime = 0.05f;

	private GameObject shootLight;
	private float offTime;

	// Start, not Awake: a copy gets its fields, and its weapon its shoot point, after AddComponent.
	private void Start()
	{
		Weapon weapon = GetComponent<Weapon>();
		shootLight = (GameObject)Instantiate(lightPrefab, weapon.shootPoint.position, weapon.shootPoint.rotation);
		shootLight.transform.parent = weapon.shootPoint;
		shootLight.SetActive(false);
		weapon.OnBulletShoot += HandleOnBulletShoot;
	}

	private void Update()
	{
		if (shootLight.activeSelf && Time.time >= offTime)
		{
			shootLight.SetActive(false);
		}
	}

	private void HandleOnBulletShoot(Vector3 _shotDirection, Weapon _who, Transform _target)
	{
		shootLight.SetActive(true);
		offTime = Time.time + flashTime;
	}
}
