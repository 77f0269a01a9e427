/*
 * Acts as the single access point for the menu camera and passes each call on to a travelling,
 * orbital, noise or fade helper. Awake registers the static Instance, records the camera's
 * starting field of view, and runs Setup on the four helpers in order before any forwarded call is
 * used. SetFOV is the one behaviour handled here, using HOTween to tween the field of view.
 */
using UnityEngine;
using Holoville.HOTween;

public class MenuCameraController : MonoBehaviour {

    public MenuCameraTraveller traveller;
    public OrbitalCamera orbital;
    public CamNoise noise;
    public CameraFade fade;
    public Camera cam;

    private float camDefaultFov;

    public static MenuCameraController Instance;

    void Awake()
    {
        // A second instance removes only this component and returns before setup, so the first
        // registered instance stays in charge.
        if (Instance != null)
        {
            Debug.LogError("You can't have multiple MenuCameraController instances!");
            Destroy(this);
            return;
        }
        Instance = this;
        // The starting FOV is cached so that SetFOV called with no target can return to it.
        camDefaultFov = cam.fieldOfView;
        traveller.Setup();
        orbital.Setup();
        noise.Setup();
        fade.Setup();
    }

    public void SetFOV(float _time = -1, float _newFov = -1)
    {
        // A value of -1 is the default marker: it means the cached FOV and a 0.1-second tween.
        if (_newFov == -1)
            _newFov = camDefaultFov;
        if (_time == -1)
            _time = 0.1f;

        // Any running tween on the camera is killed first so two tweens don't fight over
        // fieldOfView.
        HOTween.Kill(cam);
        HOTween.To(cam, _time, new TweenParms().Prop("fieldOfView", _newFov));
    }

    public void InstantFocusOn(Transform _target = null, Vector3 _positionOffset = new Vector3(), Vector3 _rotationOffset = new Vector3(), float _cameraDistance = -1)
    {
        traveller.InstantFocusOn(_target, _positionOffset, _rotationOffset, _cameraDistance);
    }

    public float FocusOn(System.Action _callback = null, AudioClip _clip = null, Transform _target = null, Vector3 _positionOffset = new Vector3(), Vector3 _rotationOffset = new Vector3(), float _cameraDistance = -1f, float _time = 1f, EaseType _easing = EaseType.EaseOutCubic)
    {
        // This returns whatever value traveller.FocusOn reports for the move.
        return traveller.FocusOn(_callback, _clip, _target, _positionOffset, _rotationOffset, _cameraDistance, _time, _easing);
    }

    public void ResetTraveller()
    {
        traveller.Reset();
    }

    public void ResetOrbital()
    {
        orbital.Reset();
    }

    public float ClampHeight(float _angle)
    {
        return orbital.ClampHeight(_angle);
    }

    public void SetNoise(float _noise, float _time)
    {
        noise.SetNoise(_noise, _time);
    }

    public void ResetNoise()
    {
        noise.ResetNoise();
    }

    public void SetScreenOverlayColor(Color _newScreenOverlayColor)
    {
        fade.SetScreenOverlayColor(_newScreenOverlayColor);
    }

    public void StartFade(Color _newScreenOverlayColor, float _fadeDuration)
    {
        fade.StartFade(_newScreenOverlayColor, _fadeDuration);
    }

    public void ScreenFlash(Color _newScreenOverlayColor, float _fadeInTime, float _timeOnColor, float _fadeOutTime)
    {
        fade.ScreenFlash(_newScreenOverlayColor, _fadeInTime, _timeOnColor, _fadeOutTime);
    }
}
