// Stand-in for NGUI's UITexture (the UI library is not here): holds its texture and draws nothing.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField]
	private Texture texture;

	public Texture mainTexture
	{
		get { return texture; }
		set { texture = value; }
	}
}
