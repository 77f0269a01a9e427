// Stand-in for NGUI's NGUITools (the UI library is not here): the helpers the game calls.
using UnityEngine;

public static class NGUITools
{
	// Copies the prefab under the parent, at its origin, on its layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		if (parent != null)
		{
			Attach(parent, go);
		}
		return go;
	}

	public static GameObject AddExistingChild(GameObject parent, GameObject go)
	{
		if (parent != null && go != null)
		{
			Attach(parent, go);
		}
		return go;
	}

	private static void Attach(GameObject parent, GameObject go)
	{
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	public static GameObject GetRoot(GameObject go)
	{
		return go == null ? null : go.transform.root.gameObject;
	}

	// Nothing is drawn, so every root has the same virtual screen size.
	public static Vector2 GetRootSize(UIRoot root)
	{
		return new Vector2(1280f, 720f);
	}

	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T c = go.GetComponent<T>();
		if (c == null)
		{
			c = go.AddComponent<T>();
		}
		return c;
	}
}
