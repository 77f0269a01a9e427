using System.Collections;
using UnityEngine;

/// <summary>
/// Tracers of the Weapon beside it: each shot sends a pooled copy of tracePrefab from the shoot point
/// along the shot, at traceSpeed, back to the pool after traceLifeTime. The settings are public
/// fields, since WeaponCollection copies them onto the weapons it builds.
/// </summary>
public class WeaponTraces : MonoBehaviour
{
	public GameObject tracePrefab;
	public float traceSpeed = 150f;
	public float traceLifeTime = 0.2f;

	private Weapon weapon;

	// Start, not Awake: a copy gets its fields after AddComponent.
	private void Start()
	{
		weapon = GetComponent<Weapon>();
		weapon.OnBulletShoot += HandleOnBulletShoot;
	}

	private void HandleOnBulletShoot(Vector3 _shotDirection, Weapon _who, Transform _target)
	{
		Transform trace = PoolManager.Get(tracePrefab, weapon.shootPoint.position, Quaternion.LookRotation(_shotDirection)).transform;
		StartCoroutine(Fly(trace, _shotDirection.normalized));
	}

	private IEnumerator Fly(Transform _trace, Vector3 _direction)
	{
		for (float time = 0f; time < traceLifeTime; time += Time.deltaTime)
		{
			yield return null;
			_trace.position += _direction * traceSpeed * Time.deltaTime;
		}
		_trace.gameObject.SetActive(false);
	}
}
