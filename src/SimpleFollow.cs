/*
 * Places this object at the target's position plus an offset in the target's local space. Then, on
 * each LateUpdate, it either pins the object to that offset or eases it toward the target,
 * optionally copying the target's yaw.
 */
using UnityEngine;

public class SimpleFollow : MonoBehaviour {

public float speed = 1;

public Vector3 offset;

public Transform targetTransform;

public bool fixedToTarget;
public float secialUpOffset;

private Transform myTransform;
public bool searchForPlayer;

public bool lookAtPlayer;
public Vector3 lookAtPlayerOffset;

void Start () {
	if(searchForPlayer){
		// This replaces any assigned target with the object tagged Player.
		targetTransform = GameObject.FindGameObjectWithTag("Player").transform;
	}

	myTransform = transform;

	myTransform.position = targetTransform.position + targetTransform.TransformDirection(offset);
}

void LateUpdate () {
	Vector3 dest = Vector3.zero;

	if(fixedToTarget){
		// The extra up offset is applied only in fixed mode.
		dest = targetTransform.position + targetTransform.up * secialUpOffset + targetTransform.TransformDirection(offset);
	}else{
		// Eases toward the target's own position, ignoring the offset.
		dest = Vector3.Lerp(myTransform.position, targetTransform.position, Time.deltaTime * speed);
	}

	myTransform.position = dest;

	if(lookAtPlayer){
		Vector3 carEuler = myTransform.eulerAngles;
		carEuler.y = targetTransform.eulerAngles.y;
		myTransform.eulerAngles = carEuler;
	}
}
}
