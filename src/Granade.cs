/*
 * Grenade projectile. With a target, it moves straight toward the contact point and then overrides
 * its height with a lerp from the launch height plus an AnimationCurve arc, which gives a lobbed
 * path; without a target it flies forward. Shoot records the launch distance and height that shape
 * this arc. DisableBullet hides the grenade and its collider at once, but the object stays active
 * for another bulletLifeTime before it is deactivated.
 */
using UnityEngine;
using System.Collections;

public class Granade : Bullet 
{
	public Renderer missileRenderer;
	public GameObject smokeTrailPrefab;
	public AudioClip ricochetSound;
	public float sqrDistanceToPlayRicochet = 4;
	public AnimationCurve granadeParabola;
	public float maxY;
	
	private float timeCounter;
	private Transform cameraTransform;

	private float maxDistance;
	private float originalY;

	protected override void Awake ()
	{
		base.Awake ();
		GameObject newInstance = Instantiate(smokeTrailPrefab) as GameObject;
		newInstance.transform.parent = transform;
		newInstance.transform.localPosition = Vector3.zero;
		// The smoke trail is placed at the grenade's center and faces backward.
		newInstance.transform.forward = -transform.forward;

		cameraTransform = Camera.main.transform;
	}
 
	protected override void MoveBullet ()
	{
		if(HasTarget())
		{
			Vector3 tCollPos = GetTargetCollisionPosition();
			Vector3 dir = tCollPos - myTransform.position;
			// Progress along the flight: 0 at launch, rising toward 1 near the contact point. For
			// example, maxDistance 20 with 5 units left gives 0.75.
			float normalized = 1 - (dir.magnitude / maxDistance);

			myTransform.Translate(dir.normalized * Time.deltaTime * moveSpeed, Space.World);
			// The arc height scales with range up to 40 units: a 20-unit throw gets half of maxY,
			// and 40 or more gets all of it.
			float finalDistFactor = Mathf.Clamp01(maxDistance / 40);
			// The height is set after the Translate, so the vertical part of that step is
			// replaced. The base line runs from originalY to 0.1 below the target's position, not
			// to the contact point.
			float newY = Mathf.Lerp(originalY, Target.position.y - 0.1f, normalized) + granadeParabola.Evaluate(normalized) * maxY * finalDistFactor;
			myTransform.position = new Vector3(myTransform.position.x, newY, myTransform.position.z);

			myTransform.rotation = Quaternion.LookRotation(dir, Vector3.up);

			timeCounter += Time.deltaTime;
		}
		else
		{
			myTransform.Translate(Vector3.forward * Time.deltaTime * moveSpeed, Space.Self);
		}
		
		
		//ricochet sound
		float dist = Vector3.SqrMagnitude(cameraTransform.position - myTransform.position);
		// Squared distances are compared, so the default 4 means within 2 units of the main
		// camera. The sound starts only while the AudioSource is idle.
		if(dist < sqrDistanceToPlayRicochet && !audio.isPlaying)
		{
			Debug.Log(ricochetSound);
			SoundManager.Instance.PlaySound(ricochetSound, audio, gameObject);
		}
	}
	
	public override void Shoot(Weapon _sourceWeapon, Transform _target, Transform _hitPart, Vector3 _collPointOffset, float _damage, LifeModule.DamageTypes _damageType)
	{
		base.Shoot (_sourceWeapon, _target, _hitPart, _collPointOffset, _damage, _damageType);

		if(Target != null)
			maxDistance = Vector3.Distance(GetTargetCollisionPosition(), myTransform.position);
		else
			maxDistance = moveSpeed * timeAlive;
		
		originalY = myTransform.position.y;
	}
	
	public override void Shoot(Weapon _sourceWeapon, float _damage, LifeModule.DamageTypes _damageType)
	{
		base.Shoot(_sourceWeapon, _damage, _damageType);
		
		maxDistance = moveSpeed * timeAlive;
		originalY = myTransform.position.y;
	}  
	  
	
	protected override void DisableBullet ()
	{
		enabled = false;
		missileRenderer.enabled = false;
		collider.enabled = false;
		// The object stays active for another bulletLifeTime seconds before SetActive(false).
		StartCoroutine(DelayedDisableBullet());
	}
	
	IEnumerator DelayedDisableBullet()
	{
		yield return new WaitForSeconds(sourceWeapon.bulletLifeTime);
		gameObject.SetActive(false);
	}
	
	public override void Reset ()
	{
		base.Reset();
		// Reverses DisableBullet so the grenade can be shot again.
		enabled = true;
		collider.enabled = true;
		missileRenderer.enabled = true;
		timeCounter = 0;
	}
	
	#region Debuggin
	void OnDrawGizmos()
	{
		if(!HasTarget() || !sourceWeapon.debugInfo)
			return;
	
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(GetTargetCollisionPosition(), 0.3f);
	}
	#endregion
}
