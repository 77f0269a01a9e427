/*
 * Rotates this object from drags on the main menu's last touch panel. Each drag stores a scaled
 * delta. Update applies it as speed only after the press has been held for more than three frames.
 * After release, the speeds decay toward zero until both fall below a threshold, and then rotation
 * stops. Pitch is accumulated in rotationY and clamped; yaw is applied around world up and folded
 * back into originalRotation so that later pitch uses the new heading. Reset rebuilds this state
 * from the current rotation.
 */
using UnityEngine;

public class OrbitalCamera : MonoBehaviour {

private const int FRAMES_TO_RECORD = 3;

private int holdTimer;

private float vertSpeed;
private float horiSpeed;

public float rotationSpeed = 3;
public float lerpSpeed = 1;
public float minimumTilt = 5;
public float maximumTilt = 30;

private float rotationY;

private Quaternion originalRotation;

public bool reverseXAxis;
public bool reverseYAxis = true;

private bool canRotate;
private bool isTouching;

private float minSpeedAllowed = 0.01f;
private Vector2 touchAxis = Vector2.zero;

public void Setup(){
	Reset();
}

void Start () {
	UIEventListener l = UIEventListener.Get(MainMenu.Instance.lastTouchPanel);
	l.onPress += OnScreenPress;
	l.onDrag += OnScreenDrag;
}


void OnScreenDrag(GameObject _target, Vector2 _delta){
	// Scales the delta, so a delta of 20 on an axis becomes a speed of 1.
	touchAxis = _delta * 0.05f;
}

void OnScreenPress(GameObject _target, bool _isTouching){
	isTouching = _isTouching;

	if(isTouching){
		canRotate = true;
	}else{
		// Resetting the counter makes CanRecord false, which sends Update into the decay branch.
		holdTimer = 0;
	}
}

void Update () {
	if(!canRotate){
		touchAxis = Vector2.zero;
		return;
	}else if(isTouching){
		holdTimer++;
		
		if(CanRecord()){
			if(reverseXAxis){ touchAxis.x = -touchAxis.x; }
			if(reverseYAxis){ touchAxis.y = -touchAxis.y; }
			
			horiSpeed = touchAxis.x;
			vertSpeed = touchAxis.y;
		}
	}
	else if(!CanRecord() && canRotate)
	{
		// Each frame moves the speeds a fraction of the way to zero. Rotation stops once both are
		// at most 0.01.
		horiSpeed = Mathf.Lerp(horiSpeed, 0, Time.deltaTime * lerpSpeed);
		vertSpeed = Mathf.Lerp(vertSpeed, 0, Time.deltaTime * lerpSpeed);
		if( Mathf.Abs(vertSpeed) <= minSpeedAllowed  && Mathf.Abs(horiSpeed) <= minSpeedAllowed)
			canRotate = false;
	}
	
	rotationY += vertSpeed * -rotationSpeed;
	rotationY = ClampHeight(rotationY);
	
	Quaternion localRotation = Quaternion.AngleAxis(rotationY, Vector3.left);
	transform.localRotation = originalRotation * localRotation;
	transform.Rotate(0, horiSpeed * rotationSpeed, 0, Space.World);
	
	Vector3 newEuler = originalRotation.eulerAngles;
	newEuler.y = transform.localEulerAngles.y;
	originalRotation.eulerAngles = newEuler;
	// Cleared every frame so that only drags since the previous frame are counted.
	touchAxis = Vector2.zero;
}

public void Reset(){

	horiSpeed = 0;
	vertSpeed = 0;

	originalRotation = transform.localRotation;
	Vector3 euler = originalRotation.eulerAngles;
	euler.x = 0;
	originalRotation.eulerAngles = euler;
	// Pitch starts as the negated local x angle, matching the negative range that ClampHeight
	// allows.
	rotationY = -transform.localEulerAngles.x;
	canRotate = false;
	holdTimer = 0;
}

public float ClampHeight(float _angle){

	if(_angle < -360F){
		_angle += 360F;
	}
	
	if (_angle > 360F){
		_angle -= 360F;
	}
	
	// The angle is clamped to a negative range. With a minimum of 5 and a maximum of 30 the range
	// is -30 to -5, so -40 becomes -30 and 10 becomes -5.
	return Mathf.Clamp(_angle, -maximumTilt, -minimumTilt);
}

bool CanRecord(){
	return holdTimer > FRAMES_TO_RECORD;
}
}
