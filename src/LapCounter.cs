/*
 * Tracks each registered transform's progress along a Circuit of numbered points and turns that
 * progress into laps, race order, wrong-way and off-track events. Each frame, Update first
 * advances every TargetData. Each TargetData moves its point index forward or back by testing
 * which side of each point's normal plane the target is on. The list is then sorted by index plus
 * fraction, and positions are assigned from that order. currentIdx keeps growing across laps
 * instead of wrapping, so lap counts, race order and ResetTarget all read from it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LapCounter : MonoBehaviour
{

	public Circuit circuit;

	[System.Serializable]
	public class TargetData
	{
		public Transform target;			// A reference to the target we are tracking
		public int		 currentIdx;	// index to the last point of the circuit the target passed through
		public float	 percent;		// Percent [0..1] from the currentIdx to the next point
		public float	 maxDistance;	// the maximum distance the target has reached in this lap
		public int		 maxIdx;		// the maximum progress (+circuit) the target has reached
		public int		 position;		// the position of this target in the race relative to the others

		public float	 circuitOffset = 0;	// The distance from the center of the circuit to the target

		private LapCounter lapCounter;

		public int wrongWayIdx;

		////////////	INIT	////////////
		public TargetData(LapCounter _lapCounter, Transform _transform) {
			lapCounter = _lapCounter;
			target = _transform;
			
			Reset();
		}
		public void Reset() {
			if(lapCounter.circuit == null) { return; }

			currentIdx		= 0;
			// Steps back while the target is behind point 0's plane, so a car placed before the
			// start begins with a negative index and a GetDistance below zero.
			while(Vector3.Dot(target.position - lapCounter.circuit.GetPoint(currentIdx), lapCounter.circuit.GetNormal(currentIdx)) < 0) { currentIdx--; }
			// wrongWayIdx trails the index by two points; Update treats dropping below this mark
			// as driving the wrong way.
			wrongWayIdx = currentIdx - 2;
			percent			= 0;
			maxDistance		= 0;
			maxIdx			= 0;
		}
		/// <summary>
		/// Puts the target at a given point after a respawn. maxIdx and maxDistance are kept, and
		/// any wrong-way state is cleared by raising the event with false.
		/// </summary>
		public void Reset(int _pointIdx) {
			currentIdx		= _pointIdx;
			wrongWayIdx = currentIdx - 2;
			if(lapCounter.onWrongWayChanged != null) {
				lapCounter.onWrongWayChanged(this, false);
			}
			percent			= 0;
		}

		////////////	METHODS		////////////	
		// Gets the current distance to the circuit wp0
		public float GetDistance() {
			// Whole points passed plus the fraction toward the next point; races are sorted by
			// this value, so it keeps rising across laps, e.g. index 23 at 0.5 gives 23.5.
			return currentIdx + percent;
		}
		public float GetRealDistance() {
			if(currentIdx >= 0) {
				return lapCounter.circuit.GetDistance(currentIdx) + lapCounter.circuit.GetLength(currentIdx) * percent;
			}
			return lapCounter.circuit.GetDistance(currentIdx) + lapCounter.circuit.GetLength(currentIdx) * percent;
		}

		// Return the index position (starting at 0)
		public int GetPosition() {
			return position;
		}


		// Gets the progress of this target percent [0..1] of this circuit
		public float GetCircuitPercent() {
			if(lapCounter.circuit == null) { return 0; }

			// Divides by the point count, so the result passes 1 after the first lap: with 10
			// points, index 23 and percent 0.5 give 2.35. Negative progress before the start is
			// clamped to 0.
			return Mathf.Max(0, (float)(currentIdx + percent) / lapCounter.circuit.GetNPoints());
		}

		// Gets the progress of this target percent [0..1] of this lap
		public float GetLapPercent() {
			// currentIdx / GetNPoints is integer division giving completed laps, so 2.35 minus 2
			// leaves 0.35 of the current lap.
			return GetCircuitPercent() - currentIdx / lapCounter.circuit.GetNPoints();
		}
		
		public bool NoWrongWay() {
			return (currentIdx >= wrongWayIdx);
		}

		////////////	UPDATE	////////////
		public void Update() {
			Circuit c = lapCounter.circuit;

			if(c == null) { Debug.LogWarning("[WARNING] No circuit assigned"); return; }
			
			//Advance currentIdx
			while(Vector3.Dot(target.position - 	lapCounter.circuit.GetPoint(currentIdx + 1), 
													lapCounter.circuit.GetNormal(currentIdx + 1)) > 0) 
			{
				// Each pass crosses one point plane, so a fast target can pass several points in
				// one frame and every crossing is handled.
				currentIdx++; 
				maxIdx = Mathf.Max(currentIdx, maxIdx);
				// A lap is reported when the index lands on a multiple of the point count; with 20
				// points, reaching index 40 reports 2 laps.
				if(currentIdx % lapCounter.circuit.GetNPoints() == 0 && lapCounter.onLapCompleted != null) { lapCounter.onLapCompleted(this, currentIdx / lapCounter.circuit.GetNPoints()); }
				// Wrong way stuff
				if(NoWrongWay()) {
					// Trace from index 6 with the mark at 8: index 7 is still below the mark,
					// index 8 equals it and raises the event with false, then the mark resets to
					// 6. Clearing wrong way therefore takes two forward points.
					if(wrongWayIdx == currentIdx && lapCounter.onWrongWayChanged != null) {
						lapCounter.onWrongWayChanged(this, false);
					}
					wrongWayIdx = currentIdx - 2;
				}
			}
			// Steps back while the target is behind its current point's plane; with the loop
			// above, this keeps the target between the planes of currentIdx and currentIdx + 1.
			while(Vector3.Dot(target.position - 	lapCounter.circuit.GetPoint(currentIdx), 
													lapCounter.circuit.GetNormal(currentIdx)) < 0) 
			{
				currentIdx--;	
				// Wrong way stuff
				if(currentIdx < wrongWayIdx) {
					// From index 10 with the mark at 8, backing to 7 is the first drop below the
					// mark, so wrong way is raised once. The mark then sits ahead (9, then 8 at
					// index 6), and the forward loop must reach it to clear the state.
					if(wrongWayIdx == currentIdx + 1 && lapCounter.onWrongWayChanged != null) {
						lapCounter.onWrongWayChanged(this, true);
					}
					wrongWayIdx = currentIdx + 2;
				}
			}
			
			maxDistance= Mathf.Max(GetDistance(),maxDistance);
		
			// Determine circuit offset
			float d = Vector3.Dot(target.position - lapCounter.circuit.GetPoint(currentIdx), lapCounter.circuit.GetDir(currentIdx));
			// d is the target's distance along the segment direction from the current point; the
			// offset is the flat XZ distance from the target to that foot point on the line.
			circuitOffset = LapCounter.NullY((target.position) - (c.GetPoint(currentIdx) + c.GetDir(currentIdx) * d)).magnitude;

			// Determine percent
			float sgn = Vector3.Dot(target.position - lapCounter.circuit.GetPoint(currentIdx), LapCounter.Perp(lapCounter.circuit.GetDir(currentIdx))) > 0.0f ? -1.0f : 1.0f;
			// sgn picks which side of the line the target is on, and both segment ends are shifted
			// along GetCotg by the offset toward that side, so the ratio is measured between
			// shifted endpoints.
			Vector3 ptoIni = lapCounter.circuit.GetPoint(currentIdx)	- lapCounter.circuit.GetCotg(currentIdx) 	* circuitOffset * sgn;
			Vector3 ptoFin = lapCounter.circuit.GetPoint(currentIdx+1)	- lapCounter.circuit.GetCotg(currentIdx+1) 	* circuitOffset * sgn;
			// Flat distance from the shifted start over the shifted segment length; nothing here
			// clamps it to [0..1].
			percent 			=
				LapCounter.NullY((target.position 	- ptoIni) ).magnitude 			/
				LapCounter.NullY((ptoFin 			- ptoIni) ).magnitude;
		}
	}

	[HideInInspector]
	public bool stopUpdatingPositions = false;

	public List<TargetData> data 		= new List<TargetData>();
	public Transform debugTarget;

	/// <summary>
	/// Sorts in descending GetDistance order, so index 0 in data is the leader.
	/// </summary>
	private static Comparison<TargetData> comparisonFunc = delegate(TargetData l1, TargetData l2) {
		return l2.GetDistance().CompareTo(l1.GetDistance());
	};

	public delegate void OnLapCompleted(TargetData _target, int _nLaps);
	public delegate void OnPositionChanged(TargetData _target, int position);
	public delegate void OnTargetOutOfCircuit(TargetData _target, float _offset);
	public delegate void OnWrongWayChanged(TargetData _target, bool _value);
	public delegate void OnResetHandler(TargetData _target, int _targetIndex);

	public event OnLapCompleted onLapCompleted;
	public event OnPositionChanged onPositionChanged;
	public event OnTargetOutOfCircuit onTargetOutOfCircuit;
	public event OnWrongWayChanged onWrongWayChanged;
	public event OnResetHandler onReset;


	////////////	ADD	////////////
	public void AddTarget(Transform _target) {
		// Targets added while no circuit or an empty circuit is assigned are dropped without
		// notice, since TargetData's constructor walks circuit points.
		if(circuit != null && circuit.GetNPoints() > 0) {
			data.Add(new TargetData(this, _target));
		}
	} 
	
	// Update is called once per frame
	void Update () {
		if(circuit == null) { return; }

		// Update targets 
		foreach(TargetData t in data) {
			t.Update();
		}

		// Sort them
		if(!stopUpdatingPositions) {
			// Skipped when stopUpdatingPositions is set, which freezes the list order and the
			// stored positions.
			data.Sort(comparisonFunc);
			for(int i = 0; i < data.Count; i++) {
				// The new position is stored whether or not a listener exists.
				if(i != data[i].position) {
					// The listener runs before the field is written, so it can still read the old
					// value from data[i].position.
					if(onPositionChanged != null) { onPositionChanged(data[i], i); }
					data[i].position = i;
				}
			}
		}

		// Extra events
		if(onTargetOutOfCircuit != null) {
			for(int i = 0; i < data.Count; i++) {
				// Raised every frame while the offset stays above 5, not only once on leaving.
				if(data[i].circuitOffset > 5.0f ) {
					onTargetOutOfCircuit(data[i], data[i].circuitOffset);
				}
			}
		}
	}

	public void OnDrawGizmos() {
		if(circuit == null) { return; }

		foreach(TargetData t in data) {
			// Only the transform held in debugTarget gets gizmos.
			if(t.target.transform != debugTarget) { continue; }

			// Target to wp
			Gizmos.color = Color.white;
			Gizmos.DrawLine(t.target.position, circuit.GetPoint(t.currentIdx + 1));

			for(int i = t.currentIdx; i < t.currentIdx + 2; i++) {
				// wp0 to wp1
				Gizmos.color = (i == t.currentIdx) ? Color.yellow : Color.green;
				// The normal is turned a quarter turn in the XZ plane and scaled by 30 to draw
				// each point's crossing plane as a bar: yellow for the current point, green for
				// the next one.
				Vector3 n = new Vector3(-circuit.GetNormal(i).z, circuit.GetNormal(i).y , circuit.GetNormal(i).x) * 30.0f;
				Gizmos.DrawLine(circuit.GetPoint(i) - n, circuit.GetPoint(i) + n);
			}

			// Wrong way gizmos
			Gizmos.color = Color.red;
			Vector3 n2 = new Vector3(-circuit.GetNormal(t.wrongWayIdx).z, circuit.GetNormal(t.wrongWayIdx).y , circuit.GetNormal(t.wrongWayIdx).x) * 30.0f;
			Gizmos.DrawLine(circuit.GetPoint(t.wrongWayIdx) - n2, circuit.GetPoint(t.wrongWayIdx) + n2);
		}

		circuit.OnDrawGizmos();
	}

	static public Vector3 NullY(Vector3 _v) {
		return new Vector3(_v.x, 0, _v.z);
	}

	/// <summary>
	/// Turns a vector a quarter turn about the Y axis and keeps y; Update uses it to tell which
	/// side of the segment the target is on.
	/// </summary>
	static public Vector3 Perp(Vector3 _v) {
		return new Vector3(-_v.z, _v.y, _v.x);
	}

	public int ResetTarget(Transform _target, out Vector3 _position, out Vector3 _lookDirection)
	{
		// An untracked transform leaves index equal to Count, so the method returns -1 with
		// position zero and look direction forward.
		int index = 0;
		for(; index < data.Count; index++)
		{
			if(data[index].target == _target) break;
		}

		int normalizedIndex = -1;
		_position = Vector3.zero;
		_lookDirection = Vector3.forward;

		if(index < data.Count)
		{
			// Integer division rounds the furthest index reached down to a multiple of divs:
			// maxIdx 37 with divs 10 gives 30.
			normalizedIndex = data[index].maxIdx / circuit.divs * circuit.divs;

			Vector3 point = circuit.GetPoint(normalizedIndex);
			Ray ray = new Ray ( point, -Vector3.up );
			RaycastHit hit = new RaycastHit();
			// Drops the respawn point onto any Floor or Water collider below it; with no hit, the
			// raw circuit point is used.
			if(Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Floor") | 1 << LayerMask.NameToLayer("Water")) )
			{
				point = hit.point;
			}

			_lookDirection = (circuit.GetPoint(normalizedIndex + 1) - circuit.GetPoint(normalizedIndex));

			_position = point;

			_target.position = point;
			_target.rotation = Quaternion.LookRotation(_lookDirection);

			data[index].Reset(normalizedIndex);

			if(onReset != null) onReset(data[index], normalizedIndex);
		}

		return normalizedIndex;
	}

	public TargetData GetTargetData(Transform _t) {
		for(int i = 0; i < data.Count; i++) {
			if(data[i].target == _t ) { return data[i]; }
		}
		return null;
	}

	/// <summary>
	/// Indexes the list directly; after Update's sort this index matches race position, and an
	/// out-of-range value throws.
	/// </summary>
	public TargetData GetTargetData(int _pos) {
		return data[_pos];
	}

}
