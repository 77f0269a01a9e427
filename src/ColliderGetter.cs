/*
 * Exposes an inspector-assigned skinned mesh renderer and root transform to other scripts.
 */
using UnityEngine;

public class ColliderGetter : MonoBehaviour
{
	public SkinnedMeshRenderer skinnedMesh;
	public Transform root;

	public SkinnedMeshRenderer GetSkinnedMesh()
	{
		return skinnedMesh;
	}
}
