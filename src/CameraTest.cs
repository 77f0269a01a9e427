/*
 * Puts the camera in defense mode around an enemy on wake. While the left mouse button is held, it
 * sends a recoil at most once every 0.05 seconds.
 */
using UnityEngine;

public class CameraTest : MonoBehaviour
{
	public CameraController cameraController;
	public Transform enemy;

	public Transform referencePosition;

	float recoilCounter = 0;
	// Use this for initialization
	private void Awake () 
	{
		cameraController.GoDefense(referencePosition, enemy, new Vector3(0f, 0.5f, -0.7f), Vector3.zero, true, 0f, false, 0);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(Input.GetMouseButton(0))
		{
			if(recoilCounter<=0f)
			{
				// -1.5 times a random 0.2 to 0.6 gives a y offset between -0.3 and -0.9.
				cameraController.Recoil(new Vector2(0f, -1.5f * Random.Range(0.2f, 0.6f)));
				recoilCounter = 0.05f;
			}
			// The timer only counts down while the button is held, so releasing the button pauses
			// it.
			recoilCounter-= Time.deltaTime;
		}
	}
}
