using UnityEngine;

/// <summary>
/// On a HUD sight: casts the weapons' rays from the main camera through the point of the screen
/// where the sight is drawn, so that the shots go where the player's finger aims. The spread turns
/// the ray in the camera's x and y as the base caster does in its own.
/// </summary>
public class ReticleWeaponCaster : WeaponTargetCaster
{
	private Camera hudCamera;

	public override RaycastHit GetRaycastHit(Vector2 _spread = default(Vector2))
	{
		RaycastHit hit;
		Physics.Raycast(Camera.main.transform.position, GetRaycastDirection(_spread), out hit, maxCastDistance, castMask);
		return hit;
	}

	public override Vector3 GetRaycastDirection(Vector2 _spread = default(Vector2))
	{
		if (hudCamera == null)
		{
			hudCamera = GameObject.FindGameObjectWithTag("HudCamera").GetComponent<Camera>();
		}
		Camera mainCamera = Camera.main;
		Vector3 viewport = hudCamera.WorldToViewportPoint(transform.position);
		Vector3 direction = mainCamera.ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, 1f)) - mainCamera.transform.position;
		return direction.normalized + mainCamera.transform.TransformDirection(new Vector3(_spread.y, _spread.x));
	}
}
