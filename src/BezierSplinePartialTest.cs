/*
 * Moves this object along a partial iterator over m_spline each frame, placing it at the
 * iterator's position and turning it to face the tangent.
 */
using UnityEngine;

public class BezierSplinePartialTest : MonoBehaviour
{
	public				BezierSplineComponent m_spline;
	private				BaseSpline.SplineIterator m_iter;
	public				float m_speed = 1;
	public				Vector3 m_up = Vector3.up;

	private void Awake()
	{
		m_iter = m_spline.Spline.GetPartialIterator(0,1);
	
		m_iter.SetTransform(m_spline.transform);
	}

	private void Update()
	{
		m_iter.Iterate(m_speed * Time.deltaTime);
		transform.position = m_iter.GetPosition();
		// LookRotation points forward along the tangent, with m_up as the up hint.
		transform.rotation = Quaternion.LookRotation(m_iter.GetTangent(), m_up);
	}

}
