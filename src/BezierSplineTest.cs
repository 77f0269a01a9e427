/*
 * Moves this object along m_spline with a full iterator each frame, facing the tangent, and
 * records the measured speed in m_curspeed.
 */
using UnityEngine;

public class BezierSplineTest : MonoBehaviour
{
	public				BezierSplineComponent m_spline;
	private				BaseSpline.SplineIterator m_iter;
	public				float m_speed = 1;
	public				Vector3 m_up = Vector3.up;
	public				float m_curspeed;

	private void Awake()
	{
		m_iter = m_spline.Spline.GetIterator();
	
		m_iter.SetTransform(m_spline.transform);
	}

	private void Update()
	{
		m_iter.Iterate(m_speed * Time.deltaTime);
		Vector3 oldpos = transform.position;
		transform.position = m_iter.GetPosition();
		transform.rotation = Quaternion.LookRotation(m_iter.GetTangent(), m_up);

		// Distance moved this frame over frame time, e.g. 0.05 units in 0.02 s gives 2.5.
		m_curspeed = (transform.position - oldpos).magnitude / Time.deltaTime;
	}

}
