// Stand-in for NGUI's UIWidget (the UI library is not here): holds its colour and draws nothing.
using UnityEngine;

public class UIWidget : UIRect
{
	[SerializeField]
	private Color widgetColor = Color.white;

	public Color color
	{
		get { return widgetColor; }
		set { widgetColor = value; }
	}

	public override float alpha
	{
		get { return widgetColor.a; }
		set { widgetColor.a = value; }
	}
}
