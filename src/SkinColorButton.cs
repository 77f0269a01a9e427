/*
 * Shows a color swatch button. Its frame turns green when owned, its light shows when equipped,
 * and it scales up to 1.2 when selected. Both Setup overloads apply all states at once and set the
 * selection without animation.
 */
using UnityEngine;
using Holoville.HOTween;

public class SkinColorButton : MonoBehaviour
{
	[SerializeField]
	private UISprite frameSp;
	
	[SerializeField]
	private UISprite colorSp;
	
	[SerializeField]
	private UISprite lightSp;

	private Color NOT_OWNED_COLOR = Color.white;
	private Color OWNED_COLOR = new Color(0, .75f, 0);
	
	
	public void Setup(Color _color, bool _isOwned, bool _isSelected, bool _isEquipped)
	{
		SetColor(_color);
		Setup(_isOwned, _isSelected, _isEquipped);
	}
	
	public void Setup(bool _isOwned, bool _isSelected, bool _isEquipped)
	{
		SetOwned(_isOwned);
		SelectButton(_isSelected, false);
		SetEquipped(_isEquipped);
	}
	
	public void SetColor(Color _color)
	{
		colorSp.color = _color;
	}
	
	public void SetOwned(bool _isOwned)
	{
		frameSp.color = _isOwned? OWNED_COLOR : NOT_OWNED_COLOR;
	}
	
	public void SetEquipped(bool _isEquipped)
	{
		lightSp.enabled = _isEquipped;
	}
	
	public void SelectButton(bool _isSelected, bool _animated = true)
	{
		// Kills running tweens on this transform first, so a new selection doesn't compete with an
		// unfinished one. With _animated false the duration is 0 and the scale jumps.
		HOTween.Kill(transform);
		float animTime = _animated? 1f : 0f;
		
		if(_isSelected)
		{
			HOTween.To(transform, animTime, new TweenParms().Prop("localScale", Vector3.one * 1.2f).Ease(EaseType.EaseOutBack));
		}
		else
		{
			HOTween.To(transform, animTime, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBounce));
		}
	}
}
