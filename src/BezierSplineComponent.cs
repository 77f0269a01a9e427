using UnityEngine;

/// <summary>
/// Holds a Bezier spline; this object's transform is the spline's space.
/// </summary>
public class BezierSplineComponent : MonoBehaviour
{
	[SerializeField]
	private BezierSpline spline = new BezierSpline();

	public BezierSpline Spline
	{
		get { return spline; }
	}
}
