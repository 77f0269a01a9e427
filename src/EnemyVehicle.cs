/*
 * Runs an AI-driven enemy vehicle as a state machine with three nested states: attacking with the
 * vehicle's own weapons, defending through a copilot, and bullet time. Initialize must run first.
 * It takes four shared AimingIA components from the scene's SceneInitializer, switches them off,
 * and wires the weapons and copilot to them. It also subscribes to life changes and registers the
 * states. Attack, Defend and BulletTime then switch states with a Hashtable of parameters, and
 * each does nothing while IsInitialized() is false. Each state turns its aiming IAs on in Enter
 * and off in Exit, and in Update turns their trigger presses and releases into weapon toggles.
 * Hits on weapon or copilot parts lower aiming precision, and every non-negative life loss is
 * added to the score.
 */
using System;
using System.Collections;
using UnityEngine;

public class EnemyVehicle : VehicleFSM
{
    #region AI States
    /// <summary>
    /// While active, passes the primary aiming IA's point to the weapons every frame and mirrors
    /// both IAs' triggers onto the main and secondary weapons.
    /// </summary>
    [Serializable]
    public class EnemyAttackingState : CombatState
    {
        /// <summary>
        /// Filled by Init with an as-cast of myOwner, so it is null if the owner is not an
        /// EnemyVehicle.
        /// </summary>
        private EnemyVehicle enemyOwner;
        /// <summary>
        /// Compared with fsm.GetTimeInCurrentState(), so it uses that method's time unit and
        /// restarts on every entry to this state.
        /// </summary>
        public float delayBeforeStartShooting = 3f;

        #region implemented abstract members of FSMState

        public override void Init()
        {
            base.Init();
            enemyOwner = myOwner as EnemyVehicle;
        }

        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);
            if (!myOwner.IsInitialized())
            {
                return;
            }
            enemyOwner.primaryAimingIa.Toggle(true);
            enemyOwner.secondaryAimingIa.Toggle(true);
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);
            if (!myOwner.IsInitialized())
            {
                return;
            }
            enemyOwner.primaryAimingIa.Toggle(false);
            enemyOwner.secondaryAimingIa.Toggle(false);
        }

        public override void Update()
        {
            base.Update();
            if (!myOwner.IsInitialized())
            {
                return;
            }
            // The aim point is forwarded before the delay check, so the weapons track the target
            // even while they are not yet allowed to fire.
            Vector3 aimingPoint = enemyOwner.primaryAimingIa.GetCurrentAimingPoint();
            enemyOwner.Weapons.SetAimingPoint(aimingPoint);

            if (fsm.GetTimeInCurrentState() < delayBeforeStartShooting)
            {
                return;
            }

            // Press and release are tested independently, so if both report true in one frame the
            // weapon ends that frame switched off.
            if (enemyOwner.primaryAimingIa.IsTriggerPressed())
            {
                enemyOwner.Weapons.ToggleMainWeapons(true);
            }

            if (enemyOwner.primaryAimingIa.IsTriggerReleased())
            {
                enemyOwner.Weapons.ToggleMainWeapons(false);
            }

            if (enemyOwner.secondaryAimingIa.IsTriggerPressed())
            {
                enemyOwner.Weapons.ToggleSecondaryWeapon(true);
            }

            if (enemyOwner.secondaryAimingIa.IsTriggerReleased())
            {
                enemyOwner.Weapons.ToggleSecondaryWeapon(false);
            }
        }

        #endregion
    }

    /// <summary>
    /// Fights through the copilot, and only when the garage car built under this vehicle's
    /// transform name has copilotAvailable. The copilot must animate between its primary and
    /// secondary weapons, so two flags and a countdown order the sequence: swap to secondary, fire,
    /// hold, swap back.
    /// </summary>
    [Serializable]
    public class EnemyDefendingState : CombatState
    {
        private EnemyVehicle enemyOwner;
        public float delayBeforeStartShooting = 3f;
        /// <summary>
        /// Set once a swap to the secondary weapon has been requested, and cleared when the swap
        /// back to primary is requested.
        /// </summary>
        bool waitingToUnfoldSecondary = false;
        /// <summary>
        /// Set when the swap back to primary is requested, and cleared the next time the primary
        /// trigger fires.
        /// </summary>
        bool waitingToUnfoldPrimary;
        /// <summary>
        /// Hold time after a secondary shot. It is re-armed to 0.7 on every frame the secondary
        /// fires and counted down only on release frames.
        /// </summary>
        float timeAfterShotCounter;
        #region implemented abstract members of FSMState

        public override void Init()
        {
            base.Init();
            enemyOwner = myOwner as EnemyVehicle;
        }

        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);
            if (!myOwner.IsInitialized())
            {
                return;
            }
            // The car is looked up by transform name on every Enter, Exit and Update, so a rename
            // at runtime changes which garage entry is read.
            CarBuilder.GarageCar manager = Blackboard.carBuilder.GetCar(myOwner.CarTransform.name);
            if (manager.copilotAvailable)
            {
                enemyOwner.primaryCopilotAimingIA.Toggle(true);
                enemyOwner.secondaryCopilotAimingIA.Toggle(true);
                enemyOwner.Copilot.ToggleCopilot(true);
                copilotWindowController.OpenWindow();
                timeAfterShotCounter = 0;
            }
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);
            if (!myOwner.IsInitialized())
            {
                return;
            }
            CarBuilder.GarageCar manager = Blackboard.carBuilder.GetCar(myOwner.CarTransform.name);
            if (manager.copilotAvailable)
            {
                enemyOwner.primaryCopilotAimingIA.Toggle(false);
                enemyOwner.secondaryCopilotAimingIA.Toggle(false);
                // The copilot stays toggled on when the next state is the death state. Only the
                // aiming IAs and the window are shut.
                if (_nextState != myOwner.deathState)
                {
                    enemyOwner.Copilot.ToggleCopilot(false);
                }
                copilotWindowController.CloseWindow();
            }
        }

        public override void Update()
        {
            base.Update();
            if (!myOwner.IsInitialized())
            {
                return;
            }
            CarBuilder.GarageCar manager = Blackboard.carBuilder.GetCar(myOwner.CarTransform.name);
            if (manager.copilotAvailable)
            {
                Vector3 aimingPoint = enemyOwner.primaryCopilotAimingIA.GetCurrentAimingPoint();
                enemyOwner.Copilot.SetAimingPoint(aimingPoint);

                if (fsm.GetTimeInCurrentState() < delayBeforeStartShooting)
                {
                    return;
                }

                // Primary fire is held back while a secondary swap is pending or any copilot
                // animation is playing.
                if (enemyOwner.primaryCopilotAimingIA.IsTriggerPressed() && !waitingToUnfoldSecondary && !enemyOwner.Copilot.IsAnimationInProgress())
                {
                    waitingToUnfoldPrimary = false;
                    enemyOwner.Copilot.weaponCollection.ToggleMainWeapons(true);
                }

                // Forces the main weapons off in exactly the cases the branch above refuses to
                // fire.
                if (enemyOwner.primaryCopilotAimingIA.IsTriggerReleased() || waitingToUnfoldSecondary || enemyOwner.Copilot.IsAnimationInProgress())
                {
                    enemyOwner.Copilot.weaponCollection.ToggleMainWeapons(false);
                }

                // The first press only requests the weapon change. Setting the flag stops this
                // branch from requesting it again on later frames.
                if (enemyOwner.secondaryCopilotAimingIA.IsTriggerPressed() && !waitingToUnfoldSecondary && !enemyOwner.Copilot.IsAnimationInProgress())
                {
                    waitingToUnfoldSecondary = true;
                    enemyOwner.Copilot.ChangeWeapon(false, 0f);
                }

                // Fires the secondary once the flag is set and no animation is running. Holding
                // the trigger keeps resetting the countdown to 0.7.
                if (enemyOwner.secondaryCopilotAimingIA.IsTriggerPressed() && waitingToUnfoldSecondary && !enemyOwner.Copilot.IsAnimationInProgress())
                {
                    enemyOwner.Copilot.weaponCollection.ToggleSecondaryWeapon(true);
                    timeAfterShotCounter = 0.7f;
                }

                // The countdown is checked before it is reduced. From 0.7 at 60 frames per second,
                // it passes zero after about 42 release frames, and the swap back happens on the
                // next such frame.
                if (enemyOwner.secondaryCopilotAimingIA.IsTriggerReleased() && !enemyOwner.Copilot.IsAnimationInProgress() && !waitingToUnfoldPrimary && waitingToUnfoldSecondary)
                {
                    if (timeAfterShotCounter <= 0)
                    {
                        waitingToUnfoldSecondary = false;
                        waitingToUnfoldPrimary = true;
                        enemyOwner.Copilot.ChangeWeapon(true, 0f);
                    }

                    // The secondary is switched off on every release frame, including frames where
                    // the countdown is still running.
                    enemyOwner.Copilot.weaponCollection.ToggleSecondaryWeapon(false);
                    timeAfterShotCounter -= Time.deltaTime;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Adds only the initialization guard. All other bullet-time behaviour comes from
    /// BulletTimeState.
    /// </summary>
    [Serializable]
    public class EnemyBulletTime : BulletTimeState
    {
        #region implemented abstract members of FSMState

        public override void Init()
        {
            base.Init();
        }

        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);
            if (!myOwner.IsInitialized())
            {
                return;
            }
        }

        #endregion
    } 
    #endregion
    

    /// <summary>
    /// State instances are serialized so they can be tuned in the inspector. Initialize registers
    /// them with the FSM.
    /// </summary>
    public EnemyAttackingState attackingState;
    public EnemyDefendingState defendingState;
    public EnemyBulletTime bulletTimeState;

    /// <summary>
    /// Hidden because Initialize overwrites them from the SceneInitializer at runtime.
    /// </summary>
    [HideInInspector]
    public AimingIA primaryAimingIa;
    [HideInInspector]
    public AimingIA secondaryAimingIa;
    [HideInInspector]
    public AimingIA primaryCopilotAimingIA;
    [HideInInspector]
    public AimingIA secondaryCopilotAimingIA;

    public override void Attack(bool _goToSecondary = false)
    {
        if (!IsInitialized())
        {
            return;
        }

        // These nested states pass the Hashtable to base.Enter unchanged.
        Fsm.ChangeState(attackingState, new Hashtable { { "goToSecondary", _goToSecondary } });
    }

    public override void Defend(bool _goToSecondary = false)
    {
        if (!IsInitialized())
        {
            return;
        }

        Fsm.ChangeState(defendingState, new Hashtable { { "goToSecondary", _goToSecondary } });
    }

    public override void BulletTime(bool _goingToDie)
    {
        if (!IsInitialized())
        {
            return;
        }

        // Bullet time gets a "die" key instead of "goToSecondary".
        Fsm.ChangeState(bulletTimeState, new Hashtable { { "die", _goingToDie } });
    }

    public override void Initialize(GameObject _target, CarIA _ia, int _copilotIndex, bool _isPlayer)
    {
        base.Initialize(_target, _ia, _copilotIndex, _isPlayer);

        // FindObjectOfType returns one SceneInitializer, so every EnemyVehicle initialized in the
        // scene shares the same four aiming components.
        SceneInitializer initializer = FindObjectOfType<SceneInitializer>();
        primaryAimingIa = initializer.primaryWeaponAimingIa;
        secondaryAimingIa = initializer.secondaryWeaponAimingIa;
        primaryCopilotAimingIA = initializer.primaryCopilotAimingIa;
        secondaryCopilotAimingIA = initializer.secondaryCopilotAimingIa;
        // All four start toggled off. Only the combat states' Enter methods turn them on.
        primaryAimingIa.Toggle(false);
        secondaryAimingIa.Toggle(false);
        primaryCopilotAimingIA.Toggle(false);
        secondaryCopilotAimingIA.Toggle(false);

        // The target's layer name is passed on, along with bulletsLayer.
        Weapons.Initialize(primaryAimingIa, secondaryAimingIa, LayerMask.LayerToName(_target.layer), bulletsLayer);
        LifeModule.OnLifeChange += HandleOnLifeChange;

        // The anchor path is fixed. If any of these children is missing, the chained FindChild
        // calls throw, even when there is no copilot.
        Transform copilotAnchor = CarTransform.FindChild("Root").FindChild("Body").FindChild("Copilot_Anchor");
        if (Copilot != null)
        {
            Copilot.InitializeCopilot(CarTransform, copilotAnchor, primaryCopilotAimingIA, secondaryCopilotAimingIA, LayerMask.LayerToName(_target.layer), bulletsLayer);
            Copilot.allowReload = false;
        }

        // States are registered only after the weapons and copilot they use are wired.
        Fsm.AddFSMState(attackingState, defendingState, bulletTimeState);

        // The vehicle named "VanTraining" has its aiming components disabled through ToggleIas.
        if (CarTransform.name == "VanTraining")
        {
            ToggleIas(false);
        }
    }

    #region life and scoring management
    /// <summary>
    /// Lowers the precision of the part that was hit, then adds the life lost to the score under a
    /// type chosen from _damageTypes.
    /// </summary>
    private void HandleOnLifeChange(GameObject _killer, Transform _hitPart, Vector3 _hitPosition, Vector3 _hitNormal, float _oldLife, float _newLife, LifeModule.DamageTypes _damageTypes)
    {
        // Healing gives a negative value and is ignored. Zero damage continues and scores 0.
        float damage = _oldLife - _newLife;
        if (damage < 0)
        {
            return;
        }
        if (_damageTypes == LifeModule.DamageTypes.WEAPON)
        {
            // Only parts that carry a HitElementInfo lose precision.
            HitElementInfo hitInfo = _hitPart.GetComponent<HitElementInfo>();
            if (hitInfo != null)
            {
                // The killer object must carry either a Bullet or a Weapon. With neither, the
                // damageType read throws.
                Bullet bullet = _killer.GetComponent<Bullet>();
                LifeModule.DamageTypes actualDamageType = LifeModule.DamageTypes.NONE;
                if (bullet != null)
                {
                    actualDamageType = bullet.GetSourceWeapon().damageType;
                }
                else
                {
                    actualDamageType = _killer.GetComponent<Weapon>().damageType;
                }

                // A light hit removes 0.02 precision, while a HEAVY source weapon removes 1, as
                // much as fifty light hits.
                float precissionLost = 0.02f;
                if (actualDamageType == LifeModule.DamageTypes.HEAVY)
                {
                    precissionLost = 1f;
                }
                if (hitInfo.elementName == HitElementInfo.HitParts.PRIMARY_WEAPON)
                {
                    primaryAimingIa.LoosePrecission(precissionLost);
                }
                else if (hitInfo.elementName == HitElementInfo.HitParts.SECONDARY_WEAPON)
                {
                    secondaryAimingIa.LoosePrecission(precissionLost);
                }
                else if (hitInfo.elementName == HitElementInfo.HitParts.COPILOT)
                {
                    primaryCopilotAimingIA.LoosePrecission(precissionLost);
                    secondaryCopilotAimingIA.LoosePrecission(precissionLost);
                }
            }
        }

        // Scoring uses the reported _damageTypes, not the weapon's actual type. A WEAPON hit of 10
        // falls to the else branch and scores 10 as CRITICAL_DAMAGE.
        if (_damageTypes == LifeModule.DamageTypes.NORMAL || _damageTypes == LifeModule.DamageTypes.REDUCED)
        {
            GameMode.Instance.ScoreSystem.IncreaseScore(ScoreTypes.NORMAL_DAMAGE, damage);
        }
        else if (_damageTypes == LifeModule.DamageTypes.HEAVY)
        {
            GameMode.Instance.ScoreSystem.IncreaseScore(ScoreTypes.HEAVY_DAMAGE, damage);
        }
        else
        {
            GameMode.Instance.ScoreSystem.IncreaseScore(ScoreTypes.CRITICAL_DAMAGE, damage);
        }
    } 
    #endregion

    /// <summary>
    /// Sets each component's enabled flag, which is separate from the Toggle calls the states make.
    /// </summary>
    public void ToggleIas(bool _toggle)
    {
        primaryAimingIa.enabled = _toggle;
        secondaryAimingIa.enabled = _toggle;
        primaryCopilotAimingIA.enabled = _toggle;
        secondaryCopilotAimingIA.enabled = _toggle;
    }
}
