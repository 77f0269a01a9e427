// Stand-in for NGUI's UIWrapContent (the UI library is not here): lines its items up in a row.
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
	public int itemSize = 100;

	// Puts the active children one item size apart from x 0, in their order. The flag of the game's copy
	// of the library changes nothing here.
	public void SortBasedOnScrollMovement(bool flag)
	{
		int index = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.gameObject.activeSelf)
			{
				child.localPosition = new Vector3(index * itemSize, 0f, 0f);
				index++;
			}
		}
	}
}
