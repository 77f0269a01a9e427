// Stand-in for NGUI's UIGrid (the UI library is not here): places its active children in a row or a column.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;

	public void AddChild(Transform child)
	{
		if (child != null)
		{
			child.parent = transform;
			Reposition();
		}
	}

	// A row runs right from x 0, a column down from y 0, one cell apart; the pivot's point of the span
	// of the children is then put at the grid's origin.
	public void Reposition()
	{
		List<Transform> items = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.gameObject.activeSelf)
			{
				items.Add(child);
			}
		}
		bool row = arrangement == Arrangement.Horizontal;
		float spanX = row ? (items.Count - 1) * cellWidth : 0f;
		float spanY = row ? 0f : (items.Count - 1) * cellHeight;
		float fx = (int)pivot % 3 * 0.5f;
		float fy = (int)pivot / 3 * 0.5f;
		for (int i = 0; i < items.Count; i++)
		{
			Vector3 p = items[i].localPosition;
			p.x = (row ? i * cellWidth : 0f) - fx * spanX;
			p.y = (row ? 0f : -i * cellHeight) + fy * spanY;
			items[i].localPosition = p;
		}
	}
}
