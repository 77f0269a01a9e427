using UnityEngine;
using Holoville.HOTween;

[RequireComponent(typeof(Rigidbody))]
public class VehicleController : IVehicle
{
    private const float ANIMATION_ACCELERATION_MODIFIER = 0.2f;
    #region Editor	
    public Transform cog;											//The cog we want to use to orientate the center of mass of the vehicle
    public LayerMask maskForFloor;									//Dectect wich gameobjects are floor and we can run over
    public float engineForce = 2f;									//How much the engine will acceleretate
    public float brakeForce = 1.5f;									//How much the break force will apply when braking
    public float suspensionStiffnes = 1f;							//How stiff will the suspention be
    public float suspensionDistance = 0.47f;						//Distance for applying suspensionForce 
    public float suspensionDamper = 0.04f;							//How much damping will be applied to the suspension when going up
    public float yawSpeed = 100f;									//The yaw speed
    public AnimationCurve accelerationCurve;						//Curve for clamping the acceleration
    public bool disablePhysics;										//Skip the physics update
    public bool turnOnAir = true;									//Can we turn and accelerate when not touching the floor
    public float maxSpeed = 30f;									//Max desired speed
    public float lateralDragCoeficent = 0.01f;						//The lateral drag force (avoid drifting too much)
    public float steeringDragModifier = 2f;							//Increase the lateralDrag with steering
    public float steeringSmooth = 20f;								//Smooth the steering value
    [Tooltip("The lateral dag force changes due to the z velocity")]
    public float zVelocityDragModifier = 10f;						//The lateral drag force changes due the speed
    public float maxDragForce = 1000f;								//The max lateral drag force
    public float longitudinalDrag = 0.2f;							//How much we slow down when accelerating in z direction
    public float torqueDrag = 2f;									//How much the torque drags the car (how easy will be to get spinning)
    [Tooltip("To modify the input drift values")]
    public AnimationCurve driftAnimCurve;							//The curve for modifing the drift data for the animation
    [Tooltip("How much the lateral speed modifies the turn animation")]
    public float animDriftSpeedModifier = 1f;						//Modifies the desired value to use in the animation driftAnimCurve
    [Tooltip("How fast the car transitions between animation poses")]
    public float animDriftTimeSmooth = 5f;							//How fast the car transitions between animation pose values GODD VALUE: 5
    [Tooltip("Clamp in the animation transition velocity")]
    public float maxAnimModSpeed = 5f;								//Clamp in the animation transition velocity
    [Tooltip("Set at which speed a gear change happens. It also sets the gears number")]
    public float[] gears;											//Gear changes for RPMs clamping (set the maximum speed that the current gear may reach)

    public Transform root;											//The root of the car
    [Tooltip("We will get more agresive steering from IA with lower values")]
    public float maxSteeringAngle = 45f;							//Maximum degrees to go stearing in just one go for the IA (more agresive with lower values)
    #endregion
    private Rigidbody myRigidbody;									//^
    private Transform myTransform;									//^
    private Vector3 supensionForce;									//The forces of suspension in each wheel
    private Vector3 accelerationForceDirection;						//The direction of the acceleration
    private float yawCompassValue;									//Get the yaw value
    private float rollCompassValue;									//Get the roll value
    private Animator myAnimator;									//The animator component
    private float lastZVelocity;									//The last z velocity of the car
    private float acceleration;										//The acceleration to apply to the car
    private float animDriftCurrentValue;							//The current anim drift for the animation
    private float currentAnimDriftVelocity;							//The velocity in which we change the modded drift for the animation
    private WheelsController.WHEEL[] wheels;                        //Reference to the wheels and properties
    private int currentGear;                                        //The current gear
    private bool disableBrakeFix;                                   //Use a new way to slow the car when stopping and don't go backwards
    private Quaternion lastRootLocalRotation;                       //For lerping the drit visual effect
    private bool fakeTurn;                                       //We're making a drift or so
    private bool desiredDrifStateEnable;                            //We're activating the drift visual effect

    /// <summary>
    /// Event for calling when we reach a new gear
    /// </summary>
    /// <param name="_currentGear">The current gear</param>
    /// <param name="_lastGear">The last gear we were</param>
    public delegate void GearChange(int _currentGear, int _lastGear);
    /// <summary>
    /// Event for calling when we reach a new gear
    /// </summary>
    /// <param name="_currentGear">The current gear</param>
    /// <param name="_lastGear">The last gear we were</param>
    public event GearChange OnGearChange; 

    #region Control Properties
    public float Throttle { get; set; }                              // Throttle
    public float Steering { get; set; }                              // Steering (left ,right)
    public float FinalAnimDirftValue { get; private set; }           // the Final value for the drift
    public string lastFloorTag { get; private set; }                 // The tag of the last floor we tocked
    public float engineRPM { get; private set; }                     // The engine RPM/100
    public Vector3 CurrentSpeed { get; set; }                        // Current vehicle's local speed
    public Vector3 LastFloorHitPoint { get; private set; }           // The last point we hit ground raycasting
    #endregion

    #region Basic Methods
    void Awake()                                                        //Called even if the object is deactivated
    {
        // Flipping the value once here makes the animator refresh its root motion setting. Start
        // then sets it to false.
        GetComponent<Animator>().applyRootMotion = !GetComponent<Animator>().applyRootMotion; //it's a bug, we need to change the boolean for getting to refresh it somehow
    }

    // Use this for initialization
    void Start()
    {
        myTransform = transform;                                        //Cache our transform
        myRigidbody = rigidbody;                                        //Cache our rigidbody
        myRigidbody.centerOfMass = cog.localPosition;                   //Set the center of mass
        // The inertia tensor rotation is reset after the center of mass has been moved to cog.
        rigidbody.inertiaTensorRotation = Quaternion.identity;
        myAnimator = GetComponent<Animator>();                          //Cache the animator component
        GetComponent<Animator>().applyRootMotion = false;               //Avoid the animation to modify the position of the car
    }

    /// Update is called once per frame
    void Update()
    {
        #region Car Animations
        // The speed modifier is applied twice, so the target scales with its square. The step per
        // frame is limited to deltaTime * animDriftTimeSmooth.
        animDriftCurrentValue = Mathf.MoveTowards(animDriftCurrentValue, CurrentSpeed.x * animDriftSpeedModifier * animDriftSpeedModifier, Time.deltaTime * animDriftTimeSmooth);
        // The clamp keeps the drift curve input within [-2, 2], so driftAnimCurve only needs keys
        // over that range.
        animDriftCurrentValue = Mathf.Clamp(animDriftCurrentValue, -2f, 2f);
        FinalAnimDirftValue = driftAnimCurve.Evaluate(animDriftCurrentValue);
        // The sign is flipped so a positive lateral speed drives the Steering parameter negative.
        myAnimator.SetFloat("Steering", -FinalAnimDirftValue, 0.3f, Time.deltaTime);
        myAnimator.SetFloat("Acceleration", acceleration, 0.3f, Time.deltaTime * 0.5f);
        #endregion

        #region Rpm and gear changings
        //Set initial gear
        int gear = 0;
        // Picks the first gear whose threshold is above the forward speed, so gears must be sorted
        // ascending. If no entry is greater, gear ends at gears.Length, which is one past the last
        // index.
        for (gear = 0; gear < gears.Length; gear++)
        {
            if (gears[gear] > CurrentSpeed.z)
            {
                break;
            }
        }

        //Set gear changing event
        if (gear != currentGear)
        {
            // Listeners receive the new gear first and the previous gear second, before
            // currentGear is overwritten.
            if (OnGearChange != null) OnGearChange(gear, currentGear);
            currentGear = gear;
        }
        // The clamp keeps the index valid when gear equals gears.Length. An empty gears array
        // would still throw here, because the clamp upper bound becomes -1.
        float rpmModifier = gears[Mathf.Clamp(gear, 0, gears.Length - 1)];
        // Above the last threshold the RPM is measured against maxSpeed. For example, with gears
        // {10, 20} and z = 25, engineRPM = 25 / 30 ≈ 0.83, while in gear 1 at z = 15 it is 15 / 20
        // = 0.75.
        if (gear == gears.Length) rpmModifier = maxSpeed;
        // Reversing gives a negative z, which keeps gear at 0 and makes engineRPM negative.
        engineRPM = CurrentSpeed.z / rpmModifier;
        #endregion
    }

    /// FixedUpdate is used for physic oriented updates
    void FixedUpdate()
    {
        if (disablePhysics)
        {
            return;
        }
        supensionForce = Vector3.zero;
        RaycastHit hit = new RaycastHit();                      //Create raycast hit structure (get data from raycast)
        CurrentSpeed = myTransform.InverseTransformDirection(myRigidbody.velocity); //Get the local speed
        // This is the forward acceleration in units/s², scaled by 0.2 and then clamped to [-1, 1].
        // For example, a change of 0.1 over 0.02 s gives 5 * 0.2 = 1.
        acceleration = ((CurrentSpeed.z - lastZVelocity) / Time.fixedDeltaTime) * ANIMATION_ACCELERATION_MODIFIER;  //Get the acceleration
        acceleration = Mathf.Clamp(acceleration, -1f, 1f);          //Clamp the acceleration
        lastZVelocity = CurrentSpeed.z;                             //Save the last velocity
        Vector3 forward = myTransform.forward;                      //Local forward vector
        Vector3 right = myTransform.right;                          //Local right vector
        Vector3 accelAndFrictionModifier = Vector3.zero;            //Control the drag and acceleration modifier (so it's 0 if there's no control)
        Vector3 dragForce = Vector3.zero;                           //Help us differ between the drag and the acceleration
        Vector3 torqueDragForce = Vector3.zero;                     //The brake force
        Vector3 longitudinalDragForce = Vector3.zero;               //the drag in z, so it's harder to run forward or backward if the car is not aligned
        float finalAngularDrag = 0.05f;                             //Support car when stopped
        bool isTouchingGround = false;                              //Control if any of the wheel is touching the ground
        //Suspension code
        foreach (var wheel in wheels)
        {
            // Each ray starts at a wheel anchor and points along its local down axis. wheels must
            // be set through ConfigureWheelAnchors before the first physics step, or this loop
            // throws.
            Ray ray = new Ray(wheel.originalAnchorPoint.position, -wheel.originalAnchorPoint.up); //Create the new ray pointing down from the transform position and up
            //Run the raycast in the wheel position with distance and layer mask (floor)
            if (Physics.Raycast(ray, out hit, suspensionDistance, maskForFloor))
            {
                isTouchingGround = true;
                // Raycast already limits hits to suspensionDistance, so this check always passes.
                if (hit.distance <= suspensionDistance)
                {
                    float suspensionMult = 1f;
                    Vector3 suspDir = Vector3.up;
                    if (disableBrakeFix)
                    {
                        // In stop mode the stiffness grows with squared speed, from 1x up to 5x.
                        // For example, a sqrMagnitude of 40 gives a multiplier of 2.
                        suspensionMult = Mathf.Clamp(myRigidbody.velocity.sqrMagnitude/20f, 1f, 5f);
                        suspDir = wheel.originalAnchorPoint.up;
                    }
                    float finalDistance = hit.distance;
                    // The force is proportional to compression. For example, with stiffness 1 and
                    // a hit at 0.27 of 0.47, it is 0.2 before damping.
                    float force = suspensionStiffnes * suspensionMult * (suspensionDistance - finalDistance);       //Calculate the suspension force
                    Vector3 currentVelocity = myRigidbody.GetPointVelocity(hit.point);  				//Store the point velocity
                    // Only the world Y component of the contact point's velocity is damped.
                    force -= suspensionDamper * currentVelocity.y;                    					//Damp when going up
                    // Each wheel overwrites this field, so after the loop it holds only the last
                    // grounded wheel's force.
                    supensionForce = suspDir * force;                                             //Set the suspension forec modified for the slope
                    myRigidbody.AddForceAtPosition(supensionForce, wheel.originalAnchorPoint.position, ForceMode.Acceleration); 	//Add the force
                    if (disableBrakeFix)
                    {
                        //DRAG LINEAR definition
                        const float dragCoefficient = 0.3f;
                        const float maxDragForce = 1000f;
                        Vector3 pitchVelocity = myTransform.InverseTransformDirection(currentVelocity);
                        // Squared velocity combined with Sign keeps the drag opposed to the motion
                        // along each axis.
                        float dragZ = -pitchVelocity.z * pitchVelocity.z * dragCoefficient * Mathf.Sign(pitchVelocity.z);
                        float dragX = -pitchVelocity.x * pitchVelocity.x * dragCoefficient * Mathf.Sign(pitchVelocity.x);
                        Vector3 finalBrakeDrag = wheel.originalAnchorPoint.right * dragX + wheel.originalAnchorPoint.forward * dragZ;
                        Vector3 clampedFinalDragForce = Vector3.ClampMagnitude(finalBrakeDrag, maxDragForce);
                        Vector3 point = hit.point;
                        // With VelocityChange the velocity is changed directly each step,
                        // regardless of mass or timestep.
                        myRigidbody.AddForceAtPosition(clampedFinalDragForce, point, ForceMode.VelocityChange);
                        Debug.DrawRay(point, clampedFinalDragForce * 1000f, Color.cyan);
                    }

                }
		    }
            // This is called even when the ray misses, so the wheel gets the previous hit data or
            // an empty hit.
            wheel.UpdateSuspension(hit);    //Rotate all the wheels and fix the pos
        }

        //Acceleration code
        if (isTouchingGround)
        {
            float absSpeed = Mathf.Abs(CurrentSpeed.z);
            // The thrust is tilted 3.5 degrees about the right axis, with the direction of the
            // tilt following the sign of the throttle.
            accelerationForceDirection = Quaternion.AngleAxis(3.5f * Mathf.Sign(Throttle), right) * forward;
            if (Throttle > 0f && absSpeed < GetMaxSpeed())        //Aceleration limit in speed
            {
                if (myRigidbody.isKinematic)
                {
                    // This releases a car frozen by an earlier brake to zero speed, so it can
                    // accelerate again.
                    myRigidbody.isKinematic = false;
                }
                    float ratio = 0f;
                    float maxSpeedAux = GetMaxSpeed();
                    // Guards against division by zero when the max speed is 0.
                    if (maxSpeedAux != 0f)
                    {
                        ratio = CurrentSpeed.z / maxSpeedAux;
                    }
                    // ratio is the forward speed divided by max speed. For example, 15 / 30 = 0.5
                    // samples accelerationCurve at 0.5.
                    accelAndFrictionModifier = accelerationForceDirection * Throttle * engineForce * accelerationCurve.Evaluate(ratio);
            }
            else if (Throttle < 0f)
            {
                float minThrottle = 0.5f;
                // Lowers the brake floor near rest, so the car is not pushed past zero into
                // reverse.
                if (absSpeed < 0.5f && absSpeed > 0.1f)
                {
                    minThrottle = 0.1f;
                } else if (absSpeed < 0.1f)
                {
                    minThrottle = 0f;
                    if (!disableBrakeFix)
                    {
                        // Without stop mode, braking below 0.1 freezes the body by making it
                        // kinematic. Accelerating later undoes this.
                        myRigidbody.isKinematic = true;
                    }
                }
                // For example, brakeForce 1.5 at speed 15 of 30 gives 1.5 * 0.5 = 0.75. Throttle
                // is negative, so the resulting force opposes the motion.
                float modAbsSpeed = brakeForce * Mathf.Clamp(absSpeed / maxSpeed, minThrottle, 1f);
                torqueDragForce = myTransform.forward * Mathf.Sign(CurrentSpeed.z) * modAbsSpeed * Throttle; // brake force when the throttle is negative (go to the oposite way)
            }
            longitudinalDragForce = -Mathf.Sign(CurrentSpeed.z) * forward * (CurrentSpeed.z * CurrentSpeed.z) * longitudinalDrag; //v2
            longitudinalDragForce = Vector3.ClampMagnitude(longitudinalDragForce, maxDragForce);
            Debug.DrawRay(myTransform.position, longitudinalDragForce * 100f, Color.red);
            // Full steering of 1 gives a factor of 1, and no steering gives steeringDragModifier.
            // The value is linear in the steering magnitude, so steering of -1 also gives 1.
            float finalDrag = (1f - steeringDragModifier) * Mathf.Abs(Steering) + steeringDragModifier;
            float ratioSpeed = CurrentSpeed.z / (maxSpeed * 0.8f);
            ratioSpeed = ratioSpeed * ratioSpeed;
            // At rest the lateral drag is multiplied by zVelocityDragModifier (10). It falls
            // linearly with squared speed to 1 at 80% of maxSpeed. Reverse speed also counts,
            // because ratioSpeed is squared.
            float finalZVelocityDrag = (1f - zVelocityDragModifier) * Mathf.Clamp01(ratioSpeed) + zVelocityDragModifier;
            float newLateralDragForce = lateralDragCoeficent * (CurrentSpeed.x) * (CurrentSpeed.x) * Mathf.Sign(CurrentSpeed.x);
            newLateralDragForce *= finalZVelocityDrag * finalDrag;
            dragForce = -newLateralDragForce * right;

            Debug.DrawRay(myTransform.position, dragForce * 100f, Color.blue);
            // The clamp is applied after the debug ray, so the drawn ray can be longer than the
            // force actually applied.
            dragForce = Vector3.ClampMagnitude(dragForce, maxDragForce);
            if (!disableBrakeFix) finalAngularDrag = torqueDrag;
            // hit holds the last wheel's raycast, which can be a miss even while another wheel
            // touches the ground.
            if (hit.transform != null)
            {
                lastFloorTag = hit.transform.tag;
                LastFloorHitPoint = hit.point;
            }
        }
        else
        {
            lastFloorTag = string.Empty;
        }
        // Angular drag eases toward its target at 5 units per second instead of jumping.
        myRigidbody.angularDrag = Mathf.MoveTowards(myRigidbody.angularDrag, finalAngularDrag, Time.deltaTime * 5f);
        myRigidbody.AddForce(dragForce + accelAndFrictionModifier + torqueDragForce + longitudinalDragForce, ForceMode.Acceleration);

        bool canSteerAndAccel;
		if (turnOnAir)
        {
            canSteerAndAccel = true;
        } else if (!turnOnAir && isTouchingGround)
        {
            canSteerAndAccel = true;
        } else
        {
            canSteerAndAccel = false;
        }

        if (canSteerAndAccel)
        {
            // Turning scales from zero at rest up to full strength at 20% of maxSpeed. For
            // example, at 3 of 30 it is 0.5. Reversing gives no turning.
            float turnValue = Mathf.Clamp01(CurrentSpeed.z / (maxSpeed * ANIMATION_ACCELERATION_MODIFIER));
            Quaternion deltaRotation = Quaternion.Euler(0f, Steering * yawSpeed * turnValue * Time.deltaTime, 0f);
            Quaternion finalRot = myRigidbody.rotation * deltaRotation;
            myRigidbody.MoveRotation(finalRot);
        }
    }
    #endregion
    /// <summary>
    /// Get the max speed of our car
    /// Here we can modify the speed in different moments (in a certain area, for example)
    /// </summary>
    /// <returns>The maximum speed of this car</returns>
    private float GetMaxSpeed()
    {
        return maxSpeed;
    }
    // Hit tweens these two by name. No animator parameter for them is named anywhere, so the
    // wobble is kept here and nothing reads it yet.
    private float xHitTargetValue;
    private float yHitTargetValue;
    public void Hit(Vector3 _hitpoint, float force)
    {
        // Only the x and y parts of the hit direction are used, as world-space components.
        Vector3 hitDirection = (_hitpoint - myTransform.position).normalized;
        myAnimator.SetLayerWeight(1, 1f);
        // Kills earlier hit tweens so a new impact restarts both the rise and the elastic return.
        HOTween.Kill(this); //kill the current tweens on this object
		HOTween.To(this, 0.1f, new TweenParms().Prop("xHitTargetValue", hitDirection.x));
		HOTween.To(this, 0.1f, new TweenParms().Prop("yHitTargetValue", hitDirection.y));
        // The short delay lets the 0.1 s rise mostly finish before the elastic decay back to zero
        // starts.
        HOTween.To(this, 1f, new TweenParms().Prop("xHitTargetValue", 0).Ease(EaseType.EaseOutElastic).Delay(0.08f));
        HOTween.To(this, 1f, new TweenParms().Prop("yHitTargetValue", 0).Ease(EaseType.EaseOutElastic).Delay(0.08f));
    }
    public void ConfigureWheelAnchors(WheelsController.WHEEL[] _wheels)
    {
        wheels = _wheels;
    }

    void LateUpdate()
    {
        if (fakeTurn)
        {
            Quaternion targetRotation = Quaternion.identity;
            // Drift ends only once it is disabled and the visual root has realigned with the body
            // to within 0.01 degrees.
            if (!desiredDrifStateEnable && Quaternion.Angle(root.rotation, myTransform.rotation) <= 0.01)
            {
                fakeTurn = false;
            }
            else if (!desiredDrifStateEnable)
            {
                targetRotation = myTransform.rotation;
            }
            else
            {
                // At a lateral speed of 1 or more, the visual root targets a 45 degree yaw away
                // from the body.
                float targetAngle = -45f * Mathf.Clamp(CurrentSpeed.x, -1f, 1f);
                targetRotation = myTransform.rotation * Quaternion.AngleAxis(targetAngle, Vector3.up);
            }
            // Restores the root's own rotation from the previous frame, replacing any pose the
            // animator wrote this frame, before slerping.
            root.localRotation = lastRootLocalRotation;
            root.rotation = Quaternion.Slerp(root.rotation, targetRotation, Time.deltaTime * 0.5f);
            lastRootLocalRotation = root.localRotation;
        }
    }
    public void ToggleFakeDrift(bool _enable)
    { //make the car drift (make it look like drift)
        desiredDrifStateEnable = _enable;
        // Disabling only clears the desired state. LateUpdate then keeps blending back until the
        // root is aligned.
        if (_enable) fakeTurn = true;
    }
    public void SetAnimatorSteer(float _value)
    {
        myAnimator.SetFloat("Steering", _value);
    }
    /// <summary>
    /// Controls the steering
    /// </summary>
    public override void Steer(Vector3 _turnTo)
    {
        float angle = BravoMaths.GetSignedAngle(_turnTo, myTransform.forward);
        // An angle of maxSteeringAngle or more gives full steering. For example, 22.5 of 45 gives
        // a magnitude of 0.5.
        float desiredAngle = Mathf.Clamp(angle / maxSteeringAngle, -1f, 1f);
        float initialMult = 1f;
        Steering = desiredAngle * -1f * initialMult;
    }
    /// <summary>
    /// Controls the acceleration
    /// </summary>
    public override void Accelerate(float accelerationMultiplier)
    {
        Throttle = accelerationMultiplier;        
    }
    /// <summary>
    /// Controls the brake - or not slope
    /// </summary>
    public override void Brake(bool _toggleBrake)
    {
        // Sets full reverse throttle whatever the argument is. The brake block then handles
        // deceleration.
        Throttle = -1;
    }
    public override void Stop(float _throttle)
    {
        Throttle = _throttle;
        // Switches on stop mode: speed-scaled suspension, per-wheel drag, no kinematic freeze and
        // low angular drag. Nothing shown here switches it off again.
        disableBrakeFix = true;
    }
}
