using UnityEngine;

/// <summary>
/// On a camera anchor of the player's car (the objects tagged "WeaponsCamera" and
/// "CopilotPlayerCamera"): where the camera sits from the anchor, in the anchor's space, when the
/// player aims the primary or the secondary weapon.
/// </summary>
public class CameraAnchorOffsets : MonoBehaviour
{
	public Vector3 primaryWeaponOffset;
	public Vector3 secondaryWeaponOffset;
}
