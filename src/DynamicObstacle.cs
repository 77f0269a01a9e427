/*
 * Makes a physics prop react to damage reported by its required LifeModule and to collisions. A
 * life change pushes the rigidbody against the hit normal, scaled by the life lost. A breakable
 * obstacle instead calls the overridable BreakObject once life reaches zero, and an unbreakable
 * one is refilled to 100 life. A strong collision plays a hit sound and particle no more than once
 * per 0.3 seconds, and breaks a breakable obstacle.
 */
using UnityEngine;

[RequireComponent(typeof (LifeModule))]
public class DynamicObstacle : MonoBehaviour {
	public AudioClip hitSound;
	public GameObject particleOnHit;
	public float forceModifierOnHit = 20;
	public bool isBreakable;
	public bool applyForces = true;
	
	private static readonly float MIN_TIME_BETWEEN_FX = 0.3f;
	private float lastTimeFX;
	private LifeModule lifeModule;
	
	protected virtual void Awake() {
		lifeModule = GetComponent<LifeModule>();
	}
	
	void OnEnable () {
		lifeModule.OnLifeChange += HandleOnLifeChange;
	}

	void OnDisable () {
		lifeModule.OnLifeChange -= HandleOnLifeChange;
	}
	
	void Start() {
		if (applyForces) {
			rigidbody.Sleep();
		}
	}

	void HandleOnLifeChange (GameObject _killer, Transform _hitPart, Vector3 _hitPosition, Vector3 _hitNormal, float _oldLife, float _newLife, LifeModule.DamageTypes _damageTypes) {
		// The force scales with the life lost divided by 100, clamped to 0..1: losing 50 life with
		// forceModifierOnHit 20 gives 10 along the reversed normal, and losing 100 or more gives
		// the full 20.
		Vector3 _forceDirection = -_hitNormal * forceModifierOnHit * Mathf.Clamp01((_oldLife-_newLife)/100);
		
		bool _applyForce = false;
		if (isBreakable) {
			if( _newLife <= 0 ) {
				BreakObject();
			} else {
				_applyForce = true;
			}
		} else {
			_applyForce = true;
			// Refilling life without raising the event keeps unbreakable obstacles from ever
			// reaching zero, and this handler is not re-entered.
			lifeModule.SetLifeSilently(100f);
		}
		if (applyForces && _applyForce) {
			rigidbody.AddForceAtPosition(_forceDirection, _hitPosition, ForceMode.VelocityChange);
		}
	}
	
	void OnCollisionEnter(Collision _collision) {
		// After the crash we do the visual fx
		if( _collision.relativeVelocity.sqrMagnitude > 10 && Time.timeSinceLevelLoad > lastTimeFX + MIN_TIME_BETWEEN_FX) {
			lastTimeFX = Time.timeSinceLevelLoad;
			SoundManager.Instance.PlaySound(hitSound, transform.position, 70, 1, 1, Random.Range(0.8f, 1.1f), false);
			ParticleSystemManager.Instance.Play(particleOnHit, _collision.contacts[0].point, _collision.contacts[0].normal, true);
			if (isBreakable) {
				BreakObject();
			}
		}
	}

	protected virtual void BreakObject() {
	}
}
