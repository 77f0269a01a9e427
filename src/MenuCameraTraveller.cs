/*
 * Moves the menu camera rig between a focus target and its starting pose, either by HOTween tweens
 * or instantly. Setup must run first, since it caches the controller, the camera and the rig's
 * starting distance, position and rotation that later calls return to. The rig transform carries
 * position and rotation, while the child camera's local z carries the distance. Tweens on both are
 * killed before each move so moves never overlap. When a move ends, TweenComplete gives control to
 * the controller's orbital mode after returning home, or to its noise mode while focused, and then
 * fires any stored callback.
 */
using UnityEngine;
using Holoville.HOTween;

public class MenuCameraTraveller : MonoBehaviour
{
	[SerializeField] private AudioClip camMoveClip;

	private Transform mainCam;
    private float initialDistance;
    private Vector3 initialPosition;
    private Vector3 initialRot;
    private float focusDistance;
    private Vector3 focusPosition;
    private Vector3 focusRotation;
    private bool isFocusing;
    private System.Action callback;
    private MenuCameraController camController;
    
    public void Setup()
    {
        camController       = MenuCameraController.Instance;
        mainCam             = camController.cam.transform;
        // The distance is the camera's local z inside the rig, which every move sets as (0, 0,
        // distance).
        initialDistance     = mainCam.localPosition.z;
        initialPosition     = transform.localPosition;
        initialRot          = transform.localEulerAngles;
        callback            = null;
    }

    void OnDestroy()
    {
        HOTween.Kill(transform);
        HOTween.Kill(mainCam);
    }

    void TweenComplete()
    {
        // Orbit is reset and re-enabled only after a return home, and noise runs only while
        // focused, so this method never enables both.
        if (!isFocusing)
            camController.ResetOrbital();

        camController.orbital.enabled   = !isFocusing;
        camController.noise.enabled     = isFocusing;

        var _pending = callback;

        // Cleared before invoking so a later completion cannot fire the same callback twice.
        callback = null;

        // The callback is cleared before it is invoked, so a later completion cannot fire the same
        // callback twice.
        if (_pending != null)
            _pending();
    }

    public void InstantFocusOn(Transform _target = null, Vector3 _positionOffset = default(Vector3), Vector3 _rotationOffset = default(Vector3), float _cameraDistance = -1)
    {
        // A null target means returning to the starting pose, and that request does nothing while
        // the orbital mode is enabled.
        var _useCamController   = _target == null;

        if (_useCamController && camController.orbital.enabled)
            return;

        callback                = null;
        isFocusing              = !_useCamController;

        if (isFocusing)
        {
            if (_cameraDistance > 0)
                _cameraDistance = initialDistance;

            focusDistance       = _cameraDistance;
            focusPosition       = _target.position + _positionOffset;
            focusRotation       = _target.eulerAngles + _rotationOffset;
        }
        else
        {
            focusDistance       = initialDistance;
            focusPosition       = initialPosition;
            focusRotation       = Quaternion.LookRotation(focusPosition - mainCam.position).eulerAngles;
            // Pitch is negated before and after ClampHeight, and roll is zeroed, so the home
            // rotation faces the initial position within the controller's height limits.
            focusRotation.x     = -camController.ClampHeight(-focusRotation.x);
            focusRotation.z     = 0;
        }

        HOTween.Kill(transform);
        HOTween.Kill(mainCam);

        transform.localPosition         = focusPosition;
        transform.localRotation         = Quaternion.Euler(focusRotation);
        mainCam.localPosition           = new Vector3(0, 0, focusDistance);

        // Calling the completion directly applies the same orbital/noise switch as a finished
        // tween; callback was cleared above, so nothing fires.
        TweenComplete();
    }

    public float FocusOn(System.Action _callback = null, AudioClip _clip = null, Transform _target = null, Vector3 _positionOffset = default(Vector3), Vector3 _rotationOffset = default(Vector3), float _cameraDistance = -1, float _time = 1, EaseType _easing = EaseType.EaseOutCubic)
    {
        var _useCamController   = _target == null;

        // Returns 0 instead of a duration when the home move is skipped, and _callback is then
        // never called.
        if (_useCamController && camController.orbital.enabled)
            return 0;

        callback                = _callback;
        isFocusing              = !_useCamController;

        if (isFocusing)
        {
            if (_cameraDistance > 0)
				_cameraDistance = initialDistance;
            
            focusDistance       = _cameraDistance;
            focusPosition       = _target.position + _positionOffset;
            focusRotation       = _target.eulerAngles + _rotationOffset;
        }
        else
        {
            focusDistance       = initialDistance;
            focusPosition       = initialPosition;
            focusRotation       = Quaternion.LookRotation(focusPosition - mainCam.position).eulerAngles;
            focusRotation.x     = -camController.ClampHeight(-focusRotation.x);
            focusRotation.z     = 0;
        }
        
        // When no clip is given, the serialized camera-move clip plays.
        if(_clip == null)
        	_clip = camMoveClip;

        SoundManager.Instance.PlaySound(_clip);

        HOTween.Kill(transform);
        HOTween.Kill(mainCam);

        // The rig tween uses _easing, while the distance tween uses HOTween's default easing and
        // is the only one with OnComplete. Both share _time, so TweenComplete runs once per move.
        HOTween.To(transform, _time, new TweenParms()
            .Prop("localPosition", focusPosition)
            .Prop("localRotation", Quaternion.Euler(focusRotation))
            .Ease(_easing));
        
        HOTween.To(mainCam, _time, new TweenParms()
            .Prop("localPosition", new Vector3(0, 0, focusDistance))
            .OnComplete(TweenComplete));

        // Both controller modes stay off during the tween until TweenComplete re-enables one of
        // them.
        camController.orbital.enabled   = false;
        camController.noise.enabled     = false;

        // The duration is returned (1 second by default) so callers can time follow-up actions.
        return _time;
    }

    public void Reset()
    {
        camController.SetFOV(-1, -1);
        HOTween.Kill(transform);
        HOTween.Kill(mainCam);

        isFocusing                      = false;
        // A pending callback is dropped without being invoked, unlike in TweenComplete.
        callback                        = null;
        transform.position              = initialPosition;
        transform.eulerAngles           = initialRot;
        mainCam.localPosition           = new Vector3(0, 0, initialDistance);

        camController.ResetOrbital();
        camController.orbital.enabled   = true;
        camController.noise.enabled     = false;
    }
}
