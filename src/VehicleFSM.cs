/*
 * Drives a vehicle's behaviour through a finite-state machine whose nested state classes each
 * switch the AI, controller, weapons and physics of one car. Initialize gathers the car's
 * components from a target object, spawns a copilot, subscribes to the kill event and registers
 * the serialized state instances with a new FSM. Public methods such as Acceleration, Charge,
 * RaceEnds and CurveMode are the entry points that change state, and they pass a Hashtable when a
 * state needs parameters. Every state and most entry points first check IsInitialized, so without
 * a target object the machine exists but the state bodies skip their work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class VehicleFSM : MonoBehaviour
{
    public string bulletsLayer;

    #region States

    /// <summary>
    /// Base for the vehicle states: after the base Init it casts the FSM owner to VehicleFSM and
    /// caches the owner's AI, its controller and the CopilotWindowController found under that
    /// controller. When the owner is not yet initialized nothing is cached, so Ia and Controller
    /// stay null for that state.
    /// </summary>
    public class CommonState : FSM.FSMState
    {
        protected VehicleFSM myOwner;
        protected CopilotWindowController copilotWindowController;

        protected CarIA Ia { get; private set; }
        protected VehicleController Controller { get; private set; }

        public override void Init()
        {
            base.Init();

            // Assigned before the early return because every derived state calls
            // myOwner.IsInitialized() on this reference.
            myOwner = owner as VehicleFSM;

            if (!myOwner.IsInitialized())
                return;

            Ia = myOwner.Ia;
            Controller = myOwner.Controller;
            copilotWindowController = myOwner.Controller.GetComponentInChildren<CopilotWindowController>();
        }
    }
    /// <summary>
    /// Switches AI control off and stops the AI from putting the car back on its path when it is
    /// immobilized; RunningState switches both back on.
    /// </summary>
    [Serializable]
    public class IntroState : CommonState
    {
        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);

            if (!myOwner.IsInitialized())
                return;

            myOwner.Ia.controEnabled = false;
            myOwner.Ia.resetToPathIfImmobilized = false;
        }
    }
    [Serializable]
    public class RunningState : CommonState
    {
        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);

            if (!myOwner.IsInitialized())
                return;

            myOwner.Ia.controEnabled = true;
            myOwner.Ia.resetToPathIfImmobilized = true;
        }
    }
    /// <summary>
    /// Sends the car at the Transform passed under the key "target" and returns to RunningState on
    /// the first collision or once dashTime is exceeded, whichever comes first.
    /// </summary>
    [Serializable]
    public class ChargingState : CommonState
    {
        public float dashTime = 2f;

        private float originalDragCoef;
        private Transform target;

        private float originalFixedOffset;
        private float originalRandomOffset;
        private bool isCharging;

        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);

            if (!myOwner.IsInitialized())
                return;

            // Saved so Exit can put the lateral drag back.
            originalDragCoef = myOwner.Controller.lateralDragCoeficent;
            // Read by the delayed coroutine so a collision handled after Exit does not change
            // state again.
            isCharging = true;

            // The parameter must hold a Transform; anything else leaves target null and the next
            // line throws.
            target = _parameters["target"] as Transform;

            // The chase offset points along forward with a length of the target's local forward or
            // backward distance plus 4.5; a target 10 units ahead gives an offset of (0, 0, 14.5).
            Vector3 localPos = myOwner.CarTransform.InverseTransformPoint(target.position);
            myOwner.Ia.ChaseTarget(target, Vector3.forward * (Mathf.Abs(localPos.z) + 4.5f));
            // Subscribed here and removed in Exit, so the handler only reacts while this state is
            // active.
            myOwner.CarTransform.GetComponent<CollisionNotificator>().OnCollision += HandleOnCollision;
        }

        public override void Update()
        {
            base.Update();

            if (!myOwner.IsInitialized())
                return;

            float time = fsm.GetTimeInCurrentState();

            // With the default dashTime of 2, the state falls back to running once the time
            // reported for the current state passes 2.
            if (time > dashTime)
                ChangeState(myOwner.runningState);
        }

        private void HandleOnCollision(Collision _collision)
        {
            // The owner runs the coroutine; WaitForSeconds(0) resumes on a later frame, so the
            // state change happens outside the collision callback.
            myOwner.StartCoroutine(Delay(0f));
        }

        private IEnumerator Delay(float _delay)
        {
            yield return new WaitForSeconds(_delay);
            if (isCharging)
                ChangeState(myOwner.runningState);
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);

            if (!myOwner.IsInitialized())
                return;

            isCharging = false;

            Controller.lateralDragCoeficent = originalDragCoef;

            // A null target with a zero offset ends the chase started in Enter.
            myOwner.Ia.ChaseTarget(null, Vector3.zero);
            myOwner.CarTransform.GetComponent<CollisionNotificator>().OnCollision -= HandleOnCollision;
        }
    }
    /// <summary>
    /// Enter does no work past the base call; Exit turns off the main and secondary weapons of the
    /// car and, when a copilot exists, those of the copilot too.
    /// </summary>
    [Serializable]
    public class CombatState : CommonState
    {
        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);

            if (!myOwner.IsInitialized())
                return;
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);

            if (!myOwner.IsInitialized())
                return;

            myOwner.Weapons.ToggleMainWeapons(false);
            myOwner.Weapons.ToggleSecondaryWeapon(false);
            if (myOwner.Copilot != null)
            {
                myOwner.Copilot.weaponCollection.ToggleMainWeapons(false);
                myOwner.Copilot.weaponCollection.ToggleSecondaryWeapon(false);
            }
        }
    }
    /// <summary>
    /// Sets the AI throttle to curveThrottle, turns on fake drift on controller and wheels and
    /// disables every SimpleTurret on the weapons object; Exit restores the saved throttle and drag
    /// and reverts the rest.
    /// </summary>
    [Serializable]
    public class CurveState : CommonState
    {
        public float curveThrottle = 1f;

        private float originalThrottle;
        private float originalDragCoeficient;

        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);

            if (!myOwner.IsInitialized())
                return;

            originalDragCoeficient = myOwner.Controller.lateralDragCoeficent;

            originalThrottle = myOwner.Ia.throttle;
            myOwner.Ia.throttle = curveThrottle;

            myOwner.Controller.ToggleFakeDrift(true);
            myOwner.Wheels.ToggleFakeDrift(true);

            foreach (SimpleTurret turret in myOwner.Weapons.GetComponents<SimpleTurret>())
            {
                turret.enabled = false;
            }
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);

            if (!myOwner.IsInitialized())
                return;

            myOwner.Controller.lateralDragCoeficent = originalDragCoeficient;

            myOwner.Ia.throttle = originalThrottle;
            myOwner.Controller.ToggleFakeDrift(false);
            myOwner.Wheels.ToggleFakeDrift(false);

            foreach (SimpleTurret turret in myOwner.Weapons.GetComponents<SimpleTurret>())
            {
                turret.enabled = true;
            }
        }
    }
    /// <summary>
    /// Freezes the car for a slow-motion moment: Enter records its linear and angular velocity,
    /// stops the AI and throttle, makes the body kinematic only when "die" is true, disables the
    /// FXController and mutes its audio sources. Exit makes the body dynamic again and gives back
    /// half the recorded velocities.
    /// </summary>
    [Serializable]
    public class BulletTimeState : CommonState
    {
        private Vector3 angularVelocity;

        private bool goingToDie;
        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);

            if (!myOwner.IsInitialized())
                return;

            // The parameter must hold a bool; unboxing throws if the key is missing.
            goingToDie = (bool)_parameters["die"];

            myOwner.Ia.controEnabled = false;
            myOwner.Ia.resetToPathIfImmobilized = false;

            // Captured before the body may be made kinematic below.
            myOwner.velocityWhenDeath = myOwner.CarTransform.rigidbody.velocity;
            angularVelocity = myOwner.CarTransform.rigidbody.angularVelocity;

            myOwner.Controller.Throttle = 0f;

            if (goingToDie)
                myOwner.CarTransform.rigidbody.isKinematic = true;

            myOwner.Controller.GetComponent<FXController>().enabled = false;
            foreach (AudioSource _source in myOwner.CarTransform.GetComponents<AudioSource>())
            {
                SoundManager.Instance.SetVolume(0f, _source);
            }
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);

            if (!myOwner.IsInitialized())
                return;

            myOwner.CarTransform.rigidbody.isKinematic = false;

            // The coroutine applies the velocities at the end of the frame, after isKinematic has
            // been cleared; a recorded velocity of (0, 0, 30) resumes as (0, 0, 15).
            myOwner.StartCoroutine(DelayedExit());
        }
        IEnumerator DelayedExit()
        {
            yield return new WaitForEndOfFrame();
            myOwner.CarTransform.rigidbody.velocity = myOwner.velocityWhenDeath / 2f;
            myOwner.CarTransform.rigidbody.angularVelocity = angularVelocity / 2f;
        }
    }
    /// <summary>
    /// Takes control from the AI at race end; a living car either reverses with a slight steer or
    /// cuts throttle, and a dead car's throttle is left as it is.
    /// </summary>
    [Serializable]
    public class RaceEndState : CommonState
    {
        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);

            if (!myOwner.IsInitialized())
                return;

            Ia.controEnabled = false;
            Ia.resetToPathIfImmobilized = false;
            // Must hold a bool under "EndLap", as RaceEnds provides.
            bool endLap = (bool)_parameters["EndLap"];

            if (!myOwner.LifeModule.IsDead())
            {
                if (endLap)
                {
                    myOwner.Controller.Throttle = -1f;
                    myOwner.Controller.Steering = 0.1f;
                }
                else
                {
                    myOwner.Controller.Throttle = 0f;
                }
            }
        }
    }
    /// <summary>
    /// Stops AI and throttle; when a copilot exists and is active in the hierarchy, it asks the
    /// game mode's RagdollController for a ragdoll, passing whether this is the player's car, and
    /// then hides the copilot.
    /// </summary>
    [Serializable]
    public class DeathState : CommonState
    {
        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);

            if (!myOwner.IsInitialized())
                return;

            Ia.controEnabled = false;
            Ia.resetToPathIfImmobilized = false;

            myOwner.Controller.Throttle = 0f;

            if (myOwner.Copilot != null && myOwner.Copilot.gameObject.activeInHierarchy)
            {
                GameMode.Instance.gameObject.GetComponent<RagdollController>().ToggleRagdoll(myOwner.IsPlayer,true,true);
                myOwner.Copilot.Toggle(false);
            }

        }
    }

    #endregion

    #region States instances

    /// <summary>
    /// Serialized state objects that Initialize registers with the FSM.
    /// </summary>
    public IntroState introState;
    public RunningState runningState;
    public ChargingState chargingState;
    public RaceEndState raceEndState;
    public CurveState curveState;
    public DeathState deathState;

    #endregion

    public FSM Fsm { get; protected set; }

    public CarIA Ia { get; protected set; }
    public VehicleController Controller { get; protected set; }
    public WheelsController Wheels { get; protected set; }
    public CopilotController Copilot { get; protected set; }
    public Transform CarTransform { get; protected set; }
    public WeaponCollection Weapons { get; protected set; }
    public LifeModule LifeModule { get; protected set; }
    public bool IsPlayer { get; protected set; }
    public WeaponTargetCaster PrimaryTargetCaster { get; protected set; }
    public WeaponTargetCaster SecondaryTargetCaster { get; protected set; }

    /// <summary>
    /// Written by BulletTimeState on entry and read back at half strength when it exits.
    /// </summary>
    public Vector3 velocityWhenDeath { get; private set; }

    /// <summary>
    /// Caches the components only when _target is non-null; the FSM is created and the states are
    /// added in both cases.
    /// </summary>
    public virtual void Initialize(GameObject _target, CarIA _ia, int _copilotIndex, bool _isPlayer)
    {
        if (_target != null)
        {
            Ia = _ia;
            Controller = _target.GetComponent<VehicleController>();
            Wheels = _target.GetComponent<WheelsController>();
            CarTransform = _target.transform;
            IsPlayer = _isPlayer;

            LifeModule = _target.GetComponent<LifeModule>();
            // Paired with the removal in OnDisable.
            LifeModule.OnKill += HandleOnKill;
            Weapons = _target.GetComponent<WeaponCollection>();

            if (QualitySettingsConfigurator.Instance.UseReflexions)
            {
                // Moves only the first SkinnedMeshRenderer found under the target onto the
                // Reflections layer.
                _target.GetComponentInChildren<SkinnedMeshRenderer>().gameObject.layer = LayerMask.NameToLayer("Reflections");
            }
            CopilotManager _copilotManager = Blackboard.Instance.GetComponent<CopilotManager>();
            // The copilot is spawned on the car's layer; a null result leaves Copilot null, which
            // CombatState and DeathState check for.
            GameObject _copilot = _copilotManager.SpawnCopilot(CarTransform.gameObject.layer, _copilotIndex);
            if (_copilot != null)
            {
                FindObjectOfType<ShadersCooker>().CookShaders(_copilot);
                Copilot = _copilot.GetComponent<CopilotController>();
            }
        }

        Fsm = FSM.CreateFSM(this);
        Fsm.AddFSMState(introState, runningState, chargingState, raceEndState, deathState, curveState);
    }

    private void OnDisable()
    {
        if (IsInitialized())
        {
            LifeModule.OnKill -= HandleOnKill;
        }
    }

    /// <summary>
    /// Needs no IsInitialized check: it is only subscribed inside the branch that sets
    /// CarTransform.
    /// </summary>
    private void HandleOnKill(GameObject _killer, Vector3 _hitPosition, Vector3 _hitNormal)
    {
        Fsm.ChangeState(deathState);
        GameMode.Instance.VehicleDeath(IsPlayer);

    }

    public void Acceleration()
    {
        if (IsInitialized())
        {
            // Full throttle is set before entering RunningState, which turns AI control on.
            Ia.throttle = 1f;
            Fsm.ChangeState(runningState);
        }
    }

    public void Running()
    {
        if (IsInitialized())
            Fsm.ChangeState(runningState);
    }

    public void RaceEnds(bool _endLap)
    {
        if (IsInitialized())
            Fsm.ChangeState(raceEndState, new Hashtable() { { "EndLap", _endLap } });
    }

    public void Charge(Transform _targetToCharge)
    {
        if (IsInitialized())
            Fsm.ChangeState(chargingState, new Hashtable() { { "target", _targetToCharge } });
    }

    public abstract void Defend(bool _goToSecondary = false);
    public abstract void Attack(bool _goToSecondary = false);
    public abstract void BulletTime(bool _goingToDie);

    public void CurveMode()
    {
        if (IsInitialized())
            Fsm.ChangeState(curveState);
    }

    /// <summary>
    /// CarTransform is only set when Initialize received a non-null target.
    /// </summary>
    public bool IsInitialized()
    {
        return CarTransform != null;
    }
}
