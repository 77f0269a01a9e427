/*
 * Homing missile. When targeted, it first flies for initialFlyUpTime toward a point raised above
 * the target, then steers straight at the contact point while spinning about its forward axis;
 * without a target it flies forward. DisableBullet hides the model and collider at once and
 * deactivates the object after another bulletLifeTime.
 */
using UnityEngine;
using System.Collections;

public class Missile : Bullet 
{
	public float initialFlyUpTime;
	public GameObject missileObject;
	public GameObject smokeTrailPrefab;
	public AudioClip ricochetSound;
	public float sqrDistanceToPlayRicochet = 4;
	public float rotationSpeed = 2;

	private float timeCounter;
	/// <summary>
	/// Weight from 0 to 1 on the height of the fly-up aim point; each Shoot overload sets it.
	/// </summary>
	private float distanceCorrection = 1;
	private Transform cameraTransform;
	private float t;

	protected override void Awake ()
	{
		base.Awake ();
		GameObject newInstance = Instantiate(smokeTrailPrefab) as GameObject;
		newInstance.transform.parent = transform;
		newInstance.transform.localPosition = Vector3.zero;
		newInstance.transform.forward = -transform.forward;

		cameraTransform = Camera.main.transform;
	}

	public override void Shoot (Weapon _sourceWeapon, float _damage, LifeModule.DamageTypes _damageType)
	{
		base.Shoot (_sourceWeapon, _damage, _damageType);
		distanceCorrection = 0;
	}

	public override void Shoot (Weapon _sourceWeapon, Transform _target, Transform _hitPart, Vector3 _collPointOffset, float _damage, LifeModule.DamageTypes _damageType)
{
		base.Shoot (_sourceWeapon, _target, _hitPart, _collPointOffset, _damage, _damageType);
		
		if(Target != null)
			distanceCorrection = Mathf.Clamp01((GetTargetCollisionPosition() - myTransform.position).sqrMagnitude / 650);
		else
			distanceCorrection = 0;
	}
	
	protected override void MoveBullet ()
	{
		if(HasTarget())
		{
			if(timeCounter < initialFlyUpTime)
			{
				Vector3 target = GetTargetCollisionPosition() + Vector3.up * 5 * distanceCorrection;
				Vector3 dir = target - myTransform.position;
				myTransform.rotation = Quaternion.LookRotation(dir, Vector3.up);
				// The fly-up phase moves at 1.5 times moveSpeed.
				myTransform.Translate(dir.normalized * Time.deltaTime * moveSpeed * 1.5f, Space.World);
			}
			else
			{
				Vector3 targetPos = GetTargetCollisionPosition();
				Vector3 dir = targetPos - myTransform.position;
				Vector3 moveDir = dir.normalized * Time.deltaTime * moveSpeed;


				//there is an overshooting
				if(moveDir.sqrMagnitude > dir.sqrMagnitude)
					moveDir = dir;

				//if it has getting the point, point to the target's center so you can see the explosion
				if(dir.sqrMagnitude < 0.01f)
					collPointOffset = Vector3.zero;			

				myTransform.Translate(moveDir, Space.World);

				//bullet time?
				if(GameMode.Instance.Fsm.GetCurrentState() == GameMode.Instance.bulletTimeState)
					myTransform.rotation = Quaternion.Lerp(myTransform.rotation, Quaternion.LookRotation(dir, Vector3.up), Time.deltaTime * 2 / Time.timeScale);
                else
					myTransform.rotation = Quaternion.LookRotation(dir, Vector3.up);
						                	                
				// Outside bullet time the rotation was just reset by LookRotation, so this sets an
				// absolute roll of timeSinceLevelLoad * rotationSpeed / timeScale degrees rather
				// than adding to the roll each frame.
				myTransform.Rotate(Vector3.forward, Time.timeSinceLevelLoad * rotationSpeed / Time.timeScale, Space.Self);
			}

			// Counts only while targeted, and it drives the switch out of the fly-up phase.
			timeCounter += Time.deltaTime;
		}
		else
		{
			myTransform.Translate(Vector3.forward * Time.deltaTime * moveSpeed, Space.Self);
		}

		
		//ricochet sound
		float dist = Vector3.SqrMagnitude(cameraTransform.position - myTransform.position);
		if(dist < sqrDistanceToPlayRicochet && !audio.isPlaying)
			SoundManager.Instance.PlaySound(ricochetSound, audio, gameObject);

		t += 0.01f;
	}
	
	protected override void DisableBullet ()
	{
		enabled = false;
		missileObject.SetActive(false);
		collider.enabled = false;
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
		enabled = true;
		collider.enabled = true;
		missileObject.SetActive(true);
		// Clearing timeCounter restarts the fly-up phase on the next shot.
		timeCounter = 0;
		t = 0;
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
