// Stand-in for NGUI's UITable (the UI library is not here): stacks its active children down from its
// origin, each taking its widget's height, on the Update after repositionNow is set.
using UnityEngine;

public class UITable : MonoBehaviour
{
	public bool repositionNow;

	private void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	private void Reposition()
	{
		float top = 0f;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			UIWidget widget = child.GetComponent<UIWidget>();
			if (widget == null)
			{
				widget = child.GetComponentInChildren<UIWidget>();
			}
			float height = widget != null ? widget.height : 0f;
			Vector3 p = child.localPosition;
			p.y = top - height * 0.5f;
			child.localPosition = p;
			top -= height;
		}
	}
}
