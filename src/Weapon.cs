using System.Collections;
using UnityEngine;

public class Weapon : MonoBehaviour , IWeapon{

    private const float BULLET_HOLE_LIFETIME = 10.0f;


    /// <summary>
    /// Calculates the damage to the current attack
    /// </summary>
    public delegate float DamageCalculatedHandler(Weapon _weapon, Transform _target, Vector3 _point, float _damage, LifeModule _lifeModule, HitElementInfo _hitInfo);
    public event DamageCalculatedHandler OnDamageCalculated;

    /// <summary>
    /// When the trigger is pressed of realeased
    /// </summary>
    public delegate void OnTriggerChangeHandler(bool _enable);
    public event OnTriggerChangeHandler OnTriggerChange;

    /// <summary>
    /// When a bullate is fired
    /// </summary>
    public delegate void OnBulletShootHandler(Vector3 _shotDirection, Weapon _who, Transform _target);
    public event OnBulletShootHandler OnBulletShoot;

    public delegate void OnReloadedHandler();
    public event OnReloadedHandler OnReloaded;

    public delegate void OnReloadingHandler(float _reloadTime);
    public event OnReloadingHandler OnReloading;


    /// <summary>
    /// Various weapon settings
    /// </summary>
    /// 
    //Time between shotos
    public float fireRate = 0.1f;
    //Max bullets of the magazine
    public int magazineCapacity = 30;
    //If this is a single shoot weapon
    public bool singleShoot = true;
    //When in automatic mode, number of shots until reach maximum spread
    public int shootsToMaxSpread = 10;
    //After the max spread, if weapon is released, the spread will be decreased to the min spread
    public float spreadCooldown = 1.0f;
    //Object which stores target raycasting
    public WeaponTargetCaster targetCaster;
    //Fx container with particle fxs and sound fxs
    public HitFXContainer hitFxContainer;
    //Prefab of the bullet
    public Bullet bullet;
    //Offset applied to the bullet shot
    private Vector3 fixedBulletOffset = Vector3.zero;
    //Bullet lifetime
    public float bulletLifeTime;
    //Shoot position of bullets
    public Transform shootPoint;
    //Sound fired when the gun shoots
    public AudioClip shootSound;
    //Sound when the trigger is pressed before firing. Only for automatic weapons. Delay between pressing trigger and firing with all bullets with the same spread.
    public AudioClip startingSound;
    //Sound when release the trigger before firing all bullets
    public AudioClip stopSound;
    //Reload sound
    public AudioClip reloadSound;
    //Muzzle particles
    public ParticleSystem shootParticles;
    //Starting Time, only for automatic weapons. Delay between pressing trigger and firing with all bullets with the same spread.
    public float startingTime = 0.0f;
    //Seconds of reloading time of the weapon of discharging a new magazine
    public float reloadTime;
    /// <summary>
    /// WeaponDamage
    /// </summary>
    /// 
    //Weapon damage
    public float weaponDamage;
    //Type of damage given. Check Lifemodule to see differents damage types.
    public LifeModule.DamageTypes damageType;
    //If this weapon gifs instant damage or bullets
    public bool instant = false;
    //If true, when bullet is shoot, the the damage is calculated before launching the bullet. If bullet has a lifetime, and in that time the player moves the character, the damage calculation is done in the position at shooting time. If false the damage is calculated when a player is hit during the bullet life
    public bool preCalculateDamage = false;
    //If true it shows all bullets are aiming to the same objectives. Do not work with not instant bullets. Those bullets will explode in the air. Required a layer configuration to not be destroyed by other objects in the scene
    public bool goToCollisionPoint;
    /// <summary>
    /// Spread
    /// </summary>
    //Minimum weapon spread
    public float minSpread;
    //Maximum weapon spread
    public float maxSpread;
    //If spread must be managed manually. Example for enemies which can do different hit %
    public bool manageSpreadManually;
    //Curve to reset spread after shooting
    public AnimationCurve spreadCurve;
    //Layer to be ignored by bullet when instant is set to false
    public string layerToIgnore;
    //Bullets layer. Used to ignore collisions between bullets and weaponHolders
    public string bulletsLayer;
    //If hit element damage modifiers and damage types are applied to the damage
    public bool applyDamageModifiers;
    //General debug information
    public bool debugInfo;

    /// <summary>
    /// Start Variables
    /// </summary>
    //Remaining time until fire
    private float shotTimeCounter;
    //How many time is pressing the trigger
    private float pressingTriggerCounter = 0.0f;
    //Reference to not share audiosource with other audio types
    private AudioSource shootAudioSource;
    //If gun can shoot
    private bool shootFlag;
    //If weapon has been fired previously. Used to play start sound before shooting for the first time
    private bool firstShoot = false;
    //If weapon is currently reloading
    private bool reloading;
    private float reloadingStartTime = 0.0f;
    //Instanced particles in the world (Needs to instance them to be able to stop particles at any time
    private ParticleSystem instancedShootParticles;
    //Current weapon spread
    private float currentSpread;
    //Bullets fired in the current magazine
    private int shotsCounter = 0;
    //Set if weapon is already initialized
    private bool initialized = false;
    //Total damage done for the user. Can be used as a weapon. Example: A weapon which shoots crossbows and destroyes if objective is hit
    private float totalDamageDone = 0.0f;
    //Number of hits to target
    private float totalHits = 0;
    //Number of shots to target (Hit or not)
    private float totalShots = 0;

    public Bullet LastShot
    {
        get;
        private set;
    }

#region Init

    public void Initialize()
    {
        // Calling Initialize more than once does nothing after the first run, so it is safe to
        // call from Awake and still have Start's fallback.
        if (this.initialized)
        {
            return;
        }

        if (this.bullet != null)
        {
            // The bullet prefab is registered with the pool up front, so later Get calls reuse
            // instances instead of allocating during play.
            PoolManager.Instance.Register(this.bullet.gameObject);
        }
        else if (this.bullet == null && !this.instant)
        {
            Debug.LogError("[ERROR] No instant weapons needs a bullet assigned in the inspector: " + this.name);
        }

        // The muzzle particles are instantiated once and parented to shootPoint so they follow the
        // barrel and can be stopped at any time. shootParticles and shootPoint must be assigned
        // before this runs.
        GameObject particles = GameObject.Instantiate(this.shootParticles.gameObject) as GameObject;

        particles.transform.position = this.shootPoint.transform.position;
        particles.transform.rotation = this.shootPoint.transform.rotation;
        particles.transform.parent = this.shootPoint;
        this.instancedShootParticles = particles.GetComponent<ParticleSystem>();

        // The shot sound needs its own AudioSource on shootPoint. The loop flag is toggled on it
        // for automatic fire.
        if ((this.shootAudioSource = this.shootPoint.GetComponent<AudioSource>()) == null)
        {
            Debug.LogWarning("ShooitPoint hasn't an AudioSource attached, adding one automatically, add one manually if you want to configure it");
            this.shootAudioSource = this.shootPoint.gameObject.AddComponent<AudioSource>();
            this.shootAudioSource.rolloffMode = AudioRolloffMode.Linear;
        }

        // Instant weapons never launch a Bullet to carry a precomputed value, so damage is always
        // worked out at the moment of the hit.
        if (this.instant)
        {
            this.preCalculateDamage = false;
        }

        // Starting the counter at fireRate lets the first shot fire on the first Update after the
        // trigger is pressed, without waiting one fire interval.
        this.shotTimeCounter = this.fireRate;
        this.currentSpread = this.minSpread;
        this.initialized = true;

        // IgnoreLayerCollision changes the project-wide physics matrix, not just this weapon, so
        // every weapon naming the same two layers shares the setting. It only runs when both layer
        // names are set.
        if (!string.IsNullOrEmpty(this.bulletsLayer) && !string.IsNullOrEmpty(this.layerToIgnore))
        {
            int bullet = LayerMask.NameToLayer(this.bulletsLayer);
            int ignore = LayerMask.NameToLayer(this.layerToIgnore);

            Physics.IgnoreLayerCollision(bullet, ignore);
        }
    }

    private void Start()
    {
        if (!this.initialized)
        {
            Debug.LogWarning("Initializing weapon automatically, you should call Initialize in the Awake to do allocation operations in loading time");
            Initialize();
        }
    }

#endregion

    private void Update()
    {
        bool lMagazineEmpty = false;

        if (this.shootFlag)
        {
            bool lShootTimeFlag = this.shotTimeCounter >= this.fireRate;
            // Single-shot weapons skip the starting delay. Automatic weapons fire only once the
            // trigger has been held for startingTime seconds.
            bool lStartingTimeFlag = this.singleShoot || (this.pressingTriggerCounter >= this.startingTime);
            // Despite its name, lMagazineEmpty is true when rounds remain. The same inverted
            // meaning is used again below.
            lMagazineEmpty = !this.IsMagazineEmpty();

            if (lShootTimeFlag && lStartingTimeFlag && lMagazineEmpty)
            {
                Shoot();
            }
            else if (!lStartingTimeFlag && this.currentSpread > this.minSpread)   //If spread is big and user is still pressing the trigger, spread must be reset
            {
                DecreaseSpread();
            }

            this.pressingTriggerCounter += Time.deltaTime;

            // A single-shot weapon releases the trigger in the same frame, so each PressTrigger
            // gives at most one shot.
            if (this.singleShoot)
            {
                ReleaseTrigger();
            }
        }
        else if (this.currentSpread > this.minSpread)   //If spread is big and the trigger is released, spread must be reset
        {
            DecreaseSpread();
        }


        lMagazineEmpty = !IsMagazineEmpty();

        // An empty magazine starts reloading on its own. Reload is not reached again while
        // reloading is true, so the reload sound and OnReloading fire once per reload.
        if (!lMagazineEmpty && !this.reloading)
        {
            Reload();
        }

        // The trigger is held released for the whole reload. PressTrigger also refuses while the
        // magazine reads as empty.
        if (this.reloading)
        {
            ReleaseTrigger();
        }

        if (this.reloading && (Time.timeSinceLevelLoad - this.reloadingStartTime) >= this.reloadTime)
        {
            ReloadCompleted();
        }

        // The counter grows every frame, even while not firing. A pause longer than fireRate
        // therefore allows an immediate shot on the next press.
        this.shotTimeCounter += Time.deltaTime;
    }

    private void Shoot()
    {
        MuzzleFlashFx();

        RaycastHit hit = new RaycastHit();

        if (this.goToCollisionPoint)
        {
            Vector2 spreadVector = GetRandomSpreadVector();
            hit = this.targetCaster.GetRaycastHit(spreadVector);
            Vector3 raycastDirection = this.targetCaster.GetRaycastDirection(spreadVector);

            if (this.debugInfo)
            {
                Debug.DrawRay(this.targetCaster.transform.position, raycastDirection * 30.0f, Color.green, 2.0f);
            }

            if (hit.transform != null)  //If hit something with the raycast
            {

                if (this.instant)   //Selfcalculate damage of the bullet because it explodes when the bullet reaches the crosshair
                {
                    BulletCollision(this.weaponDamage, this.damageType, hit.point, hit.normal, raycastDirection, hit.transform, hit.collider.transform);
                }
                else //Launch a bullet that will collide with the crosshair
                {
                    this.LastShot = CreateBullet(hit, raycastDirection);
                }
            }
            else if (hit.transform == null && !this.instant) //If it hits nothing, it should shoot the bullet anyway if it has lifetime
            {
                this.LastShot = CreateBullet();
            }
        }
        else //Shoots bullet normally
        {
            this.LastShot = CreateBullet();
        }

        //Restores and increases different variables used on the shooting
        this.shotTimeCounter = 0;
        this.firstShoot = false;
        this.shotsCounter++;
        this.totalShots++;

        IncreaseSpread();

        if (this.OnBulletShoot != null)
        {
            // When goToCollisionPoint is off, hit stays a default RaycastHit with no collider, so
            // listeners get shootPoint.forward and a null target.
            if (hit.collider == null)
            {
                this.OnBulletShoot(this.shootPoint.forward, this, null);
            }
            else
            {
                this.OnBulletShoot((hit.point - this.shootPoint.position).normalized, this, hit.transform);
            }
        }
    }

#region Public Interface

    public void PressTrigger()
    {
        if (IsMagazineEmpty() || shootFlag)
        {
            return;
        }

        this.shootFlag = true;
        this.firstShoot = true;

        //If starting sound is configured, and current weapon is not a singleshoot
        if (this.startingTime > 0.0f && !this.singleShoot)
        {
            SoundManager.Instance.PlaySound(this.startingSound, this.shootAudioSource, this.gameObject);
        }

        if (OnTriggerChange != null)
        {
            OnTriggerChange(true);
        }
    }

    public void ReleaseTrigger()
    {
        if (!this.shootFlag)
        {
            return;
        }

        this.shootFlag = false;

        // Coroutines can only start on an active object, so the particle stop is skipped when the
        // weapon is disabled.
        if (this.gameObject.activeSelf && this.gameObject.activeInHierarchy)
        {
            StartCoroutine(DelayedStopMuzzleParticles());
        }

        if (this.shootAudioSource.loop)
        {
            SoundManager.Instance.Stop(this.shootAudioSource);
            this.shootAudioSource.loop = false;
            SoundManager.Instance.PlaySound(this.stopSound, this.shootAudioSource, this.gameObject);
        }

        if (OnTriggerChange != null)
        {
            OnTriggerChange(false);
        }


        this.pressingTriggerCounter = 0.0f;
    }

#endregion

    private LayerMask GetWeaponLayerMask()
    {
        return this.targetCaster.castMask;
    }

    public float GetDps()
    {
        //Calculates the Dps using Max Magazine
        float maxSeconds = 10000000000.0f;

        // Example: 30 rounds at 0.1 s take 3 s. With a 2 s reload and no starting time, one cycle
        // is 5 s. Over 1e10 s that gives 2e9 cycles and 6e9 firing seconds. Damage 10 at 10 shots
        // per second then gives 60 DPS, which is three fifths of the raw 100.
        float secondsInMagazine = this.magazineCapacity * fireRate;
        //Number of magzines in max seconds
        float magazineCount = Mathf.Floor(maxSeconds / (secondsInMagazine + this.reloadTime + this.startingTime));
        //Remain seconds after secondsInMagazine*maxMagFloor
        float secondsWithNoMaxMagazine = maxSeconds - magazineCount * (this.reloadTime + this.startingTime);

        float totalDamage = secondsWithNoMaxMagazine * this.weaponDamage * (1 / fireRate);

        float dps = totalDamage / maxSeconds;


        return dps;
    }

    public void SetFixedOffset(Vector3 _offset)
    {
        this.fixedBulletOffset = _offset;
    }


    public void BulletCollision(Bullet _bullet, Collision _collision, Transform _colliderTransform)
    {
        // Only the first contact point is used. A pooled bullet carries its own damage, type and
        // target.
        BulletCollision(_bullet.GetDamage(), _bullet.GetDamageType(), _collision.contacts[0].point, _collision.contacts[0].normal, _bullet.transform.forward, _bullet.Target, _colliderTransform, _bullet);
    }

    private void BulletCollision(float _damage, LifeModule.DamageTypes _damageType, Vector3 _point, Vector3 _normal, Vector3 _dir, Transform _target, Transform _colliderTransform, Bullet _bullet = null)
    {
        // Returning here on zero damage means no hit effects, no damage and no hit counting.
        if (this.instant && _damage == 0)  //Not calculate if it's the special case of a non instant bullet which didn't hit anything
        {
            return;
        }

        //Instantiate prefabs and play particles and sounds for the hit point
        BulletHitFx(_point, _normal, _target, _colliderTransform);

        if (_target == null)
        {
            Debug.LogWarning("Bullet collides with something but target is null. Bullet Target must always be set on collision, it must be the object wich collided with the bullet");
            return;
        }


        LifeModule lifeModule = _target.GetComponent<LifeModule>();

        if (lifeModule == null)
        {
            return;
        }

        float lifeBeforeHit = lifeModule.GetCurrentLife();

        GameObject bulletSource = (_bullet == null ? this.gameObject : _bullet.gameObject);

        LifeModule.DamageTypes damageType = _damageType;

        Transform hitPart = _colliderTransform;
        
        // A passed damage of -1 forces a fresh calculation even when preCalculateDamage is on.
        if (!this.preCalculateDamage || _damage == -1)
        {
            float damage = CalculateDamage(_point, _dir, _target, _colliderTransform, ref damageType, ref hitPart);

            if (damage > 0)
            {
                totalHits++;
            }

            lifeModule.ApplyDamage(damage, bulletSource, hitPart, _point, _normal, false, damageType);
        }
        else
        {
            if (_damage > 0)
            {
                totalHits++;
            }

            lifeModule.ApplyDamage(_damage, bulletSource, hitPart, _point, _normal, false, damageType);
        }

        // Damage done is measured as the life actually lost, so resistances and overkill past zero
        // life are not counted.
        this.totalDamageDone += lifeBeforeHit - lifeModule.GetCurrentLife();
    }

    public void BulletExplodesInAir(Bullet _bullet)
    {
        BulletHitFx(_bullet.transform.position, _bullet.transform.forward * -1.0f, null, null);
    }

    private HitElementInfo GetInternalDamageModifier(Vector3 _point, Vector3 _damageDir)
    {
        // Starting at float.MinValue lets any modifier, even a negative one, win against "nothing
        // found yet".
        float highestDamageModifier = float.MinValue;
        HitElementInfo chosenHitInfo = null;
        float internalRaycastLength = 1.0f;

        if (this.debugInfo)
        {
            Debug.DrawRay(_point, _damageDir * internalRaycastLength, Color.yellow, 1.0f);
        }

        // The probe goes 1 unit into the target along the shot direction. Of all hit elements
        // crossed it keeps the largest damageModifier and skips elements named NONE. It returns
        // null when none is found.
        foreach (RaycastHit hit in Physics.RaycastAll(_point, _damageDir, internalRaycastLength, this.GetWeaponLayerMask()))
        {
            HitElementInfo tmpInfo = hit.collider.GetComponent<HitElementInfo>();

            if (tmpInfo != null && tmpInfo.elementName != HitElementInfo.HitParts.NONE && tmpInfo.damageModifier > highestDamageModifier)
            {
                if (this.debugInfo)
                {
                    Debug.Log("DAMAGE MODIFIER FOUND: " + tmpInfo.elementName + " " + tmpInfo.damageModifier);
                }
                chosenHitInfo = tmpInfo;
                highestDamageModifier = chosenHitInfo.damageModifier;
            }
        }

        return chosenHitInfo;
    }

    private float CalculateDamage(Vector3 _point, Vector3 _damageDir, Transform _target, Transform _colliderTransform, ref LifeModule.DamageTypes _damageType, ref Transform _hitPart)
    {
        float damage = this.weaponDamage;
        LifeModule lifeModule = _target.GetComponent<LifeModule>();

        if (lifeModule != null)
        {
            // LifeModule receives the reversed direction, pointing from the target back toward the
            // shooter.
            damage = lifeModule.CalculteDamage(damage, this.gameObject, _point, _damageDir * -1.0f, _damageType);
        }
        else
        {
            //The collider is not a life module
            return 0;
        }

        // When the target has no LifeModule the method returns 0 above, and _hitPart is left as
        // the caller passed it.
        _hitPart = _colliderTransform;
        HitElementInfo hitInfo = null;

        if (this.applyDamageModifiers)
        {
            //If damageType is changed
            //If damageModifier is different than 1.0
            hitInfo = GetInternalDamageModifier(_point, _damageDir);

            //Damage modifier could be gathered internally, or from the hit collider
            if (hitInfo == null)
            {
                // The hit collider's own HitElementInfo is used only when the internal probe found
                // nothing.
                hitInfo = _colliderTransform.GetComponent<HitElementInfo>();
            }

            if (hitInfo != null)
            {
                if (hitInfo.damageType != LifeModule.DamageTypes.NONE)
{
                    //Apply custom damage type
                    _damageType = hitInfo.damageType;
                }

                //Increase damage if hit info is valid
                damage *= hitInfo.damageModifier;

                //Use collider transform, not the external root, to load life modules on a partially split gameObject
                _hitPart = hitInfo.transform;
            }
        }

        if (this.OnDamageCalculated != null)
        {
            // Subscribers get the final say and can replace the damage. With several subscribers,
            // only the last one's return value is kept.
            damage = this.OnDamageCalculated(this, _target, _point, damage, lifeModule, hitInfo);
        }


        return damage;
    }

    private void IncreaseSpread()
    {
        if (this.manageSpreadManually)  //Spread is managed externally, no calcs needed
        {
            return;
        }

        // After a reload the first shot restarts from minSpread, so spread left over from the
        // previous magazine does not carry over.
        if (this.shotsCounter == 0)  //first shot give 100%
        {
            this.currentSpread = minSpread;
        }

        if (this.currentSpread < this.maxSpread)
        {
            // Example: minSpread 1, maxSpread 5 and shootsToMaxSpread 10 add 0.4 per shot, so
            // maximum spread is reached after 10 shots. If shootsToMaxSpread is 0 the step is
            // infinite and the clamp jumps straight to maxSpread.
            float shootsToMaxSpread = (this.maxSpread - this.minSpread) / this.shootsToMaxSpread;
            this.currentSpread += shootsToMaxSpread;
            this.currentSpread = Mathf.Clamp(this.currentSpread, this.minSpread, this.maxSpread);
        }
    }

    private void DecreaseSpread()
    {
        if (this.manageSpreadManually)  //Spread is managed externally, no calcs needed
        {
            return;
        }

        if (this.currentSpread > this.minSpread)
        {
            //Calculate minSpread decrease using spread limit, spread cooldown and delta time to decrease linearly
            float minSpreadDecrease = (maxSpread - minSpread) / this.spreadCooldown * Time.deltaTime;
            this.currentSpread -= minSpreadDecrease;
            this.currentSpread = Mathf.Clamp(this.currentSpread, this.minSpread, this.maxSpread);
        }
    }

    public float GetCurrentSpread()
    {
        return this.currentSpread;
    }

    public float GetCurrentSpreadProgress()
    {
        // Gives 0 at minSpread and 1 at maxSpread. If min equals max the result is not a number.
        return (GetCurrentSpread() - this.minSpread) / (this.maxSpread - this.minSpread);
    }

    //If spead must be managed manually
    public void SetSpreadManually(float _progress)
    {
        // _progress 0 gives minSpread and 1 gives maxSpread. Values outside 0 to 1 are not
        // clamped.
        this.currentSpread = this.minSpread + ((this.maxSpread - this.minSpread) * _progress);
    }

    //Returns magzine capacity
    public int GetMaxMagazineCapacity()
    {
        return this.magazineCapacity;
    }

    //Returns curerent magazine capacity
    public int GetCurrentMagzine()
    {
        return this.magazineCapacity - this.shotsCounter;
    }

    //Returns current weapon magzine progress
    public float GetMagzineProgress()
    {
        return (float)this.shotsCounter / this.magazineCapacity;
    }

    //Returns reload progress
    public float GetReloadProgress()
    {
        // This is only meaningful while reloading. It passes 1 once reloadTime has elapsed, until
        // Update completes the reload.
        return (Time.timeSinceLevelLoad - this.reloadingStartTime) / this.reloadTime;
    }

    //Returns if this weapon magzine is empty
    public bool IsMagazineEmpty()
    {
        // The magazine counts as empty only on exact equality. ForceReloading relies on this by
        // setting the counter to full capacity.
        return this.shotsCounter == this.GetMaxMagazineCapacity();
    }

    public bool IsReloading()
    {
        return this.reloading;
    }

    public float GetMaxTimeShooting()
    {
        return this.GetMaxMagazineCapacity() * this.fireRate;
    }

    public void ReloadCompleted(bool _notify = true)
    {
        this.shotsCounter = 0;
        this.reloading = false;
        this.reloadingStartTime = 0.0f;

        if (_notify && OnReloaded != null)
        {
            OnReloaded();
        }
    }

    //Starts reloading
    public void Reload()
    {
        this.reloading = true;
        this.reloadingStartTime = Time.timeSinceLevelLoad;
        SoundManager.Instance.PlaySound(this.reloadSound, this.shootPoint.position, 500.0f, 1.0f, 1.0f, 1.0f);

        if (OnReloading != null)
        {
            OnReloading(this.reloadTime);
        }
    }

    //Force to reload the weapon. Uses very special cases
    public void ForceReloading()
    {
        this.shotsCounter = this.GetMaxMagazineCapacity();
        this.Reload();
    }

    public void MuzzleFlashFx()
    {
        // Automatic weapons start a looping shot sound and the particles only on the first shot of
        // a burst. ReleaseTrigger later stops the loop and plays stopSound.
        if ((this.firstShoot && !this.singleShoot) || this.singleShoot)
        {
            this.instancedShootParticles.Play();
            this.shootAudioSource.loop = !this.singleShoot;
            SoundManager.Instance.PlaySound(this.shootSound, this.shootAudioSource, this.gameObject);
        }
    }

    private IEnumerator DelayedStopMuzzleParticles()
    {
        // Particles stop at the end of the frame, so a shot fired in the same frame as the release
        // still shows its flash.
        yield return new WaitForEndOfFrame();

        if (this.instancedShootParticles != null)
        {
            this.instancedShootParticles.Stop();
        }
    }

    /// <summary>
    /// Makes fx of the hit knowing the hit position, normal and collider (_colliderTransform)
    /// </summary>
    public void BulletHitFx(Vector3 _position, Vector3 _normal, Transform _target, Transform _colliderTransform)
    {
        HitFXContainer.HitFx hitFx = null;

        if (_colliderTransform != null)
        {
            // A hit with no collider, such as a bullet expiring in the air, uses the AIR effect
            // set.
            hitFx = this.hitFxContainer.GetFx(_colliderTransform);
        }
        else
        {
            hitFx = this.hitFxContainer.GetFx(HitFXContainer.HitSurfaceTypes.AIR);
        }

        // Particles are pushed 0.2 units out along the normal so they appear in front of the
        // surface.
        PlayParticles(hitFx.particle, _position + (_normal * 0.2f), _normal);
        SoundManager.Instance.PlaySound(hitFx.GetRandomSound(), _position, 50.0f, 1.0f, 1.0f, UnityEngine.Random.Range(0.8f, 1.2f));
    }

    public float GetDamageDone()
    {
        return this.totalDamageDone;
    }

    public float GetAccuracy()
    {
        // Returns 0 before any shot instead of dividing by zero. Hits are counted only when
        // computed damage is above 0.
        return this.totalShots == 0 ? 0.0f : (this.totalHits / this.totalShots);
    }

    public float GetTotalShots()
    {
        return this.totalShots;
    }

    private void PlayParticles(GameObject _particlesPrefab, Vector3 _position, Vector3 _normal)
    {
        ParticleSystemManager.Instance.Emit(_particlesPrefab, _position, _normal, true);
    }

    private Bullet CreateBullet(RaycastHit _hit, Vector3 _shootingDir)
    {
        Bullet newBullet = null;
        LifeModule.DamageTypes damageType = this.damageType;
        Transform hitPart = null;

        //Pre calculate damage for the bullet before crossing any possible mask
        float damage = preCalculateDamage ? CalculateDamage(_hit.point, _shootingDir, _hit.transform, _hit.collider.transform, ref damageType, ref hitPart) : weaponDamage;

        //Apply a fixed position to the bullet
        Vector3 localPoint = _hit.point - _hit.transform.position + this.fixedBulletOffset;

        newBullet = PoolManager.Get<Bullet>(bullet.gameObject, this.shootPoint.position, Quaternion.LookRotation(this.shootPoint.forward, Vector3.up));
        newBullet.gameObject.layer = LayerMask.NameToLayer(this.bulletsLayer);
        // Pooled bullets are reused, so leftover state is cleared before Shoot.
        newBullet.Reset();
        newBullet.Shoot(this, _hit.transform, hitPart, localPoint, damage, damageType);

        return newBullet;
    }

    private Bullet CreateBullet()
    {
        Bullet newBullet = null;

        newBullet = PoolManager.Get<Bullet>(bullet.gameObject, this.shootPoint.position, Quaternion.LookRotation(this.shootPoint.forward, Vector3.up));
        newBullet.gameObject.layer = LayerMask.NameToLayer(this.bulletsLayer);
        newBullet.Reset();
        newBullet.Shoot(this, this.weaponDamage, this.damageType);
        // The bullet is re-aimed along the caster's centre ray with no spread, overriding the
        // shootPoint rotation used when spawning.
        newBullet.transform.rotation = Quaternion.LookRotation(this.targetCaster.GetRaycastDirection(Vector2.zero));

        return newBullet;
    }

    private Vector2 GetRandomSpreadVector()
    {
        Vector2 vector = Vector2.zero;

        //Calculate random spread if spread is not 0
        if (GetCurrentSpread() > 0)
        {
            // Spread is treated as a diameter. Offsets are drawn in a square of that width, not a
            // circle.
            float spreadRadius = GetCurrentSpread() / 2.0f;	//Diameter to Radius
            vector.x = UnityEngine.Random.Range(-spreadRadius, spreadRadius);
            vector.y = UnityEngine.Random.Range(-spreadRadius, spreadRadius);
        }

        return vector;
    }
          

    private void OnDrawGizmosSelected()
    {

        if (!this.debugInfo || this.targetCaster == null)
        {
            return;
        }

        Gizmos.color = Color.red;

        Gizmos.DrawLine(this.targetCaster.transform.position, this.targetCaster.transform.position + (this.targetCaster.transform.forward * 90));
        Gizmos.color = Color.magenta;
        Gizmos.DrawLine(this.shootPoint.transform.position, this.shootPoint.transform.position + (this.shootPoint.transform.forward * targetCaster.maxCastDistance));
    }
}
