/*
 * Abstract vehicle base: subclasses implement steering, acceleration, braking and stopping, while
 * the steer angle defaults to zero.
 */
using UnityEngine;


public abstract class IVehicle : MonoBehaviour 
{
	protected LapCounter lapCounter;
	
	public bool drivingHelp;
	
	public abstract void Steer(Vector3 _turnTo);
	public abstract void Accelerate(float accelerationMultiplier);
	public abstract void Brake(bool _toggleBrake);
	public abstract void Stop(float _throttle);
	
	public virtual float GetSteerAngle()
	{
		return 0f;
	}
}
