/*
 * Keeps an enemy vehicle near a target distance along the player's forward axis by setting both
 * vehicles' throttle targets each frame. The signed distance error chooses which car speeds up and
 * which brakes, and throttles ease toward those targets. Initialize must run once before Update
 * does anything. With enableRandom on, the target gains a random extra offset that is replaced
 * every random period and eased in by a coroutine.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class DistanceController : MonoBehaviour {
	
	public AnimationCurve accelerationCurve;
	[Range(-10f, 10f)]
	public float targetDistance;
	public MinMax distanceOffsetMinMax;
	public MinMax timeForRandomOffset;
	public bool enableRandom;
	public bool collisionAvoidance;

	private Transform playerTransform;
	private Transform enemyTransform;
	private VehicleFSM player;
	private VehicleFSM enemy;

	private float timeCounter;
	private float distanceOffset;
	private float offsetFromPlayer;
	private bool initialized = false;

	private static readonly float MAX_DISTANCE = 10f;
	private static readonly float NEAR_UMBRAL_X = 6.3f;
	private static readonly float NEAR_UMBRAL_Z = 3.2f;
	private static readonly float MAX_TIME_COLLIDING = 1f;

	private float timeCollidingCounter = 0f;

	public float fixedThrottle = .5f;
	public float desiredSpeed = 30f;

	/// <summary>
	/// Desired throttle per car; filled by Initialize and overwritten by Accelerate and Brake
	/// before Update eases each car's throttle toward it.
	/// </summary>
	Dictionary<VehicleFSM, float> targetThrottles = new Dictionary<VehicleFSM, float>(2);
	
	public void Initialize (VehicleFSM _player, VehicleFSM _enemy) {
		if(!initialized) {
			initialized = true;
			player = _player;
			enemy = _enemy;
			playerTransform = player.CarTransform;
			enemyTransform = enemy.CarTransform;

			targetThrottles.Add(player, fixedThrottle);
			targetThrottles.Add(enemy, fixedThrottle);
			timeForRandomOffset.SetWithRandomValue();
		}
	}

	void Update () {
		if(!initialized){
			return;
		}

		offsetFromPlayer = GetOffsetFromPlayer();

		// A positive error means the enemy is short of its target distance, so it speeds up and
		// the player brakes. Example: target 5, no random offset, measured 2 gives (5 - 2) / 10 =
		// 0.3.
		if(offsetFromPlayer < 0) {
			Accelerate(player, offsetFromPlayer);
			Brake(enemy, offsetFromPlayer);
		}
		else if(offsetFromPlayer > 0) {
			Accelerate(enemy, offsetFromPlayer);
			Brake(player, offsetFromPlayer);
		}
		else {
			Accelerate(player, 0);
			Accelerate(enemy, 0);
		}

		foreach (KeyValuePair<VehicleFSM, float> item in targetThrottles) {
			item.Key.Ia.throttle = Mathf.Lerp(item.Key.Ia.throttle, item.Value, Time.deltaTime * 15f);
		}

		if(enableRandom) {
			// The new offset takes the sign of targetDistance, so the random shift only moves the
			// enemy further out on the side it already holds.
			if(timeCounter > timeForRandomOffset.GetValue()) {
				timeForRandomOffset.SetWithRandomValue();
				timeCounter = 0f;
				distanceOffsetMinMax.SetWithRandomValue();
				float signOfTargetDistance = Mathf.Sign(targetDistance);
				float upgradeOffset = distanceOffsetMinMax.GetValue() * signOfTargetDistance;
				StopCoroutine("ChangeDistanceOffsetCoroutine");
				StartCoroutine("ChangeDistanceOffsetCoroutine", upgradeOffset);
			}
			timeCounter += Time.deltaTime;
		}
	}

	public float GetOffsetFromPlayer () {
		float offset = 0;

		float currentDistance = GetDistanceFromPlayer();
		
		// The error is divided by MAX_DISTANCE, so a 10-unit gap maps to 1.
		offset = (targetDistance + distanceOffset - currentDistance) / MAX_DISTANCE;

		return offset;
	}

	public void Accelerate(VehicleFSM _car, float _normalizedOffset) {
		float curveMultiplier = accelerationCurve.Evaluate(Mathf.Abs(_normalizedOffset));
		// Throttle goes from fixedThrottle toward 1 by the curve value. Example: fixedThrottle 0.5
		// and curve 0.4 give 0.5 + 0.5 × 0.4 = 0.7.
		targetThrottles[_car] = fixedThrottle + (1f - fixedThrottle)*curveMultiplier;
	}

	public void Brake(VehicleFSM _car, float _normalizedOffset) {
		// Beyond 2, which is a 20-unit error, the car cuts throttle to zero; nearer in, the curve
		// is read at the negated error and the result is clamped to 0.4 to 1.
		if(Mathf.Abs(_normalizedOffset) < 2) {
			float curveMultiplier = accelerationCurve.Evaluate(-Mathf.Abs(_normalizedOffset));
			targetThrottles[_car] = Mathf.Clamp(fixedThrottle*(1f + curveMultiplier), 0.4f, 1f);
		}
		else {
			targetThrottles[_car] = 0f;
		}
	}

	private float GetDistanceFromPlayer () {
		// Returns 0 once the enemy transform is gone, which Update treats as an error based on the
		// target distance alone.
		if(enemyTransform == null) {
			return 0;
		}
		return GetDistanceFromTo(playerTransform, enemyTransform).z;
	}

	public  float GetLateralDistanceFromPlayer () {
		if(enemyTransform == null) {
			return 0;
		}
		return GetDistanceFromTo(playerTransform, enemyTransform).x;
	}

	private Vector3 GetDistanceFromTo(Transform _reference, Transform _target) {
		return _reference.InverseTransformPoint(_target.position);
	}

	/// <summary>
	/// Both tests measure the enemy in the player's local space, x being sideways and z along the
	/// player's forward axis.
	/// </summary>
	public bool IsNearAtSide () {
		Vector3 distance = playerTransform.InverseTransformPoint(enemyTransform.position);
		return Mathf.Abs(distance.x) < NEAR_UMBRAL_X && Mathf.Abs(distance.z) < NEAR_UMBRAL_Z;
	}

	public bool AreColliding () {
		Vector3 distance = playerTransform.InverseTransformPoint(enemyTransform.position);
		return Mathf.Abs(distance.x) < 2.0f && Mathf.Abs(distance.z) < 7.0f;
	}

	public void ToggleRandom(bool _toggle) {
		enableRandom = _toggle;
		if(_toggle) {
			// Setting the counter to the full period makes Update pick a new offset within the
			// next couple of frames.
			timeCounter = timeForRandomOffset.GetValue();
		}
		else {
			distanceOffsetMinMax.SetValue(0f);
			distanceOffset = 0f;
			timeCounter = 0f;
			StopCoroutine("ChangeDistanceOffsetCoroutine");
		}
		
	}

	IEnumerator ChangeDistanceOffsetCoroutine(float _target) {
		float t = 0f;
		while(t < 1f) {
			// t grows by 0.9 of a frame's share of the period, so it reaches 1 after about 1.11
			// periods. Each frame lerps from the current offset by a growing t, so the offset
			// approaches the target faster than a straight line.
			t += Time.deltaTime/timeForRandomOffset.GetValue()*0.9f;
			distanceOffset = Mathf.Lerp(distanceOffset, _target, t);
			yield return new WaitForEndOfFrame();
		}
		StopCoroutine("ChangeDistanceOffsetCoroutine");
	}
}
