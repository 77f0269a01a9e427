/*
 * Player-driven vehicle built on VehicleFSM: Attack, Defend and BulletTime switch its state
 * machine into one of four nested states, passing options in a Hashtable. Attacking and defending
 * share PlayerCombatState, which fires the main weapons at a raycast aim point; they differ in
 * whose WeaponCollection they fill in, and defending also brings in the copilot. Pressing the
 * secondary button moves to PlayerAimingState, which narrows spread, slows time and zooms while
 * the button is held, fires on release and returns to attacking or defending to match the game
 * mode's current state. Initialize must run first: it picks the target casters, wires weapons and
 * copilot, and registers the states.
 */
using UnityEngine;
using System.Collections;

public class PlayerVehicle : VehicleFSM
{
    /// <summary>
    /// Shared base for attacking and defending; Enter needs "WeaponsCollection" in the table (the
    /// subclasses fill it) and reads optional "Copilot" and "goToSecondary" entries.
    /// </summary>
    [System.Serializable]
    public class PlayerCombatState : CombatState
    {
        protected PlayerVehicle playerOwner;
        protected WeaponCollection weaponCollection;
        protected CopilotController copilot;
        /// <summary>
        /// Set from the "goToSecondary" parameter for a single entry and cleared in Exit; when
        /// true, Enter hands over to the aiming state at once.
        /// </summary>
        protected bool goToSecondary;

        /// <summary>
        /// Spread handed to the main weapon sight in Enter.
        /// </summary>
        public float maxMainWeaponsSpread = 0.3f;
        

        #region Redefined Methods: Init, Enter, Exit, Update

        public override void Init()
        {
            base.Init();
            playerOwner = myOwner as PlayerVehicle;
        }

        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);
            // The key is removed after reading, so a later Enter with the same table starts with
            // guns unless asked again.
            if(_parameters.ContainsKey("goToSecondary"))
            {
                goToSecondary = (bool)_parameters["goToSecondary"];
                _parameters.Remove("goToSecondary");
            }
            
            // Both lookups use "as" casts, so a missing key leaves the field null;
            // weaponCollection must be non-null and hold at least one main and one secondary
            // weapon, because index 0 of each is read right below.
            weaponCollection = _parameters["WeaponsCollection"] as WeaponCollection;
            copilot = _parameters["Copilot"] as CopilotController;

			DRHud.Instance.weaponToggle.Initialize(weaponCollection.MainWeapons[0], weaponCollection.SecondaryWeapons[0], !goToSecondary);
			DRHud.Instance.weaponSecondaryReloading.Initialize(weaponCollection.SecondaryWeapons[0]);

            // decide whoever starts
            if(goToSecondary) // starts with bombs
            {
				// The aiming state gets a fresh table with the same collection and copilot; main
				// weapons are switched off so none keep firing while the secondary weapon is
				// aimed.
				fsm.ChangeState(playerOwner.playerAimingState, new Hashtable() { { "WeaponsCollection", weaponCollection }, { "Copilot", copilot } });
				weaponCollection.ToggleMainWeapons(false);
            }
            else // normal gun starting
            {
				DRHud.Instance.weaponSight.Initialize(weaponCollection.MainWeapons[0], maxMainWeaponsSpread, 0);
				if (GameMode.Instance.GetCurrentGameMode(myOwner.CarTransform) == GameModeTypes.ATTACK)
				{
                    // Camera blend delay: half a second normally, but almost none when coming back
                    // from aiming without the finger reticle, so the view snaps back.
                    float delayAux = 0.5f;
                    if (fsm.GetPreviousState() == playerOwner.playerAimingState && !DRInput.Instance.useFingerReticle)
                    {
                        delayAux = 0.001f;
                    }
                    GameMode.Instance.attackingState.SetCameraForState(delayAux);
				}
				else if (GameMode.Instance.GetCurrentGameMode(myOwner.CarTransform) == GameModeTypes.DEFENSE && fsm.GetPreviousState() != playerOwner.playerAimingState)
				{
                    // In defense the camera is only reset when not coming back from aiming.
                    GameMode.Instance.defenseState.SetCameraForState();
				}

                weaponCollection.ToggleTurrets(true);

                // One second later CameraBugChecker re-applies the mode's camera if the camera is
                // still blending.
                myOwner.StartCoroutine(CameraBugChecker());
            }
        }

        /// <summary>
        /// After one second, if the main camera's controller is still in its transition state, sets
        /// the camera for the current game mode again, using the same attack/defense rule as Enter
        /// but with the default delay.
        /// </summary>
        private IEnumerator CameraBugChecker()
        {
            yield return new WaitForSeconds(1f);

            CameraController cameraController = Camera.main.GetComponent<CameraController>();
            if(cameraController.Fsm.GetCurrentState() == cameraController.transitionState)
            {
                if (GameMode.Instance.GetCurrentGameMode(myOwner.CarTransform) == GameModeTypes.ATTACK)
                {
                    GameMode.Instance.attackingState.SetCameraForState();
                }
                else if (GameMode.Instance.GetCurrentGameMode(myOwner.CarTransform) == GameModeTypes.DEFENSE && fsm.GetPreviousState() != playerOwner.playerAimingState)
                {
                    GameMode.Instance.defenseState.SetCameraForState();
				}
            }
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);
			DRHud.Instance.weaponSight.Disable();
            
            DRInput.Instance.SetTouch(DRButtonKey.MAIN_ATTACK, false);

            // Turrets stay on when passing into bullet time; any other next state turns them off.
            if(_nextState != playerOwner.bulletTimeState)
            {
                weaponCollection.ToggleTurrets(false);
            }
            
            goToSecondary = false;
        }

        public override void Update()
        {
            base.Update();
           
            playerOwner.ChangeFovByDistance();

			// Aim point is where the primary caster's ray hits, or with no hit a point 10 units
			// along the first main weapon's caster direction from its shoot point; the copilot
			// gets the same choice from its own collection.
			RaycastHit wR = myOwner.PrimaryTargetCaster.GetRaycastHit();
			if (wR.transform != null)
            {
                weaponCollection.SetAimingPoint(wR.point);
            }
            else if(wR.transform == null)
            {
                weaponCollection.SetAimingPoint(weaponCollection.MainWeapons[0].shootPoint.position + weaponCollection.MainWeapons[0].targetCaster.GetRaycastDirection() * 10f);
            }

			if (copilot != null && wR.transform != null)
            {
                copilot.SetAimingPoint(wR.point);
            }
            else if(copilot != null && wR.transform == null)
            {
                copilot.SetAimingPoint(copilot.weaponCollection.MainWeapons[0].shootPoint.position + copilot.weaponCollection.MainWeapons[0].targetCaster.GetRaycastDirection() * 10f);
            }

            // True when there is no copilot or the copilot's IK is enabled (&& binds before ?:);
            // main weapons only start firing then, while releasing the button always stops them.
            bool copilotIsDisabled = copilot != null && !copilot.IKEnabled ? false : true;
			if (DRInput.Instance.GetTouch(DRButtonKey.MAIN_ATTACK) && copilotIsDisabled)
            {
                weaponCollection.ToggleMainWeapons(true);
            }
			if (DRInput.Instance.GetTouchUp(DRButtonKey.MAIN_ATTACK))
            {
				weaponCollection.ToggleMainWeapons(false);
            }

            if(DRInput.Instance.GetTouchDown(DRButtonKey.SECONDARY_ATTACK))
            {
				fsm.ChangeState(playerOwner.playerAimingState, new Hashtable() { { "WeaponsCollection", weaponCollection }, { "Copilot", copilot } });
				weaponCollection.ToggleMainWeapons(false);
            }

            // Counts seconds the secondary weapon sits ready while guns are in use; the aiming
            // state reports and zeroes this total after a shot.
            if(weaponCollection.AreSecondaryWeaponsReady())
            {
                playerOwner.secondaryWeaponReadyTimeCounter += Time.deltaTime;
            }
        }

        #endregion
    }

    /// <summary>
    /// Aiming state for the secondary weapon; Enter takes the collection and copilot from the table
    /// and keeps the table to pass back when leaving.
    /// </summary>
    [System.Serializable]
    public class PlayerAimingState : CommonState
    {
        /// <summary>
        /// Window in seconds after the last shot within which Exit gives the copilot a short aiming
        /// time.
        /// </summary>
        private const float TIME_TO_MAINTAIN_AIM = 0.2f;


		public float fovOffset;
		public Vector3 cameraOffset;
		

        private PlayerVehicle playerOwner;
        /// <summary>
        /// Seconds the secondary button has been held while not reloading; divided by aimingTime to
        /// get charge progress.
        /// </summary>
        private float timeCounter;
        private Hashtable parameters;
        /// <summary>
        /// Seconds for a full charge: DRCustomWeaponParameters.timeToAim, else 3.
        /// </summary>
        private float aimingTime;


        private bool hasHit;
        private float timeWhenIsReloaded;
        private float timeLastShoot;
        /// <summary>
        /// FOV on entry, used as the zoom start and restored in Exit.
        /// </summary>
        private float originalFov;

        private bool hasShoot;
        
		/// <summary>
		/// Charge ratio at release, timeCounter / aimingTime, unclamped: held 4.5 s with aimingTime
		/// 3 gives 1.5. Reported when the enemy's life next changes.
		/// </summary>
		public float AimingProgressWhenShoot { get; private set; }


        protected WeaponCollection weaponsCollection;
        protected CopilotController copilot;
        public float maxSecondaryWeaponsSpread = 0.7f;
        public float minCameraNoise = 0.2f;
        public float minTimeScale = 0.5f;
        #region Redefined Methods: Init, Enter, Exit, Update

        public override void Init()
        {
            base.Init();
            playerOwner = myOwner as PlayerVehicle;
        }

        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);
            
            GameMode.Instance.ResumeTutorial();

            hasHit = false;
            // Counts every entry into aiming.
            playerOwner.WeaponSwitches++;
            weaponsCollection = _parameters["WeaponsCollection"] as WeaponCollection;
            copilot = _parameters["Copilot"] as CopilotController;
            this.parameters = _parameters;

            // Both handlers are removed in Exit; a second Enter without an Exit between would add
            // them again.
            weaponsCollection.SecondaryWeapons[0].OnReloading += HandleOnReloading;
			weaponsCollection.SecondaryWeapons[0].OnBulletShoot += HandleOnBulletShoot;

            timeCounter = 0f;

            if(copilot != null)
            {

                playerOwner.Copilot.ChangeWeapon(false, 0f);
            }

            float initialFocus = 0f;

            // Initial camera focus for the camera call below: 0.5 with the finger reticle,
            // otherwise a value just above zero.
            if(DRInput.Instance.useFingerReticle)
            {
                initialFocus = 0.5f;
            }
            else
            {
                initialFocus = 0.0000000000001f;
            }
            if(GameMode.Instance.GetCurrentGameMode() == GameModeTypes.ATTACK)
            {
                // Offset from CameraAnchorOffsets when Initialize found a WeaponsCamera object,
                // else a fixed default.
                Vector3 offset = playerOwner.CameraAnchorOffsets != null ? playerOwner.CameraAnchorOffsets.secondaryWeaponOffset : new Vector3(0, 2.5f, -3.5f);
                playerOwner.cameraController.GoDefense(playerOwner.CarTransform, GameMode.Instance.EnemyVehicle.CarTransform, offset, new Vector3(0, 1.5f, 0), true, initialFocus);
            }
            else
            {
                GameMode.Instance.defenseState.SetCameraForState( initialFocus);
			}
            
			DRHud.Instance.weaponSight.Disable();
            DRHud.Instance.secondarySight.Initialize(weaponsCollection.SecondaryWeapons[0], maxSecondaryWeaponsSpread, 1);
            // Spread starts at 1, the widest; UpdateSpread narrows it as the charge grows.
            weaponsCollection.SecondaryWeapons[0].SetSpreadManually(1);
            
            // Default Parameter
            DRCustomWeaponParameters customParameter = weaponsCollection.SecondaryWeapons[0].GetComponent<DRCustomWeaponParameters>();
            if(customParameter != null)
            {
                aimingTime = customParameter.timeToAim;
            }
            else
            {
                Debug.LogError("[ERROR] You must add DRCustomWeaponParameters to secondary weapons, using a default aiming parameter");
                aimingTime = 3f;
            }

            originalFov = playerOwner.cameraController.camera.fieldOfView;

            myOwner.StartCoroutine(CameraBugChecker());
        }

        /// <summary>
        /// After one second, if the camera is still in its transition state in attack mode, repeats
        /// the attack camera call from Enter with focus 0.5.
        /// </summary>
        private IEnumerator CameraBugChecker()
        {
            yield return new WaitForSeconds(1f);
         
            if(playerOwner.cameraController.Fsm.GetCurrentState() == playerOwner.cameraController.transitionState && GameMode.Instance.GetCurrentGameMode() == GameModeTypes.ATTACK)
            {
				Vector3 offset = playerOwner.CameraAnchorOffsets != null ? playerOwner.CameraAnchorOffsets.secondaryWeaponOffset : new Vector3(0, 2.5f, -3.5f);
				playerOwner.cameraController.GoDefense(playerOwner.CarTransform, GameMode.Instance.EnemyVehicle.CarTransform, offset, new Vector3(0, 1.5f, 0), true, 0.5f);
            }
        }

        public override void Exit(FSM.FSMState _nextState)
        {
            base.Exit(_nextState);

            // copilot tries to use his weapon after you shoot but still aiming
            if(copilot != null)
            {
                float shortAimingTime = 0;

                // If the player shot within the last 0.2 s with the copilot's IK on, the copilot
                // gets one full magazine of aiming time: fireRate 0.1 and 5 rounds give 0.5.
                // Otherwise 0.
                if(playerOwner.Copilot.IKEnabled && Time.timeSinceLevelLoad < timeLastShoot + TIME_TO_MAINTAIN_AIM)
                {
                    Weapon weapon = playerOwner.Copilot.weaponCollection.SecondaryWeapons[0];
                    shortAimingTime = weapon.fireRate * weapon.GetMaxMagazineCapacity();
                }

                playerOwner.Copilot.ChangeWeapon(true, shortAimingTime);
            }
            
            weaponsCollection.SecondaryWeapons[0].OnReloading -= HandleOnReloading;
            weaponsCollection.SecondaryWeapons[0].OnBulletShoot -= HandleOnBulletShoot;

            // Copilot and its window stay up when moving to defending, bullet time or death; any
            // other next state closes both.
            if(_nextState != playerOwner.defendingState && _nextState != playerOwner.bulletTimeState && copilot != null && _nextState != myOwner.deathState)
            {
                myOwner.Copilot.Toggle(false);
                copilotWindowController.CloseWindow();
            }

			DRHud.Instance.secondarySight.Disable();
            playerOwner.cameraController.ChangeFOV(originalFov, 1);

            // Reported only if a shot was fired during this aiming; otherwise the counter keeps
            // growing into the next visit.
            if(playerOwner.secondaryWeaponReadyTimeCounter > 0 && hasShoot)
            {
                new EventTracker.SecondaryWeaponAiming(playerOwner.secondaryWeaponReadyTimeCounter);
                playerOwner.secondaryWeaponReadyTimeCounter = 0;
            }
            hasShoot = false;


            // UpdateSpread lowers timeScale while charging, so every exit restores the default.
            Time.timeScale = Blackboard.Instance.defaultTimeScale;
        }

        public override void Update()
        {
            base.Update();

            playerOwner.ChangeFovByDistance();
            
			RaycastHit wR = myOwner.SecondaryTargetCaster.GetRaycastHit();
			// Without a copilot the secondary weapon aims at the hit; with one, the copilot is
			// aimed instead. With no hit nothing is set this frame.
			if (copilot == null && wR.transform != null)
            {
                weaponsCollection.SetSecondaryAimingPoint(wR.point);
            }
            else if(copilot != null && wR.transform != null)
            {
                copilot.SetAimingPoint(wR.point);
            }

            // Charging only runs while not reloading; Time.deltaTime is scaled, so the slowdown
            // from UpdateSpread stretches the real time needed.
            if(DRInput.Instance.GetTouch(DRButtonKey.SECONDARY_ATTACK) && !weaponsCollection.SecondaryWeapons[0].IsReloading())
            {
                UpdateSpread();
                timeCounter += Time.deltaTime;
			}
			else if (weaponsCollection.AreSecondaryWeaponsReady() && !hasShoot)
			{
                playerOwner.secondaryWeaponReadyTimeCounter += Time.deltaTime;
			}

            bool copilotIsDisabled = copilot != null && !copilot.IKEnabled ? false : true;
			// On release the weapon fires only if copilotIsDisabled holds; either way the state
			// returns to attacking or defending to match the game mode's state, and stays here if
			// it is neither.
			if (DRInput.Instance.GetTouchUp(DRButtonKey.SECONDARY_ATTACK))
			{
				if (copilotIsDisabled)
				{
					weaponsCollection.ToggleSecondaryWeapon(true);
                    AimingProgressWhenShoot = timeCounter / aimingTime;
                    // Subscribed per shot; the handler removes itself on the enemy's first life
                    // change.
                    GameMode.Instance.EnemyVehicle.LifeModule.OnLifeChange += HandleOnEnemyLifeChange;
				}
                
                if (GameMode.Instance.Fsm.GetCurrentState() == GameMode.Instance.attackingState)
				{
					ChangeState(playerOwner.attackingState, parameters);
				}
				else if (GameMode.Instance.Fsm.GetCurrentState() == GameMode.Instance.defenseState)
				{
					ChangeState(playerOwner.defendingState, parameters);
				}
			}
        }

        #endregion

        #region Methods

        /// <summary>
        /// Maps progress = clamp01(timeCounter / aimingTime) onto spread, time scale, camera noise,
        /// sensitivity and FOV. With aimingTime 3 and 1.5 s held, progress is 0.5: spread 0.5,
        /// timeScale 0.5 + 0.5 × 0.5 = 0.75 at the default minTimeScale, noise 0.5, sensitivity
        /// 0.5, and FOV halfway from originalFov to MIN_AIMING_FOV, so 60 gives 46.
        /// </summary>
        private void UpdateSpread()
        {
            float progress = timeCounter / aimingTime;
            progress = Mathf.Clamp01(progress);
            weaponsCollection.SecondaryWeapons[0].SetSpreadManually(1 - progress);
            Time.timeScale = minTimeScale + (1 - minTimeScale) * (1 - progress);
		    playerOwner.cameraController.followState.SetNoiseMultiplier(Mathf.Clamp(1 - progress, minCameraNoise, 1));
            playerOwner.cameraController.followState.SetSensitivityMultiplier(Mathf.Clamp(1 - progress, 0.5f, 1));
            playerOwner.cameraController.ChangeFOVWithSpeed(Mathf.Lerp(originalFov, MIN_AIMING_FOV, progress), 7f);
            
		}
        
        #endregion

        #region Event Handlers

        /// <summary>
        /// Reloading resets the charge and its effects, then leaves aiming 0.3 s later.
        /// </summary>
        private void HandleOnReloading(float _relaodTime)
        {
            timeCounter = 0;
            UpdateSpread();
			myOwner.StartCoroutine(ExitWhenReloading());
        }

        private IEnumerator ExitWhenReloading()
        {
			// WaitForSeconds counts scaled time; the mode check matches the one on release.
			yield return new WaitForSeconds(0.3f);

			if (GameMode.Instance.Fsm.GetCurrentState() == GameMode.Instance.attackingState)
			{
				ChangeState(playerOwner.attackingState, parameters);
			}
			else if (GameMode.Instance.Fsm.GetCurrentState() == GameMode.Instance.defenseState)
			{
				ChangeState(playerOwner.defendingState, parameters);
			}
        }

		private void HandleOnBulletShoot(Vector3 _shotDirection, Weapon _who, Transform _target)
		{
            // Read by Exit's 0.2 s check.
            timeLastShoot = Time.timeSinceLevelLoad;

            hasShoot = true;
			// Instant weapons restart the charge after each shot.
			if (_who.instant)
			{
				timeCounter = 0;
				UpdateSpread();
			}
		}

        /// <summary>
        /// Takes the damage type from the Bullet's source weapon, or from a Weapon on _killer, else
        /// treats it as not heavy; reports AimingProgressWhenShoot with that flag, then
        /// unsubscribes so only the first change after the shot counts.
        /// </summary>
        private void HandleOnEnemyLifeChange(GameObject _killer, Transform _hitPart, Vector3 _hitPosition, Vector3 _hitNormal, float _oldLife, float _newLife, LifeModule.DamageTypes _damageTypes)
        {
            bool isHeavy = false;
            Bullet bulletComponent = _killer.GetComponent<Bullet>();
            if(bulletComponent != null)
            {
                isHeavy = bulletComponent.GetSourceWeapon().damageType == LifeModule.DamageTypes.HEAVY;
            }
            else
            {
                Weapon weaponComponent = _killer.GetComponent<Weapon>();
                if(weaponComponent != null)
                {
                    isHeavy = (weaponComponent).damageType == LifeModule.DamageTypes.HEAVY;
                }
            }

            if(isHeavy)
            {
                new EventTracker.SecondaryWeaponAiming(AimingProgressWhenShoot, true);
            }
            else
            {
                new EventTracker.SecondaryWeaponAiming(AimingProgressWhenShoot, false);
            }

            GameMode.Instance.EnemyVehicle.LifeModule.OnLifeChange -= HandleOnEnemyLifeChange;
        }
        #endregion
    }

    /// <summary>
    /// Fills WeaponsCollection with the vehicle's own weapons, replacing any value given.
    /// </summary>
    [System.Serializable]
    public class PlayerAttackingState : PlayerCombatState
    {
        public override void Enter(Hashtable _parameters)
        {
            if(!_parameters.ContainsKey("WeaponsCollection"))
            {
                _parameters.Add("WeaponsCollection", myOwner.Weapons);
            }
            else
            {
                _parameters["WeaponsCollection"] = myOwner.Weapons;
            }
            
            base.Enter(_parameters);

        }
    }

    /// <summary>
    /// Uses the copilot's weapons and the copilot itself, turning the copilot on and opening its
    /// window before base Enter.
    /// </summary>
    [System.Serializable]
    public class PlayerDefendingState : PlayerCombatState
    {
        public override void Enter(Hashtable _parameters)
        {
            if(!_parameters.ContainsKey("WeaponsCollection"))
            {
                _parameters.Add("WeaponsCollection", myOwner.Copilot.weaponCollection);
            }
            else
            {
                _parameters["WeaponsCollection"] = myOwner.Copilot.weaponCollection;
            }
            if(!_parameters.ContainsKey("Copilot"))
            {
                _parameters.Add("Copilot", myOwner.Copilot);
            }
            else
            {
                _parameters["Copilot"] = myOwner.Copilot;
            }
            
            myOwner.Copilot.ToggleCopilot(true);
			copilotWindowController.OpenWindow();
            
            base.Enter(_parameters);
        }

		public override void Exit(FSM.FSMState _nextState)
		{
			base.Exit(_nextState);

			// Copilot and window stay for aiming, bullet time and death, matching the aiming
			// state's own check.
			if(_nextState != playerOwner.playerAimingState && _nextState != playerOwner.bulletTimeState && _nextState != myOwner.deathState)
			{
				myOwner.Copilot.ToggleCopilot(false);
                copilotWindowController.CloseWindow();
			}
		}
    }

    /// <summary>
    /// Forwards to BulletTimeState unchanged.
    /// </summary>
    [System.Serializable]
    public class PlayerBulletTime : BulletTimeState
    {
        #region Redefined Methods: Init, Enter, Exit, Update
        
        public override void Init()
        {
            base.Init();
        }
        
        public override void Enter(Hashtable _parameters)
        {
            base.Enter(_parameters);
        }
        
        public override void Update()
        {
            base.Update();
        }

        #endregion
    }

    /// <summary>
    /// FOV limits: 32 at full aim charge; the distance-based FOV stays between 35 and 60.
    /// </summary>
    private const float MIN_AIMING_FOV = 32;
    private const float MIN_FOV_BY_DISTANCE = 35;
	private const float MAX_AIMING_FOV = 60;

    /// <summary>
    /// Compared against squared distance in ChangeFovByDistance.
    /// </summary>
    private const float DISTANCE_FOR_MAX_FOV = 750;
    private const float DISTANCE_FOR_MIN_FOV = 200;

    #region Fields

    public PlayerAttackingState attackingState;
    public PlayerDefendingState defendingState;
    public PlayerAimingState playerAimingState;
    public PlayerBulletTime bulletTimeState;

    public int WeaponSwitches;

    #endregion

    private bool isGoingToShootSecondary;
    /// <summary>
    /// Seconds the secondary weapon is ready but unused; added to by both combat and aiming states,
    /// reported and zeroed in the aiming state's Exit.
    /// </summary>
    private float secondaryWeaponReadyTimeCounter;
    #region Redefined Methods: Attack, Defend, BulletTime

    /// <summary>
    /// goToSecondary reaches PlayerCombatState.Enter, which then jumps to aiming.
    /// </summary>
    public override void Attack(bool _goToSecondary = false)
    {
		Fsm.ChangeState(attackingState, new Hashtable() { { "goToSecondary", _goToSecondary } });
    }

    public override void Defend(bool _goToSecondary = false)
    {
		Fsm.ChangeState(defendingState, new Hashtable() { { "goToSecondary", _goToSecondary } });
    }

    /// <summary>
    /// The "die" flag is read by BulletTimeState.
    /// </summary>
    public override void BulletTime(bool _goingToDie)
    {
		Fsm.ChangeState(bulletTimeState, new Hashtable() { { "die", _goingToDie } });
    }
    #endregion

    #region Properties

    /// <summary>
    /// Null when no object tagged WeaponsCamera exists; aiming then uses its default offset.
    /// </summary>
    public CameraAnchorOffsets CameraAnchorOffsets { get; private set; }

    #endregion

    #region Methods

    /// <summary>
    /// Linear map of squared distance to FOV, clamped to 35–60: 200 or less gives 60, 750 or more
    /// gives 35, and 475 gives (475 − 200) × (−25) / 550 + 60 = 47.5. Skipped until the enemy is
    /// initialized.
    /// </summary>
    private void ChangeFovByDistance()
    {
        if(GameMode.Instance.EnemyVehicle.IsInitialized())
        {
            float distance = (GameMode.Instance.EnemyVehicle.CarTransform.position - CarTransform.position).sqrMagnitude;
            float fov = ((distance - DISTANCE_FOR_MIN_FOV) * (MIN_FOV_BY_DISTANCE - MAX_AIMING_FOV) / (DISTANCE_FOR_MAX_FOV - DISTANCE_FOR_MIN_FOV)) + MAX_AIMING_FOV;
            fov = Mathf.Clamp(fov, MIN_FOV_BY_DISTANCE, MAX_AIMING_FOV);
            cameraController.ChangeFOVWithSpeed(fov, 5);
        }
    }

    #endregion

	#region Inherited Methods & Properties
	#region Variables

    private CameraController cameraController;

	#endregion
	#region Methods

	public override void Initialize(GameObject _target, CarIA _ia, int _copilotIndex, bool _isPlayer)
	{
		base.Initialize(_target, _ia, _copilotIndex, _isPlayer);

        cameraController = Camera.main.GetComponent<CameraController>();

        // With the finger reticle the HUD sights cast the rays; otherwise the main camera's
        // controller casts both.
        if(DRInput.Instance.useFingerReticle)
        {
            PrimaryTargetCaster = DRHud.Instance.weaponSight.GetComponent<ReticleWeaponCaster>();
            SecondaryTargetCaster = DRHud.Instance.secondarySight.GetComponent<ReticleWeaponCaster>();
        }
        else
        {
            PrimaryTargetCaster = cameraController;
            SecondaryTargetCaster = cameraController;
        }

		Weapons.Initialize(PrimaryTargetCaster, SecondaryTargetCaster, LayerMask.LayerToName(_target.layer), bulletsLayer);
        // The car needs a Root/Body/Copilot_Anchor child path.
        Transform copilotAnchor = CarTransform.FindChild("Root").FindChild("Body").FindChild("Copilot_Anchor");
        if(Copilot != null)
        {
            Copilot.InitializeCopilot(CarTransform, copilotAnchor, PrimaryTargetCaster, SecondaryTargetCaster, LayerMask.LayerToName(_target.layer), bulletsLayer);
        }


        // Registers the four player states that Attack, Defend and BulletTime switch among.
        Fsm.AddFSMState(attackingState, defendingState, playerAimingState, bulletTimeState);
        
        if(Blackboard.Instance.godMode)
        {
            LifeModule.invulnerable = true;
        }

        GameObject weaponsCameraGO = GameObject.FindGameObjectWithTag("WeaponsCamera");
        if(weaponsCameraGO != null)
        {
            CameraAnchorOffsets = weaponsCameraGO.GetComponent<CameraAnchorOffsets>();
        }
	}

	#endregion
	#endregion
}
