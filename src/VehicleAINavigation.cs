using UnityEngine;

[RequireComponent(typeof(NavMeshAgent))]
public class VehicleAINavigation : MonoBehaviour {

	private VehicleController tankController;
	private Transform myTransform;
	private NavMeshAgent myNavmeshagent;	
	
	private float angle;

	private Vector3 targetPosition = Vector3.zero;
	private Vector3 orientationOnArrival = Vector3.zero;
	private bool hasArrivedToDestination;

	void Start(){

		tankController = GetComponent<VehicleController>();

		myTransform = transform;
		myNavmeshagent = GetComponent<NavMeshAgent>();
		// The agent only plans; the vehicle's own physics moves and turns it.
		myNavmeshagent.updateRotation = false;
		myNavmeshagent.updatePosition = false;
	}

	void Update () {

		if (Input.GetMouseButtonDown(0)){
			Ray myRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit myRaycastHit = new RaycastHit();
			if( Physics.Raycast(myRay, out myRaycastHit) ){
				myNavmeshagent.SetDestination(myRaycastHit.point);
			}
		}

		if (myNavmeshagent.hasPath){
			// desiredVelocity is a direction, not a point; SetTarget must run before Steer, which
			// reads targetPosition.
			SetTarget(myNavmeshagent.desiredVelocity.normalized);
			tankController.Steering = Steer(targetPosition);
		}
		else
		{
			tankController.Steering = 0;
		}


		float throttle = 0;
		float balanceThrottle = 0;

		// Within 2 units the path is cleared, so hasPath stays false and arrival is not reset on
		// later frames.
		if (!myNavmeshagent.pathPending && myNavmeshagent.remainingDistance < 2f ) {
			myNavmeshagent.ResetPath();


			throttle = 0;
			
			
			hasArrivedToDestination = true;
		}


		if( myNavmeshagent.hasPath ){
			// Uses the angle from the last Steer call: 0° gives 1.228, 45° about 0.733.
			balanceThrottle = -1f * 0.011f * Mathf.Abs(angle) + 1.228f;



			// Brakes once remaining distance drops below forward speed; speed 4 gives -0.8 before
			// scaling.
			if( myNavmeshagent.remainingDistance < tankController.CurrentSpeed.z ){
				throttle = -tankController.CurrentSpeed.z / 5f;
			} else {
				throttle = 1;
			}
		}
		

		// Feeds the real velocity back so the agent's path follows the vehicle.
		myNavmeshagent.velocity = tankController.CurrentSpeed;


		tankController.Throttle = Mathf.Clamp(throttle*balanceThrottle, -1f, 1f);
		
		if (hasArrivedToDestination){
			if (tankController.CurrentSpeed.z < 0.5f){
				tankController.Steering = Steer(orientationOnArrival); 
			}
		}
		
	}

	// Define next position target
	public void SetTarget(Vector3 _position)
	{
		_position.y = 0;
		targetPosition = _position;
		
		hasArrivedToDestination = false;
	}

	// Tell the tank controller how much we want to turn
	float Steer(Vector3 _turnTo)
	{
		// 0,0,0 orientation is invalid
		if (_turnTo == Vector3.zero)
			return 0f;
		
		Debug.DrawRay(myTransform.position, myTransform.forward * 100, Color.cyan);
		Debug.DrawRay(myTransform.position, _turnTo * 100, Color.yellow);
		
		// Get angle difference between where we're facing and where we want to go
		angle = BravoMaths.GetSignedAngle(_turnTo, myTransform.forward);
		
		// Compare to a very low value to get rif of Floating-point imprecision
		float absAngle = Mathf.Abs(angle);
		if (absAngle < 0.01f)
		{
			angle = 0;
		}
		
		// Make it relative to us and a percentage of the maximum steering we could do
		float rate = Mathf.Clamp(angle / 45f, -1f, 1f);
		
		// Negative because our controller expects leaning right to be negative
		return -rate;
	}
	
	

}
