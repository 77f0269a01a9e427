/*
 * Toggle control: clicking the background flips value, whose setter tweens the thumb's colour and
 * position, plays a sound and raises onSwitchChange. Click handling is bound only while the
 * component is enabled.
 */
using UnityEngine;
using Holoville.HOTween;

public class UISwitch : MonoBehaviour {

    public delegate void OnSwitchChange(UISwitch _switch, bool _value);
    public event OnSwitchChange onSwitchChange;

    [SerializeField]
    private AudioClip toggleClip;
    [SerializeField]
    private UISprite backgroundSp;
    [SerializeField]
    private UISprite thumbSp;
    [SerializeField]
    private UISprite lightSp;

    public Vector3 offPosition = Vector3.left;
    public Vector3 onPosition = Vector3.right;

    public Color offColor = Color.white;
    public Color onColor = Color.green;

    /// <summary>
    /// Starts false; the thumb is not moved to offPosition until value first changes.
    /// </summary>
    private bool isOn;

    public bool value
    {
        get
        {
            return isOn;
        }
        set
        {
            // Assigning the current value does nothing, so no sound or event fires on redundant
            // sets.
            if ( value != isOn )
            {
                isOn = value;

                // Killing both tween targets lets a rapid second toggle start from the thumb's
                // current state.
                HOTween.Kill(thumbSp);
                HOTween.Kill(thumbSp.transform);

                Vector3 position = isOn ? onPosition : offPosition;
                Color color = isOn ?  onColor : offColor;

                // Time-scale independent, so the switch still animates when the time scale is
                // zero, for example while paused.
                HOTween.To(thumbSp, 0.1f, new TweenParms()
                    .Prop("color", color)
                    .UpdateType(UpdateType.TimeScaleIndependentUpdate)
                );
                HOTween.To(thumbSp.transform, 0.1f, new TweenParms()
                    .Prop("localPosition", position)
                    .UpdateType(UpdateType.TimeScaleIndependentUpdate)
                );
                SoundManager.Instance.PlaySound(toggleClip,false);

                if ( onSwitchChange != null )
                {
                    onSwitchChange(this, isOn);
                }
            }
        }
    }
	
    void OnEnable()
    {
        UIEventListener.Get(backgroundSp.gameObject).onClick += OnBgTouch;
    }

    void OnDisable()
    {
        UIEventListener.Get(backgroundSp.gameObject).onClick -= OnBgTouch;
    }

    void OnBgTouch(GameObject _target)
    {
        value = !value;
    }
}
