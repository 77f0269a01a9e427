/*
 * Moves this object in a loop along the static WaypointCam.waypoints array. Each frame it turns
 * smoothly toward the current waypoint and steps along its own forward axis, so it follows a
 * curved path instead of jumping. Once close enough, it moves on to the next waypoint and wraps
 * back to zero after the last. The static array must be filled before Update runs, as
 * WaypointCam's Awake does.
 */
using UnityEngine;

public class FlyCam : MonoBehaviour {
	
	public float rotateSpeed = 1.0f;
	public float moveSpeed = 10.0f;
	public float magnitudeMax = 10.0f;

    private int currentWaypoint = 0;
	
	void Update () {
        if (WaypointCam.waypoints.Length > 0)
        {

            Vector3 localPos = transform.InverseTransformPoint(new Vector3(WaypointCam.waypoints[currentWaypoint].position.x, WaypointCam.waypoints[currentWaypoint].position.y, WaypointCam.waypoints[currentWaypoint].position.z));
            Vector3 v3 = new Vector3(WaypointCam.waypoints[currentWaypoint].position.x, WaypointCam.waypoints[currentWaypoint].position.y, WaypointCam.waypoints[currentWaypoint].position.z);
            var newRot = Quaternion.LookRotation(v3 - transform.position);
            transform.rotation = Quaternion.Slerp(transform.rotation, newRot, Time.deltaTime * rotateSpeed);
            Vector3 newV3 = transform.TransformDirection(Vector3.forward);
            transform.position += newV3 * moveSpeed * Time.deltaTime;

            // localPos was taken before this frame's move, and its magnitude is measured in this
            // object's local space, so scale counts; with magnitudeMax 10 and scale 1, a waypoint
            // 8 units away is reached.
            if (localPos.magnitude < magnitudeMax)
            {
                currentWaypoint++;
                if (currentWaypoint >= WaypointCam.waypoints.Length)
                    currentWaypoint = 0;
            }
        }
	}
}
