/*
 * Scales a sprite's width to a fraction of the width captured in SetupBar, which must run first,
 * and tints the sprite from a gradient.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UISizeBar : MonoBehaviour
{
    public UISprite frontBarSp;

    public Gradient gradient;

    private float originalSize;

    public void SetupBar(float _percent = 1.0f)
    {
        originalSize = frontBarSp.localSize.x;
        UpdateStatValue(_percent, false);
    }

    public void UpdateStatValue(float _percent, bool _animated = true)
    {
        frontBarSp.SetDimensions((int)(originalSize * _percent),(int)frontBarSp.localSize.y);
        // The gradient runs reversed: a full bar samples 0 and an empty bar samples 1.
        frontBarSp.color = gradient.Evaluate(1 - _percent);
    }
}
