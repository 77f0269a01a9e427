/*
 * Fills the static waypoints array in Awake with this object's Transform and every child
 * Transform, and FlyCam follows that array. In the editor it draws a solid and a wire sphere at
 * each Transform while draw is set.
 */
using UnityEngine;

public class WaypointCam : MonoBehaviour
{
    public static Transform[] waypoints;
    public Color WaypointsColor = new Color(1, 0, 0, 1f);
    public bool draw = true;


    void Awake()
    {
        waypoints = gameObject.GetComponentsInChildren<Transform>();
    }

    void OnDrawGizmos()
    {
        if (draw)
        {
            // This runs again on every gizmo pass so that edits to child objects show up, and it
            // also overwrites the static array.
            waypoints = gameObject.GetComponentsInChildren<Transform>();
            foreach (Transform t in waypoints)
            {
                Gizmos.color = WaypointsColor;
                Gizmos.DrawSphere(t.position, 1f);
                Gizmos.color = WaypointsColor;
                Gizmos.DrawWireSphere(t.position, 6);
            }
        }
    }

}
