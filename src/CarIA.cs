/*
 * Drives a vehicle along a Circuit's sampled points. Initialize binds the target's IVehicle and
 * the circuit. Each FixedUpdate advances targetPoint once the car's projected position passes the
 * current point. When control is enabled, it then steers toward that point or a chased transform
 * and applies throttle. Update can teleport a car that stays slow back onto the path.
 */
using UnityEngine;

public class CarIA : MonoBehaviour {

	public float nextPointDist;
	public float offset;
	public float lateralOffset;
	public float randomLateralOffset;
	public bool resetToPathIfImmobilized;
	public LayerMask floorLayerMask;
	public float throttle = 1.0f;
	public bool controEnabled = true;
	public bool steering = true;

	protected Rigidbody myRigidbody;
	protected int targetPoint;
	protected Transform myTransform;

	protected Circuit circuit;
	/// <summary>
	/// This is a squared speed, so the car counts as stopped at or below about 1.41 units per
	/// second.
	/// </summary>
	private static readonly float SQR_VELOCITY_UMBRAL = 2.0f;
	private static readonly float MAX_TIME_IMMOBILIZED = 3.0f;

	private Vector3 collPoint;
	private float savedRandomLateralOffset;

	public IVehicle Car { get; private set; }
	public int TargetPoint { get { return targetPoint; } }
	public Transform TargetToChase { get; private set; }
	public Vector3 TargetOffset { get; private set; }

	private float timeNotMovingCounter;

	public delegate void LapHandler(CarIA _car);
	public event LapHandler OnLap;

	public virtual void Initialize(GameObject _target, Circuit _circuit) {
		Car = _target.GetComponent<IVehicle>();
		SetNewCircuit(_circuit);
		myTransform = _target.transform;
		myRigidbody = _target.rigidbody;
	}

	protected virtual void FixedUpdate() {
		if(circuit == null) {
			return;
		}

		Vector3 target = GetTargetPoint();
		Vector3 normal = GetTargetNormal();
		Vector3 Ballgoal = Vector3.zero;
		// On the last point the car's own position is tested, with no lookahead. Elsewhere
		// nextPointDist works as seconds ahead: 10 units/s with 0.5 gives a test point 5 units
		// ahead.
		if(targetPoint == circuit.GetNPoints() - 1) {
			Ballgoal = myTransform.position;
		} else {
			Ballgoal = myTransform.position + myRigidbody.velocity * nextPointDist;
		}

		// A positive dot means the test position lies beyond the plane through the target whose
		// normal is the path direction there.
		if(Vector3.Dot(Ballgoal - target, normal) > 0) {
			targetPoint++;
			// This fires only when the index equals the point count exactly, so Reset or
			// SetNewCircuit is needed before another lap can fire.
			if(targetPoint == circuit.GetNPoints() && OnLap != null) {
				OnLap(this);
				return;
			}
			savedRandomLateralOffset = Random.Range(-randomLateralOffset / 2.0f, randomLateralOffset / 2.0f);
		}

		if(controEnabled) {
			if(steering) {
				if(TargetToChase == null) {
					collPoint = GetTargetPoint();
				} else { //in case something chases us
					collPoint = TargetToChase.position + TargetToChase.TransformDirection(TargetOffset);
				}
				collPoint.y = myTransform.position.y; //to filter movement in y axis
				Car.Steer( collPoint - myTransform.position );
				if((collPoint - myTransform.position).y != 0) {
					Debug.Log("Something's wrong");
				}
			}
			Car.Accelerate(throttle);
		}
	}

	private void Update() {
		if(myRigidbody != null && resetToPathIfImmobilized) {
			float sqrVelocity = myRigidbody.velocity.sqrMagnitude;
			if(sqrVelocity <= SQR_VELOCITY_UMBRAL) {
				// The counter grows only while speed stays at or under the threshold. After more
				// than 3 s the car is dropped on the floor below collPoint, or onto collPoint
				// itself if the raycast misses.
				timeNotMovingCounter += Time.deltaTime;
				if(timeNotMovingCounter > MAX_TIME_IMMOBILIZED) {
					//ajustar a la superficie
					RaycastHit hit = new RaycastHit();
					if(Physics.Raycast(collPoint + Vector3.up * 2.0f, Vector3.down, out hit, 10.0f, floorLayerMask)) {
						myTransform.position = hit.point;
					} else {
						myTransform.position = collPoint;
					}
					myTransform.rotation = Quaternion.LookRotation(GetTargetNormal());
					timeNotMovingCounter = 0.0f;
				}
			} else {
				timeNotMovingCounter = 0.0f;
			}
		}
	}

	public void Reset() {
		targetPoint = 0;
	}

	public void OnDrawGizmosSelected() {
		if(!Application.isPlaying) {
			return;
		}

		Gizmos.color = Color.blue;
		if(GetTarget() != null)
		Gizmos.DrawLine(GetTarget().position, collPoint);

		Gizmos.DrawSphere(collPoint, 1.0f);
		Gizmos.color = Color.cyan;
	}

	public virtual Vector3 GetTargetPoint() {
		Vector3 result = GetCircuit().GetPoint(targetPoint, offset);
		if(lateralOffset != 0 || savedRandomLateralOffset != 0) {
			Vector3 cotg = GetCircuit().GetCotg(targetPoint);
			// The sign keeps the random share symmetric on both sides: lateralOffset 2 with -0.5
			// gives 1.5, and -2 with -0.5 gives -1.5. Mathf.Sign(0) is 1.
			result += cotg * (lateralOffset + savedRandomLateralOffset * Mathf.Sign(lateralOffset));
		}
		return result;
	}

	public Vector3 GetTargetNormal() {
		return GetCircuit().GetNormal(targetPoint);
	}

	public Vector3 GetBestDir() {
		return GetCircuit().GetPoint(targetPoint) - myTransform.position;
	}

	public void SetNewCircuit(Circuit _circuit) {
		circuit = _circuit;
		circuit.ConfigCircuit();
		targetPoint = 0;
		// Seeds collPoint so the immobilized reset and the gizmos have a point before the first
		// steering step.
		collPoint = GetTargetPoint();
	}

	public Circuit GetCircuit() {
		var result = circuit;
		return result;
	}

	public void ChaseTarget(Transform _transform, Vector3 _offset) {
		TargetToChase = _transform;
		TargetOffset = _offset;
	}

	public Transform GetTarget() {
		return myTransform;
	}
}
