using UnityEngine;

/// <summary>
/// Turns a weapon mount toward TargetPosition: turretBase turns about its up axis, cannon (a child
/// of the base) tilts about its right axis, each within its angle limits and at its own speed.
/// Angles are taken from the base's parent, in degrees.
/// </summary>
public class SimpleTurret : MonoBehaviour, ITurret
{
	public Transform turretBase;
	public Transform cannon;
	public InterpolationType interpolationType = InterpolationType.TOWARDS;
	// Degrees per second for TOWARDS; the fraction per second for LERP and SLERP.
	public float baseRotationSpeed = 180f;
	public float cannonRotationSpeed = 180f;
	public float minHorizontalAngle = -180f;
	public float maxHorizontalAngle = 180f;
	public float minVerticalAngle = -45f;
	public float maxVerticalAngle = 45f;
	public bool autoDisableControllers;

	private Quaternion baseGoal = Quaternion.identity;
	private Quaternion cannonGoal = Quaternion.identity;

	public Vector3 TargetPosition { get; set; }

	private void LateUpdate()
	{
		Vector3 direction = TargetPosition - turretBase.position;
		if (turretBase.parent != null)
		{
			direction = turretBase.parent.InverseTransformDirection(direction);
		}
		if (direction == Vector3.zero)
		{
			return;
		}
		Vector3 angles = Quaternion.LookRotation(direction).eulerAngles;
		baseGoal = Quaternion.Euler(0f, Mathf.Clamp(Mathf.DeltaAngle(0f, angles.y), minHorizontalAngle, maxHorizontalAngle), 0f);
		cannonGoal = Quaternion.Euler(Mathf.Clamp(Mathf.DeltaAngle(0f, angles.x), minVerticalAngle, maxVerticalAngle), 0f, 0f);
		turretBase.localRotation = Turn(turretBase.localRotation, baseGoal, baseRotationSpeed);
		if (cannon != null)
		{
			cannon.localRotation = Turn(cannon.localRotation, cannonGoal, cannonRotationSpeed);
		}
	}

	private Quaternion Turn(Quaternion _from, Quaternion _to, float _speed)
	{
		float step = _speed * Time.deltaTime;
		if (interpolationType == InterpolationType.LERP)
		{
			return Quaternion.Lerp(_from, _to, step);
		}
		if (interpolationType == InterpolationType.SLERP)
		{
			return Quaternion.Slerp(_from, _to, step);
		}
		float angle = Quaternion.Angle(_from, _to);
		return angle <= step ? _to : Quaternion.Slerp(_from, _to, step / angle);
	}

	// Idle once the mount points where it was last told to.
	public bool IsIdle()
	{
		return Quaternion.Angle(turretBase.localRotation, baseGoal) < 0.5f && (cannon == null || Quaternion.Angle(cannon.localRotation, cannonGoal) < 0.5f);
	}

	public Vector3 GetTargetPosition()
	{
		return TargetPosition;
	}

	public InterpolationType GetInterpolationType()
	{
		return interpolationType;
	}

	public float GetMinVerticalAngle()
	{
		return minVerticalAngle;
	}

	public float GetMaxVerticalAngle()
	{
		return maxVerticalAngle;
	}

	public float GetMinHorizontalAngle()
	{
		return minHorizontalAngle;
	}

	public float GetMaxHorizontalAngle()
	{
		return maxHorizontalAngle;
	}

	public float GetBaseRotationSpeed()
	{
		return baseRotationSpeed;
	}

	public float GetCannonRotationSpeed()
	{
		return cannonRotationSpeed;
	}

	public bool AutoDisableControllers()
	{
		return autoDisableControllers;
	}
}
