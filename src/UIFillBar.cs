/*
 * Minimal bar that writes a percentage straight into a filled sprite's fill amount, without any
 * tween.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UIFillBar : MonoBehaviour
{
    public UISprite frontBarSp;

    public void SetupBar(float _percent = 1.0f)
    {
        UpdateStatValue(_percent, false);
    }

    public void UpdateStatValue(float _percent, bool _animated = true)
    {
        frontBarSp.fillAmount = (_percent);
    }
}
