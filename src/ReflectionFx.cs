using UnityEngine;

/// <summary>
/// Planar reflections for the camera it sits on, read by the reflective materials. The rendering
/// is not rebuilt here: it holds the materials and objects that its callers hand on and switch off.
/// </summary>
public class ReflectionFx : MonoBehaviour
{
	public Transform[] reflectiveObjects;
	public Material[] reflectiveMaterials;
}
