/*
 * Each physics step, rebuilds the ConstantForce force from its starting value plus a downward push
 * that grows with forward speed (through forceBySpeed) and with height above the last floor hit,
 * capped at 3 units, then clamps the rigidbody's rotation per axis; disabling restores the
 * starting force.
 */
using UnityEngine;

public class VehicleControlHacks : MonoBehaviour {

	public float forceMultiplier = 30f;
	public AnimationCurve forceBySpeed;
	public float speedModifier = 1.5f;
	[Tooltip("To prevent overturn")]
	public Vector3 axisClamp = new Vector3(35f, 360f, 35f);

	private ConstantForce constantForce;
	private Vector3 originalForce;
	private VehicleController vehicleController;
	private Rigidbody myRigidbody;

	// Use this for initialization
	void Start () {
		vehicleController = GetComponent<VehicleController>();
		constantForce = GetComponent<ConstantForce>();
		// Captured once so each step adds to this base instead of accumulating.
		originalForce = constantForce.force;

		myRigidbody = GetComponent<Rigidbody>();
	}
	
	void FixedUpdate () {
		// Speed Hack

		float distanceToGround = Mathf.Clamp(transform.position.y - vehicleController.LastFloorHitPoint.y, 0f, 3f);
		// Curve input is scaled forward speed, e.g. speed 10, modifier 1.5, maxSpeed 15 samples
		// the curve at 1.
		float forceToAdd = forceMultiplier * forceBySpeed.Evaluate(vehicleController.CurrentSpeed.z  * speedModifier / vehicleController.maxSpeed);

		// At floor height the extra force is zero.
		Vector3 finalForce = Vector3.down * forceToAdd * distanceToGround;

		Vector3 combinedForce = originalForce + finalForce;

		constantForce.force = combinedForce;

		myRigidbody.rotation = BravoExtensionMethods.ClampAxisRotation(myRigidbody.rotation, axisClamp);


	}

	void OnDisable(){
		if( constantForce != null){
			constantForce.force = originalForce;
		}

	}
}
