using UnityEngine;

/// <summary>
/// On the enemy car: the objects that mark its weak parts, seen through the body while the x-ray
/// power-up is on and hidden otherwise.
/// </summary>
public class WeakPartsXRay : MonoBehaviour
{
	public GameObject[] xRayObjects;

	private void Awake()
	{
		ToggleObjects(false);
	}

	public void ToggleObjects(bool _show)
	{
		foreach (GameObject xRayObject in xRayObjects)
		{
			xRayObject.SetActive(_show);
		}
	}
}
