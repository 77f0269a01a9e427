using UnityEngine;

/// <summary>
/// Queries a turret answers: idle state, aim target, interpolation type, angle limits, rotation
/// speeds, and whether controllers auto-disable.
/// </summary>
public interface ITurret 
{	
	bool IsIdle();

	Vector3	GetTargetPosition();
	
	InterpolationType GetInterpolationType();

	float GetMinVerticalAngle();

	float GetMaxVerticalAngle();

	float GetMinHorizontalAngle();

	float GetMaxHorizontalAngle();

	float GetBaseRotationSpeed();
	
	float GetCannonRotationSpeed();
	
	bool AutoDisableControllers();
}
