/*
 * Rotates by the raw horizontal and vertical axes at cameraSpeed degrees per second, then zeroes
 * the z angle so the camera never rolls.
 */
using UnityEngine;

public class JalvazoTestCamera : MonoBehaviour {

	public float cameraSpeed = 10.0f;

	void Update()
	{
		float _hor = Input.GetAxisRaw("Horizontal");
		float _ver = Input.GetAxisRaw("Vertical");

		transform.Rotate(Vector3.up * _hor + Vector3.right * _ver * -1.0f, Time.deltaTime * cameraSpeed);
		transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, 0.0f);
	}
}
