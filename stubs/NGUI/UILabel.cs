// Stand-in for NGUI's UILabel (the UI library is not here): holds its text and draws nothing.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField]
	private string labelText = string.Empty;

	public string text
	{
		get { return labelText; }
		set { labelText = value; }
	}
}
