/*
 * Keeps this object at its starting offset from the target, following only the axes set in
 * followAxisMask and easing toward that point on every physics step.
 */
using UnityEngine;

public class CameraMaintainOriginalPosition : MonoBehaviour {

public Transform target;

public Vector3 followAxisMask = Vector3.one;
public float movementSpeed = 1;

private Vector3 originalOffset;


void Start () {
	originalOffset = transform.position - Vector3.Scale(target.position, followAxisMask);
}

void FixedUpdate () {
	transform.position = Vector3.Lerp(transform.position, Vector3.Scale(target.position, followAxisMask) + originalOffset, Time.deltaTime * movementSpeed);
}
}
