// Stand-in for NGUI's UIButton (the UI library is not here): keeps its sprite name and click callbacks;
// a click, the OnClick message that NGUI's input camera sends, runs them while the button is enabled.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public string normalSprite;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	private void OnClick()
	{
		if (enabled)
		{
			EventDelegate.Execute(onClick);
		}
	}
}
