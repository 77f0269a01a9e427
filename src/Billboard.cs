/*
 * Turns the object every frame to face the same way as the camera, or only to match its heading
 * when vertical, so a flat sprite stays parallel to the screen.
 */
using UnityEngine;

public class Billboard : MonoBehaviour 
{
	public Transform cameraTransform;
	public bool isVerticalBillboard;
		
	private Transform myTransform;

	void Start()
	{
		if(cameraTransform == null)
		{
			cameraTransform = Camera.main.transform;
		}

		myTransform = transform;

	}

	// Update is called once per frame
	void LateUpdate () 
	{
		// LateUpdate runs after the other Update calls, so the camera has already moved this
		// frame.
		if(isVerticalBillboard == false)
		{
			if(cameraTransform != null)
			{
				myTransform.rotation = Quaternion.LookRotation(cameraTransform.forward);
			}
		}
		else
		{
			myTransform.rotation = Quaternion.LookRotation(cameraTransform.forward);

			Vector3 newAngle = myTransform.eulerAngles;
			// Zeroing the x angle removes pitch, so the object stays upright and turns only about
			// the world vertical axis.
			newAngle.x = 0.0f;

			myTransform.eulerAngles = newAngle;
		}
	}
}
