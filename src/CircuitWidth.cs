/*
 * Draws editor gizmos for a band around the circuit's first spline, sampled with 4 divisions
 * regardless of Circuit.divs. White lines reach out to plus and minus fixedOffset, yellow ones
 * extend a further randomOffset / 2, and outlines join consecutive samples. Short red ticks mark 2
 * units past the outer edge.
 */
using UnityEngine;

[RequireComponent(typeof(Circuit))]
public class CircuitWidth : MonoBehaviour {
	public float fixedOffset;
	public float randomOffset;

	private void OnDrawGizmosSelected() {
		Circuit circuit = GetComponent<Circuit>();
	
		Vector3[] spline = circuit.circuitSplines[0].Spline.GenerateDrawPoints(4);
		Vector3[] dirs = new Vector3[spline.Length];
		for (int i = 0; i < spline.Length; i++) {
			spline[i] = circuit.circuitSplines[0].transform.TransformPoint(spline[i]);
			if (i > 0){
				// Crossing the step with up gives a horizontal sideways vector: a step of (0,0,1)
				// yields (-1,0,0). The first sample uses the step forward and the others the step
				// back, so at least two samples are required.
				dirs[i] = Vector3.Cross(spline[i] - spline[i - 1], Vector3.up);
			}
			else {
				dirs[i] = Vector3.Cross(spline[i + 1] - spline[i], Vector3.up);
			}
		}
		
		for (int i = 0; i < dirs.Length; i++) {
			//calculate max and min of normal
			Vector3 point = spline[i];
			Vector3 fmax = point + dirs[i].normalized * fixedOffset;
			Vector3 fmin = point + dirs[i].normalized * -fixedOffset;
			// The random band spans half of randomOffset on each side, the same plus-or-minus r/2
			// range CarIA draws randomLateralOffset from.
			Vector3 rmax = fmax + dirs[i].normalized * randomOffset / 2.0f;
			Vector3 rmin = fmin + dirs[i].normalized * -randomOffset / 2.0f;
			
			if (fixedOffset > 0){//draw fixed offset if any
				Gizmos.color = Color.white;
				Gizmos.DrawLine(point, fmax);
				Gizmos.DrawLine(point, fmin);
			}
			if(randomOffset > 0) {//draw random offset if any
				Gizmos.color = Color.yellow;
				Gizmos.DrawLine(fmax, rmax);
				Gizmos.DrawLine(fmin, rmin);
			}
			
			Vector3 nextDir = Vector3.zero;
			Vector3 nextPoint = Vector3.zero;
			if(i < dirs.Length - 1) {
				nextDir = dirs[i + 1];
				nextPoint = spline[i + 1];
				
				Vector3 nextPFMax = nextPoint;
				Vector3 nextPFmax = nextPFMax + nextDir.normalized * fixedOffset;
				Vector3 nextPFmin = nextPFMax + nextDir.normalized * -fixedOffset;
				Vector3 nextPRmax = nextPFmax + nextDir.normalized * randomOffset / 2.0f;
				Vector3 nextPRmin = nextPFmin + nextDir.normalized * -randomOffset / 2.0f;
				
				if (fixedOffset > 0){//draw fixed offset if any
					Gizmos.color = Color.white;
					Gizmos.DrawLine(fmax, nextPFmax);
					Gizmos.DrawLine(fmin, nextPFmin);
				}
				if(randomOffset > 0) {//draw random offset if any
					Gizmos.color = Color.yellow;
					Gizmos.DrawLine(rmax, nextPRmax);
					Gizmos.DrawLine(rmin, nextPRmin);
				}
			}
			
			float test = 2.0f;
			Vector3 rA = rmax + dirs[i].normalized * test;
			Vector3 rB = rmin + dirs[i].normalized * -test;
			Gizmos.color = Color.red;
			Gizmos.DrawLine(rmax, rA);
			Gizmos.DrawLine(rmin, rB);
		}
	}
}
