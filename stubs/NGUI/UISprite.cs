// Stand-in for NGUI's UISprite (the UI library is not here): holds its sprite's name and size, draws nothing.
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField]
	private string sprite;
	[SerializeField]
	private int minimumWidth = 2;

	public string spriteName
	{
		get { return sprite; }
		set { sprite = value; }
	}

	public int minWidth
	{
		get { return minimumWidth; }
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}
}
