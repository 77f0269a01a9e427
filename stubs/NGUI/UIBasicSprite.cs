// Stand-in for NGUI's UIBasicSprite (the UI library is not here): holds how it would be drawn, draws nothing.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	public enum Type
	{
		Simple,
		Sliced,
		Tiled,
		Filled,
		Advanced
	}

	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
		Both
	}

	[SerializeField]
	private Type spriteType = Type.Simple;
	[SerializeField]
	private float fill = 1f;

	public Type type
	{
		get { return spriteType; }
		set { spriteType = value; }
	}

	public float fillAmount
	{
		get { return fill; }
		set { fill = Mathf.Clamp01(value); }
	}
}
