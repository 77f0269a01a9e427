// Stand-in for NGUI's UIPanel (the UI library is not here): holds its own alpha and draws nothing.
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField]
	private float panelAlpha = 1f;

	public override float alpha
	{
		get { return panelAlpha; }
		set { panelAlpha = Mathf.Clamp01(value); }
	}
}
