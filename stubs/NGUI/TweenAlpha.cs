// Stand-in for NGUI's TweenAlpha (the UI library is not here): fades the alpha of its widget or panel.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void Sample(float t)
	{
		UIRect rect = GetComponent<UIRect>();
		if (rect == null)
		{
			rect = GetComponentInChildren<UIRect>();
		}
		if (rect != null)
		{
			rect.alpha = Mathf.Lerp(from, to, t);
		}
	}
}
