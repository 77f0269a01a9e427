using System;
using UnityEngine;

/// <summary>
/// A chain of cubic Bezier segments in its component's local space. Distances follow the arc
/// length, read from a table of dense samples that is rebuilt whenever the points change.
/// </summary>
[Serializable]
public class BezierSpline : BaseSpline
{
	private const int SamplesPerSegment = 256;

	// Anchor, its out handle, the next anchor's in handle, the next anchor, and so on: 3n+1
	// points for n segments.
	public Vector3[] points = new Vector3[0];

	[NonSerialized]
	private Vector3[] tablePoints;

	// Arc length from the start at each sample, SamplesPerSegment samples per segment.
	[NonSerialized]
	private float[] table;

	public override float Length
	{
		get
		{
			float[] lengths = Table();
			return lengths[lengths.Length - 1];
		}
	}

	/// <summary>
	/// divisions points per segment, evenly in its parameter, plus the last anchor; 1 gives the
	/// anchors.
	/// </summary>
	public Vector3[] GenerateDrawPoints(int divisions)
	{
		int segments = Segments();
		if (segments == 0)
		{
			return points == null ? new Vector3[0] : (Vector3[])points.Clone();
		}
		divisions = Mathf.Max(divisions, 1);
		Vector3[] result = new Vector3[segments * divisions + 1];
		for (int i = 0; i < result.Length; i++)
		{
			result[i] = Point((float)i / divisions);
		}
		return result;
	}

	protected override Vector3 PositionAt(float distance)
	{
		return Point(ParameterAt(distance));
	}

	protected override Vector3 TangentAt(float distance)
	{
		float u = ParameterAt(distance);
		Vector3 tangent = Derivative(u);
		if (tangent.sqrMagnitude < 1e-10f)
		{
			// A handle lying on its anchor: the curve leaves the anchor toward the next points.
			tangent = Point(Mathf.Min(u + 1e-3f, Segments())) - Point(Mathf.Max(u - 1e-3f, 0f));
		}
		return tangent.normalized;
	}

	private int Segments()
	{
		return points == null || points.Length < 4 ? 0 : (points.Length - 1) / 3;
	}

	// u runs from 0 to the number of segments; its whole part picks the segment.
	private Vector3 Point(float u)
	{
		int segments = Segments();
		if (segments == 0)
		{
			return points != null && points.Length > 0 ? points[0] : Vector3.zero;
		}
		int i = Mathf.Clamp((int)u, 0, segments - 1);
		float t = Mathf.Clamp01(u - i);
		float s = 1f - t;
		return s * s * s * points[3 * i] + 3f * s * s * t * points[3 * i + 1] + 3f * s * t * t * points[3 * i + 2] + t * t * t * points[3 * i + 3];
	}

	private Vector3 Derivative(float u)
	{
		int segments = Segments();
		if (segments == 0)
		{
			return Vector3.zero;
		}
		int i = Mathf.Clamp((int)u, 0, segments - 1);
		float t = Mathf.Clamp01(u - i);
		float s = 1f - t;
		return 3f * s * s * (points[3 * i + 1] - points[3 * i]) + 6f * s * t * (points[3 * i + 2] - points[3 * i + 1]) + 3f * t * t * (points[3 * i + 3] - points[3 * i + 2]);
	}

	private float ParameterAt(float distance)
	{
		float[] lengths = Table();
		int hi = lengths.Length - 1;
		if (hi == 0 || distance <= 0f)
		{
			return 0f;
		}
		if (distance >= lengths[hi])
		{
			return Segments();
		}
		int lo = 0;
		while (hi - lo > 1)
		{
			int mid = (lo + hi) / 2;
			if (lengths[mid] <= distance)
			{
				lo = mid;
			}
			else
			{
				hi = mid;
			}
		}
		float span = lengths[hi] - lengths[lo];
		float f = span > 0f ? (distance - lengths[lo]) / span : 0f;
		return (lo + f) / SamplesPerSegment;
	}

	private float[] Table()
	{
		if (table != null && SamePoints())
		{
			return table;
		}
		tablePoints = points == null ? null : (Vector3[])points.Clone();
		int samples = Segments() * SamplesPerSegment;
		table = new float[samples + 1];
		Vector3 last = Point(0f);
		for (int k = 1; k <= samples; k++)
		{
			Vector3 p = Point((float)k / SamplesPerSegment);
			table[k] = table[k - 1] + (p - last).magnitude;
			last = p;
		}
		return table;
	}

	private bool SamePoints()
	{
		if (points == null || tablePoints == null)
		{
			return points == tablePoints;
		}
		if (points.Length != tablePoints.Length)
		{
			return false;
		}
		for (int i = 0; i < points.Length; i++)
		{
			if (!points[i].Equals(tablePoints[i]))
			{
				return false;
			}
		}
		return true;
	}
}
