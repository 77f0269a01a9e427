// Stand-in for NGUI's UIWidget (the UI library is not here): holds its colour and size and draws nothing.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight
	}

	[SerializeField]
	private Color widgetColor = Color.white;
	[SerializeField]
	private int widgetWidth = 100;
	[SerializeField]
	private int widgetHeight = 100;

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

	public int width
	{
		get { return widgetWidth; }
		set { widgetWidth = value; }
	}

	public int height
	{
		get { return widgetHeight; }
		set { widgetHeight = value; }
	}

	public Vector2 localSize
	{
		get { return new Vector2(widgetWidth, widgetHeight); }
	}

	// Lays the widget out by its anchors against the virtual screen (the root size, centred on the
	// origin): size and centre. A pair of edges whose anchors are both zero is not anchored.
	public void UpdateAnchors()
	{
		Vector2 screen = NGUITools.GetRootSize(null);
		Vector3 p = transform.localPosition;
		if (IsSet(leftAnchor) || IsSet(rightAnchor))
		{
			float left = Edge(leftAnchor, screen.x);
			float right = Edge(rightAnchor, screen.x);
			widgetWidth = Mathf.Max(0, Mathf.RoundToInt(right - left));
			p.x = (left + right) * 0.5f;
		}
		if (IsSet(bottomAnchor) || IsSet(topAnchor))
		{
			float bottom = Edge(bottomAnchor, screen.y);
			float top = Edge(topAnchor, screen.y);
			widgetHeight = Mathf.Max(0, Mathf.RoundToInt(top - bottom));
			p.y = (bottom + top) * 0.5f;
		}
		transform.localPosition = p;
	}

	private static bool IsSet(AnchorPoint anchor)
	{
		return anchor.relative != 0f || anchor.absolute != 0;
	}

	private static float Edge(AnchorPoint anchor, float size)
	{
		return (anchor.relative - 0.5f) * size + anchor.absolute;
	}
}
