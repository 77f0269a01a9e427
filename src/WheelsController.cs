/*
 * Animates a vehicle's wheels and lays drift effects. Start creates a fixed anchor for each wheel
 * under the first transform in the hierarchy whose name contains "Root", spawns a shadow sprite
 * for it, and passes the wheels to the VehicleController. UpdateSuspension, given a raycast hit
 * per wheel, moves the suspension point and the shadow. Each frame, Update derives a spin boost,
 * then rotates and steers every wheel. When drift intensity reaches 0.2 it lays skid marks and
 * smoke under wheels 0 and 2; otherwise it removes the marks.
 */
using System;
using UnityEngine;

public class WheelsController : MonoBehaviour {
    VehicleController vehicle;
    [Serializable]
    public class WHEEL {
        public Transform suspensionPoint;
        public Transform wheel;
        public float wheelRadius = 0.5f;
        public float suspensionRayLength = 1f;
        public bool isSteer;
        public bool isTraction = true;

        [HideInInspector]
        public Transform originalAnchorPoint;

        [SerializeField]
        GameObject wheelShadow;
        public ParticleSystem tyreSmokeParticles;

        float wheelRotation;
        RaycastHit lastHitInfo;
        WheelsController myWheelControler;
        bool alreadyInitialized;


        Transform wheelShadowTransform;
        SpriteRenderer shadowSprite;

        public void UpdateWheelRotation(float _rotationModifier, float _wheelSpinModifier, bool _useFakeDrift = false) {
            if (isTraction) {
                _rotationModifier *= _wheelSpinModifier;   
            }

            wheel.Rotate(Vector3.right * _rotationModifier, Space.Self);
            // wheelRotation keeps the accumulated pitch wrapped to 0–360 so the full local
            // rotation can be rebuilt below together with the steering angle.
            wheelRotation = Mathf.Repeat(wheelRotation + _rotationModifier, 360);

            float _wheelYRotation = 0f;
            if (isSteer) {
                if (_useFakeDrift) {
                    // Fake drift steers from lateral speed instead of input, clamped to ±0.5: with
                    // a 30 degree maximum, the wheels turn at most 15 degrees.
                    _wheelYRotation = myWheelControler.maxWheelAngleRotation * Mathf.Clamp(myWheelControler.VehicleControllerProperty.CurrentSpeed.x, -0.5f, 0.5f);
                } else {
                    _wheelYRotation = myWheelControler.maxWheelAngleRotation * myWheelControler.VehicleControllerProperty.Steering;
                }
            }

            Quaternion _wheelRotation = Quaternion.Euler(wheelRotation, _wheelYRotation, 0);
            wheel.localRotation = Quaternion.Slerp(wheel.localRotation, _wheelRotation, Time.deltaTime * 10);
        }


        public void UpdateSuspension(RaycastHit _hitinfo) {
            lastHitInfo = _hitinfo;
            Vector3 _anchorPosition = Vector3.zero;

            if (_hitinfo.transform != null) {
                // The wheel hangs below its fixed anchor by the hit distance, capped at the ray
                // length, minus the radius. With length 1, radius 0.5 and a hit at 0.7, it sits
                // 0.2 below the anchor; with no hit, it hangs 0.5 below.
                _anchorPosition = originalAnchorPoint.position - originalAnchorPoint.up * (Mathf.Clamp(_hitinfo.distance, 0f, suspensionRayLength) - wheelRadius);
            } else {
                _anchorPosition = originalAnchorPoint.position - originalAnchorPoint.up * (suspensionRayLength - wheelRadius);
            }

            suspensionPoint.position = Vector3.Lerp(suspensionPoint.position, _anchorPosition, Time.deltaTime * myWheelControler.suspensioAdaptationSpeed);

            UpdateShadow();
        }

        void UpdateShadow() {
            Color _shadowColor = new Color(1f, 1f, 1f, 0f);
            // When the last raycast hit something, the shadow fades in at ground height under the
            // wheel, turned to the wheel's yaw and laid flat; otherwise it fades out.
            if (GetRaycastInfo().transform != null) {
                
                Vector3 _wheelPos = wheel.position;

                _wheelPos.y = GetRaycastInfo().point.y;

                wheelShadowTransform.position = _wheelPos;

                wheelShadowTransform.rotation = Quaternion.AngleAxis(wheel.eulerAngles.y, Vector3.up) * Quaternion.AngleAxis(90, Vector3.right);

                _shadowColor = new Color(1f, 1f, 1f, 1f);
            }

            shadowSprite.color = Color.Lerp(shadowSprite.color, _shadowColor, Time.deltaTime * 20f);
        }

        public RaycastHit GetRaycastInfo() {
            return lastHitInfo;
        }

        public void InitializeSuspension(Transform _masterTransform, WheelsController _controller) {
            myWheelControler = _controller;
            // The anchor takes the suspension point's starting pose and is parented to the master
            // transform, giving UpdateSuspension a reference point that does not move with the
            // suspension.
            originalAnchorPoint = new GameObject(suspensionPoint.name + " Anchor").transform;
            originalAnchorPoint.rotation = suspensionPoint.rotation;
            originalAnchorPoint.position = suspensionPoint.position;
            originalAnchorPoint.parent = _masterTransform;


            GameObject _shadow = Instantiate(wheelShadow) as GameObject;
            wheelShadowTransform = _shadow.transform;
            wheelShadowTransform.name = string.Format("ShadowWheel_{0}", wheel.name);
            shadowSprite = wheelShadowTransform.GetComponent<SpriteRenderer>();

            alreadyInitialized = true;
        }
    }

    public WHEEL[] wheels;
    public VehicleSkidMark[] markEmitters;

    public float lateralVelocityForDrift = 1f;
    public float lateralVelocityForMaxDrift = 2f;
    public float maxWheelAngleRotation = 30f;
    public float suspensioAdaptationSpeed = 5f;   
    public float rotationSpeedModifier = 1f;
    public float rotationMaxSpeed = 100f;
    public float wheelSpinModifier {
        get; private set;
    }

    [Tooltip("Value at which the acceleration wheel spin modifier is 1")]
    public float minWheelSpinAtVelocity = 10;
    [Tooltip("How much spin the wheel is going to have when accelerating")]
    public float wheelSpinMultiplier = 10;

    public LayerMask floorMask;
    public GameObject tyreSmokeParticles;

    bool imLeftTrack;
    const float MIN_TIME_BETWEEN_EMITS = 0.02f;

    bool fakeDrift = false;
    float lastTimeDriftEmit = 0;

    public bool drawGizmos;

    public VehicleController VehicleControllerProperty { get; set; }

    void Awake() {
        vehicle = GetComponent<VehicleController>();
        // Any inspector value is replaced with two empty slots, one per skid mark, indexed by
        // SetTire's skidIndex.
        markEmitters = new VehicleSkidMark[2];
    }

    void Start() {
        Transform _masterTransform = null;

        Transform[] children = GetComponentsInChildren<Transform>();
        foreach (Transform t in children) {
            if (t.name.Contains("Root")) {
                _masterTransform = t;
                break;
            }
        }
        for (int i = 0; i < wheels.Length; i++) {
            wheels[i].InitializeSuspension(_masterTransform, this);
        }

        VehicleControllerProperty = GetComponent<VehicleController>();

        VehicleControllerProperty.ConfigureWheelAnchors(wheels);
    }

    void Update() {
        //wheel spin when accelerating
        wheelSpinModifier = 1f;
        if (VehicleControllerProperty.Throttle > 0.9) {
            // The spin boost falls linearly with forward speed, from wheelSpinMultiplier at
            // standstill to 1 at minWheelSpinAtVelocity. With multiplier 10 and threshold 10,
            // speed 5 gives (1−10)·5/10+10 = 5.5; the clamp keeps faster speeds at 1.
            wheelSpinModifier = ((1f - wheelSpinMultiplier) * VehicleControllerProperty.CurrentSpeed.z) / minWheelSpinAtVelocity + wheelSpinMultiplier;
            wheelSpinModifier = Mathf.Clamp(wheelSpinModifier, 1, wheelSpinMultiplier);
        }

        // Forward speed, clamped to ±rotationMaxSpeed and scaled, becomes this frame's pitch step
        // once multiplied by deltaTime; traction wheels then multiply it by the spin boost.
        float _rotationModifier = Mathf.Clamp(VehicleControllerProperty.CurrentSpeed.z, -rotationMaxSpeed, rotationMaxSpeed) * rotationSpeedModifier;

        _rotationModifier *= Time.deltaTime;

        for (int i = 0; i < wheels.Length; i++) {
            wheels[i].UpdateWheelRotation(_rotationModifier, wheelSpinModifier, fakeDrift);
        }

        if (GetDriftIntensity() >= 0.2f) {
            SetTire(0, 0);
            SetTire(1, 2);
        } else {
            for (int i = 0; i < markEmitters.Length; i++) {
                if (markEmitters[i] != null) {
                    SkidMarksController.Instance.Remove(markEmitters[i], false);
                    markEmitters[i] = null;
                }
            }
        }
    }

    void OnDrawGizmos() {
        if (!drawGizmos) {
            return;
        }

        foreach (WHEEL w in wheels) {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(w.suspensionPoint.position, w.suspensionPoint.position + Vector3.down * w.suspensionRayLength);
            Gizmos.DrawWireSphere(w.suspensionPoint.position, w.wheelRadius);
        }
    }

    public float GetDriftIntensity() {
        float _factor = 1f;
        if (fakeDrift) {
            _factor = 10f;
        }
        // Maps lateral speed linearly from lateralVelocityForDrift (0) to
        // lateralVelocityForMaxDrift (1), then adds any spin boost above 1. Fake drift multiplies
        // the sum by 10 before the 0–1 clamp. With the defaults, lateral speed 1.5 and no boost
        // give 0.5.
        float _intensity = (Mathf.Abs(vehicle.CurrentSpeed.x) - lateralVelocityForDrift) / (lateralVelocityForMaxDrift - lateralVelocityForDrift);

        _intensity += (wheelSpinModifier - 1);
        _intensity = Mathf.Clamp01(_intensity * _factor);
        return _intensity;
    }

    public void SetTire(int skidIndex, int wheel) {
        RaycastHit _hit = wheels[wheel].GetRaycastInfo();

        if (_hit.transform != null) {
            Vector3 _vec = new Vector3(_hit.point.x, _hit.point.y + 0.1f, _hit.point.z);
            // The first call for a slot creates its mark emitter. Later calls move it and emit one
            // smoke particle at most once per MIN_TIME_BETWEEN_EMITS seconds.
            if (markEmitters[skidIndex] == null) {
                markEmitters[skidIndex] = SkidMarksController.Instance.Create(_vec, -transform.right, 0, 0.12f, 0.12f, 0, 0);
            } else {
                markEmitters[skidIndex].Set(_vec, -transform.right, false);
                if (Time.timeSinceLevelLoad > lastTimeDriftEmit + MIN_TIME_BETWEEN_EMITS) {
                    ParticleSystemManager.Instance.Emit(tyreSmokeParticles, _vec, 1, true);
                    lastTimeDriftEmit = Time.timeSinceLevelLoad;
                }
            }
        } else if (markEmitters[skidIndex] != null) {
            SkidMarksController.Instance.Remove(markEmitters[skidIndex], false);
            markEmitters[skidIndex] = null;
        }
    }


    public void ToggleFakeDrift(bool _option) {
        fakeDrift = _option;
    }
}
