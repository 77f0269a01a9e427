/*
 * Animates a stat bar toward a 0–1 percentage, either through a filled sprite's fill amount or by
 * tweening the front sprite's width against the back sprite, and can also set a stat name label.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UIBar : MonoBehaviour
{
    public UISprite frontBarSp;
    public UISprite backBarSp;

    [SerializeField]
    private UILabel statLbl;


    /// <summary>
    /// Starting empty on each enable lets the next UpdateStatValue animate up from zero.
    /// </summary>
    void OnEnable()
    {
        if (frontBarSp.type == UIBasicSprite.Type.Filled)
        {
            frontBarSp.fillAmount = 0;
        }
        else
        {
            frontBarSp.width = 0;
        }
    }



    public void SetupBar(float _percent = 1.0f, string _statName = null)
    {
        UpdateStatValue(_percent);
        if (_statName != null && statLbl != null)
        {
            statLbl.text = _statName;
        }
    }

    public void UpdateStatName(string _statName)
    {
        statLbl.text = _statName;
    }

    public void UpdateStatValue(float _percent, bool _animated = true)
    {
        float time = _animated ? 0.5f : 0.0f;
        // Stopping any running tween first keeps overlapping updates from fighting over the same
        // property.
        HOTween.Kill(frontBarSp);


        if (frontBarSp.type == UIBasicSprite.Type.Filled)
        {
            HOTween.To(frontBarSp, time, new TweenParms()
                .Prop("fillAmount", _percent)
                .Ease(EaseType.EaseInOutQuad)
            );
        }
        else
        {
            // Width spans from minWidth to the back bar's width; for example, back width 200,
            // minWidth 10 and 0.5 give 10 + floor(95) = 105.
            float fullSize = (backBarSp.width - frontBarSp.minWidth);
            int WidthPercent = frontBarSp.minWidth +(Mathf.FloorToInt(fullSize * _percent));

            HOTween.To ( frontBarSp, time, new TweenParms()
               .Prop("width", WidthPercent)
               .Ease(EaseType.EaseInOutQuad)
            );
        }
    }
}
