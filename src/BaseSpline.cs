using UnityEngine;

/// <summary>
/// A curve measured by its length. Distances are in the spline's own units (its points' space);
/// an iterator maps positions and tangents through the transform it is given.
/// </summary>
public abstract class BaseSpline
{
	public abstract float Length { get; }

	// Local position and unit direction at a distance from the start, clamped to the ends.
	protected abstract Vector3 PositionAt(float distance);

	protected abstract Vector3 TangentAt(float distance);

	public SplineIterator GetIterator()
	{
		return new SplineIterator(this, 0f, 1f);
	}

	/// <summary>
	/// The window between two fractions of the length; from greater than to runs it backwards.
	/// </summary>
	public SplineIterator GetPartialIterator(float from, float to)
	{
		return new SplineIterator(this, Mathf.Clamp01(from), Mathf.Clamp01(to));
	}

	/// <summary>
	/// A position along the spline (or a window of it). It stops at the ends: iterating past the
	/// end leaves it at the end, where GetOffsetPercent is exactly 1.
	/// </summary>
	public class SplineIterator
	{
		private BaseSpline spline;
		private float from;
		private float to;
		private float offset;
		private Transform space;

		public SplineIterator(BaseSpline _spline, float _from, float _to)
		{
			spline = _spline;
			from = _from;
			to = _to;
		}

		public void SetTransform(Transform _transform)
		{
			space = _transform;
		}

		public void Iterate(float _distance)
		{
			SetOffset(offset + _distance);
		}

		public void SetOffset(float _distance)
		{
			offset = Mathf.Clamp(_distance, 0f, WindowLength());
		}

		public void SetOffsetPercent(float _t)
		{
			offset = Mathf.Clamp01(_t) * WindowLength();
		}

		public float GetOffsetPercent()
		{
			float window = WindowLength();
			return window > 0f ? Mathf.Clamp01(offset / window) : 1f;
		}

		public Vector3 GetPosition()
		{
			Vector3 p = spline.PositionAt(Distance());
			return space == null ? p : space.TransformPoint(p);
		}

		public Vector3 GetTangent()
		{
			float d = Distance();
			Vector3 tangent = spline.TangentAt(d);
			if (to < from)
			{
				tangent = -tangent;
			}
			if (space == null)
			{
				return tangent;
			}
			Vector3 p = spline.PositionAt(d);
			return (space.TransformPoint(p + tangent) - space.TransformPoint(p)).normalized;
		}

		private float WindowLength()
		{
			return Mathf.Abs(to - from) * spline.Length;
		}

		private float Distance()
		{
			float length = spline.Length;
			float along = Mathf.Min(offset, Mathf.Abs(to - from) * length);
			return from * length + (to < from ? -along : along);
		}
	}
}
