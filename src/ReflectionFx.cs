using UnityEngine;

/// <summary>
/// Planar reflections for the camera it sits on: each frame a hidden camera, mirrored below the
/// surface of the reflective objects, renders into a texture that the reflective materials read as
/// _ReflectionTex.
/// </summary>
public class ReflectionFx : MonoBehaviour
{
	public Transform[] reflectiveObjects;
	public Material[] reflectiveMaterials;
	public int reflectionMask = -1;
	public int textureSize = 256;

	private Camera reflectionCamera;

	private void OnEnable()
	{
		if (reflectionCamera != null) return;
		reflectionCamera = new GameObject("ReflectionCamera").AddComponent<Camera>();
		reflectionCamera.enabled = false;
		reflectionCamera.targetTexture = new RenderTexture(textureSize, textureSize, 16);
		foreach (Material material in reflectiveMaterials)
			material.SetTexture("_ReflectionTex", reflectionCamera.targetTexture);
	}

	private void LateUpdate()
	{
		if (reflectiveObjects.Length == 0) return;
		// The surface lies at the height of the first reflective object.
		float height = reflectiveObjects[0].position.y;
		Vector3 position = transform.position;
		Vector3 forward = transform.forward;
		reflectionCamera.transform.position = new Vector3(position.x, 2f * height - position.y, position.z);
		reflectionCamera.transform.rotation = Quaternion.LookRotation(new Vector3(forward.x, -forward.y, forward.z));
		reflectionCamera.fieldOfView = camera.fieldOfView;
		reflectionCamera.nearClipPlane = camera.nearClipPlane;
		reflectionCamera.farClipPlane = camera.farClipPlane;
		reflectionCamera.cullingMask = reflectionMask;
		reflectionCamera.Render();
	}

	private void OnDestroy()
	{
		if (reflectionCamera != null) Destroy(reflectionCamera.gameObject);
	}
}
