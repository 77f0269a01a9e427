// Stand-in for NGUI's UITexture (the UI library is not here): holds its texture and draws nothing.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	[SerializeField]
	private Texture texture;
	[SerializeField]
	private Rect textureRect = new Rect(0f, 0f, 1f, 1f);
	[SerializeField]
	private float ratio = 1f;

	public Texture mainTexture
	{
		get { return texture; }
		set { texture = value; }
	}

	public Rect uvRect
	{
		get { return textureRect; }
		set { textureRect = value; }
	}

	public float aspectRatio
	{
		get { return ratio; }
		set { ratio = value; }
	}
}
