/*
 * Mirrors a linked real Weapon's muzzle flash on another object. Initialize clones the real
 * weapon's shoot particles under shootPoint and subscribes to its shot and trigger events, which
 * then play or stop the clone. Initialize takes effect once, whether it is called early or from
 * Start.
 */
using UnityEngine;
using System.Collections;

public class DummyWeapon : MonoBehaviour, IWeapon {

	public Weapon realWeapon;
	public Transform shootPoint;
	/// <summary>
	/// Set on trigger press and cleared after each shot, so that non-single-shot weapons flash only
	/// on the first shot after a press.
	/// </summary>
	private bool firstShoot;
	private ParticleSystem instancedShootParticles;
	private bool initialized;

	public void Initialize()
	{
		if(initialized)
			return;

		if(realWeapon == null)
			Debug.LogError("Dummy weapons need a real weapon assigned to copy the effects");
		else
		{
			//get muzzle flash
			GameObject newInstance = Instantiate(realWeapon.shootParticles.gameObject) as GameObject;
			newInstance.transform.position = shootPoint.transform.position;
			newInstance.transform.rotation = shootPoint.transform.rotation;
			newInstance.transform.parent = shootPoint;
			instancedShootParticles = newInstance.GetComponent<ParticleSystem>();
		
			//register shoot event
			realWeapon.OnBulletShoot += HandleOnBulletShoot;
			realWeapon.OnTriggerChange += HandleTriggerChange;
		}

		// Set even when realWeapon is missing, so the error is logged only once.
		initialized = true;
	}

	void Start()
	{
		if(!initialized)
			Initialize();
	}

	void OnDisable()
	{
		if(realWeapon != null)
		{
			realWeapon.OnBulletShoot -= HandleOnBulletShoot;
			realWeapon.OnTriggerChange -= HandleTriggerChange;
		}
	}
	
	void HandleTriggerChange (bool _toggle)
	{
		if(_toggle)
			PressTrigger();
		else
			ReleaseTrigger();
	}

	void HandleOnBulletShoot (Vector3 _shotDirection, Weapon _who, Transform _target)
	{
		MuzzleFlashFx();
		firstShoot = false;
	}

	public void PressTrigger()
	{
		firstShoot = true;
	}
	
	public void ReleaseTrigger()
	{
		StartCoroutine(DelayedStopMuzzleParticles());
	}

	public void MuzzleFlashFx()
	{
		// Single-shot weapons play on every shot. Others play only when firstShoot is set: a held
		// automatic trigger flashes once, then not again until it is released and pressed again.
		if(firstShoot && !realWeapon.singleShoot || realWeapon.singleShoot)
			instancedShootParticles.Play();
	}
	
	IEnumerator DelayedStopMuzzleParticles()
	{
		yield return new WaitForEndOfFrame();
		if(instancedShootParticles != null)
			instancedShootParticles.Stop();
	}
}
