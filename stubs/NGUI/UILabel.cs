// Stand-in for NGUI's UILabel (the UI library is not here): holds its text and colours and draws nothing.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField]
	private string labelText = string.Empty;
	[SerializeField]
	private Color outlineColor = Color.black;
	[SerializeField]
	private Color bottomColor = new Color(0.7f, 0.7f, 0.7f);

	public string text
	{
		get { return labelText; }
		set { labelText = value; }
	}

	public Color effectColor
	{
		get { return outlineColor; }
		set { outlineColor = value; }
	}

	public Color gradientBottom
	{
		get { return bottomColor; }
		set { bottomColor = value; }
	}
}
