/*
 * Turns a set of Bezier splines into one list of world-space points. For each point it precomputes
 * a travel direction (normals), a horizontal side vector (cotgs), the step to the next point and
 * the distance from the start. Lookups reduce their index with BravoMaths.Mod against the point
 * count. isSegment switches between an open path and a closed loop, which changes the end normals,
 * the last step and the total length.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Defines a circuit and gives utils to calculate positions and direction in it easyly
/// </summary>
public class Circuit : MonoBehaviour {
	public int divs = 4;
	public bool isSegment = true;
	public BezierSplineComponent[] circuitSplines;
	public float offset;
	public bool isShort;
	[Tooltip("If a car select this circuit, the next car will choose onf of the circuits contained in forcePaths")]
	public Circuit[] forcePaths;
	[Tooltip("Track non elegible in random races. Only available if selected in campaign")]
	public bool nonElegible;

	//private
	private bool configured;
	private List<Vector3> points = new List<Vector3>();
	private List<Vector3> normals = new List<Vector3>();
	private List<Vector3> dirs = new List<Vector3>();
	private List<Vector3> cotgs = new List<Vector3>();
	private List<float> lengths = new List<float>();
	private List<float> distances = new List<float>();
	
	private void Awake() {
		ConfigCircuit();
	}

	/// <summary>
	/// Builds only once per instance, since both Awake and CarIA.SetNewCircuit call it. Later
	/// spline edits are not picked up.
	/// </summary>
	public void ConfigCircuit() {
		if(configured) {
			return;
		}

		points.Clear();
		normals.Clear();
		dirs.Clear();
		cotgs.Clear();
		lengths.Clear();
		distances.Clear();
		//Each spline piece is a whole circuit
		foreach(BezierSplineComponent spline in circuitSplines) {
			BezierSpline bezierSpline = spline.Spline;
			var pointsToAdd = bezierSpline.GenerateDrawPoints(divs);
			for(int i = 0; i < pointsToAdd.Length; i += 1) {
				Vector3 point = spline.transform.localToWorldMatrix.MultiplyPoint(pointsToAdd[i]); //It takes into acount the scale transform
				points.Add(point);
			}
		}

		ConfigCircuit(points.ToArray());

		configured = true;
	}

	private void ConfigCircuit(Vector3[] _points) {
		for(int i = 0; i < _points.Length; i++) {
			//Calculate normals
			Vector3 normal = Vector3.zero;
			//if circuit is not a segment (it's a closed circle)
			if(!isSegment) {
				// Averaging the step in and the step out gives (next - prev) / 2, a
				// central-difference tangent. At the ends it relies on GetPoint's Mod for i - 1
				// and i + 1.
				normal = (((GetPoint(i + 1) - _points[i]) + (_points[i] - GetPoint(i - 1))) / 2).normalized;
			} else if(i == 0) {
				normal = (GetPoint(i + 1) - _points[i]).normalized;
			} else if(i == _points.Length - 1) {
				normal = (_points[i] - GetPoint(i - 1)).normalized;
			} else {
				normal = (((GetPoint(i + 1) - _points[i]) + (_points[i] - GetPoint(i - 1))) / 2).normalized;
			}
			normals.Add(normal);
			// This is a quarter turn about Y that keeps the height: normal (0,0,1) gives (-1,0,0).
			// That is the opposite side from GetPoint's offset, which turns (0,0,1) into (1,0,0).
			cotgs.Add(new Vector3(-normals[i].z, normals[i].y, normals[i].x));
		}
		//Calculate dirs
		for(int i = 0; i < _points.Length; i ++) {
			Vector3 pointDiff = GetPoint(i + 1) - GetPoint(i);
			dirs.Add(pointDiff.normalized);
			lengths.Add(pointDiff.magnitude);
			distances.Add(i == 0 ? 0 : distances[i - 1] + lengths[i - 1]);
		}
		if(isSegment) {
			var lastPos = dirs.Count - 1;
			// An open path has no step after its last point, so that point reuses the incoming
			// direction and gets zero length.
			dirs[lastPos] = (GetPoint(lastPos) - GetPoint(lastPos - 1)).normalized;
			lengths[lastPos] = 0;
		}
		// Slot 0 now holds the total length: the full loop, or start to last point on a segment.
		// GetDistance treats index 0 as distance 0 and uses this slot as the lap length.
		distances[0] = distances[_points.Length - 1] + lengths[_points.Length - 1];
	}

	public int GetNPoints() {
		if(points != null) {
			return points.Count;
		}
		return 0;
	}

	public Vector3 GetPoint(int _idx) {
		var index = BravoMaths.Mod(_idx, points.Count);
		if(index >= points.Count) {
			Debug.LogError("[ERROR] Bad Index: " + index + " Max: " + (points.Count - 1));
			return Vector3.zero;
		}
		return points[index];
	}

	public Vector3 GetPoint(int _idx, float offset) {
		var point = GetPoint(_idx);
		Vector3 next = GetPoint(_idx + 1) - point;
		next = new Vector3(next.z, next.y, -next.x).normalized;
		return point + next * offset;
	}

	public Vector3[] GetPoints() {
		return points.ToArray();
	}

	public Vector3 GetNormal(int _idx) {
		return normals[BravoMaths.Mod(_idx, points.Count)];
	}

	public Vector3 GetDir(int _idx) {
		return dirs[BravoMaths.Mod(_idx, points.Count)];
	}

	public Vector3 GetCotg(int _idx) {
		var index = BravoMaths.Mod(_idx, points.Count);
		if(index >= points.Count) {
			Debug.LogError("[ERROR] Bad Index: " + index + " Max: " + (points.Count - 1));
			return Vector3.zero;
		}
		return cotgs[index];
	}

	public float GetLength(int _idx) {
		return lengths[BravoMaths.Mod(_idx, points.Count)];
	}

	public float GetDistance(int _idx) {
		if(_idx >= 0)
		return distances[0] * (_idx / distances.Count) + (BravoMaths.Mod(_idx, points.Count) == 0 ? 0 : distances[BravoMaths.Mod(_idx, points.Count)]);
		// Negative indices are measured back from the start. With 10 points 10 units apart and
		// Mod(-1, 10) giving 9, result is 90 and the return is -(0 + (100 - 90)) = -10. Index -10
		// gives -100.
		var result = distances[0] * ((-_idx - 1) / points.Count) + GetDistance(BravoMaths.Mod(_idx, points.Count));
		return (-(distances[0] * Mathf.FloorToInt(result / distances[0]) + (distances[0] - Mathf.Repeat(result, distances[0]))));
	}

	public void SetTransformOnGoalPos(Transform _t, int _idx) {
		var distance = -1.5f * _idx;
		int idx = -1;
		// Slots sit 1.5 units apart behind point 0; the loop walks back to the point at or behind
		// the slot. With points 10 units apart, slot 3 sits at -4.5, so idx stops at -1 and lerp
		// is 0.45 from point 0 toward point -1.
		while(GetDistance(idx) > distance) {
			idx--;
		}

		var lerp = (distance - GetDistance(idx + 1)) / (GetDistance(idx) - GetDistance(idx + 1));
		_t.position = GetPoint(idx + 1) + (GetPoint(idx) - GetPoint(idx + 1)) * lerp;
		_t.rotation = Quaternion.LookRotation(GetPoint(idx + 1) - GetPoint(idx));
		// Even slots shift 0.75 to the transform's right, odd slots to its left.
		_t.Translate(Vector3.right * 0.75f * (_idx % 2 == 0 ? 1 : -1), Space.Self);
		
		Ray ray = new Ray(_t.position, -Vector3.up);
		RaycastHit hit;
		if(Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Water"))) {
			_t.position = hit.point + Vector3.up * 0.1f;
		}
	}

	public void OnDrawGizmos() {
		if(points != null) {
			OnDrawGizmos(0, points.Count);
		}
	}

	public void OnDrawGizmos(int _start, int _end) {
		for(int i = _start; i < _end; i++) {
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(GetPoint(i, 0) - GetCotg(i) * 3, GetPoint(i, 0) + GetCotg(i) * 3);
			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(GetPoint(i, 0), GetPoint(i, 0) + dirs[i] * lengths[i]);
		}
	}
}
