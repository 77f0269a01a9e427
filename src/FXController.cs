/*
 * Drives a vehicle's sound and visual feedback. Engine and skid loops are updated every frame from
 * engine RPM, floor tag and drift intensity, and collisions play throttled sounds and sparks. Life
 * changes bring player camera shake, smoke or fire particles as life falls, and blinking of hit
 * parts, while a kill sets off a timed launch. Awake builds the sound pool and loops, OnEnable
 * subscribes to gear, life and kill events, and Start hooks the scene initializer so player
 * weapons are registered once the game mode is ready. Damage and death state lives in fields that
 * Update and the coroutines read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;


public class FXController : MonoBehaviour 
{
	public VehicleSoundsContainer sounds;
	
	public GameObject deathParticles;
	public GameObject collisionParticles;
	public GameObject heavilyDamageParticles;
	public GameObject damageChangeParticles;
	public GameObject damageParticles;
	
	public AnimationCurve damageFadeCurve;
	
	public Collider carCollider;
	
	public Color criticalPartColor;
	public Color reducedDamageColor;
	
	/// <summary>
	/// Tweened from 0 to 1 by HOTween on each weak-part hit; the update callback colours the part
	/// from the tween's own elapsed time, not from this value.
	/// </summary>
	[HideInInspector] public float weakPartColorProgress;
	
	private static readonly float ENGINE_MAX_PITCH = 1.30f;
	private static readonly float ENGINE_MIN_PITCH = 0.70f;
	/// <summary>
	/// Compared against the squared relative velocity, so a hit needs a closing speed above about
	/// 3.16 units per second to be heard.
	/// </summary>
	private static readonly float MIN_FORCE_FOR_COLLISION_SOUND = 10f;
	private static readonly float MIN_TIME_BETWEEN_COLLISION_SOUNDS = 0.3f;
	private static readonly float MIN_TIME_BETWEEN_DAMAGE_EFFECTS = 0.4f;
	private static readonly float WEAPON_RECOIL_MODIFIER = 3f;
	
	/// <summary>
	/// Life fractions that bound the particle bands: at or below 0.4 (and above 0.15) light damage
	/// smoke appears, below 0.15 the heavy particles replace it.
	/// </summary>
	[SerializeField][Range(0f, 1f)] private float percentageToHeavyParticles = 0.4f;
	[SerializeField][Range(0f, 1f)] private float percentageToHeavyDamageParticles = 0.15f;
	
	[SerializeField] private PhysicMaterial physicMaterialForDeath;
	[SerializeField] private float forceWhenDeath = 5.0f;
	[Tooltip("The force curve that is going to be used when dead")]
	public AnimationCurve forceCurve;
	
	public float lateralVelocityForDrift = 1.0f;
	public float lateralVelocityForMaxDrift = 2.0f;
	
	public string floorTarmacTag = "FloorTarmac";
	public string floorGravelTag = "FloorGravel";
	
	private VehicleController vehicle;
	private WheelsController wheelsControler;
	private string lastFloorContactTag;
	private AudioSource skidAudioSource;
	private LifeModule lifeModule;
	
	/// <summary>
	/// One tweener per hit part, kept alive with AutoKill(false) so repeated hits restart it
	/// instead of stacking new tweens.
	/// </summary>
	private Dictionary<HitElementInfo, Tweener> damageTweeners = new Dictionary<HitElementInfo, Tweener>();
	
	private ParticleSystem instantiatedHeavilyDamaged;
	private ParticleSystem instantiatedDamaged;
	
	/// <summary>
	/// Start colour of whichever damage particle system is active; UpdateParticleAlpha keeps its
	/// RGB and only rewrites alpha.
	/// </summary>
	private Color originalDamageParticlesColor;
	private Transform originalDamageParticlesTransform;
	
	private Transform myTransform;
	/// <summary>
	/// Guards HandleOnKill so repeated kill events launch the vehicle only once.
	/// </summary>
	private bool alreadyDead;
	
	private Vector3 hitPosition;
	private Vector3 forceDirection;
	private Vector3 torqueDirection;
	/// <summary>
	/// Advanced by one fixed step per Explosion call; the launch ends once it reaches 1.
	/// </summary>
	private float forceCurveTime = 0f;
	
	private bool isPlayer;
	/// <summary>
	/// Time after which the next collision sound may play.
	/// </summary>
	private float timeToPlayNextSound;
	
	private GameObject[] lensFlares;
	
	public AudioSource EngineAudioSource { get; private set; }
	
	private CameraController cameraController;
	private Transform cameraTransform;
	
	private float lastTimeDamage;
	
	// start lights stuff
	private float carStartTimeCounter1;
	private AudioSource startSound1AudioSource;
	private bool startLineSound;

	// temp colors storage for weak parts
	private Color originalCriticalPartColor;
	private Color originalWeakPartColor;
	
	private PowerUpXRay xRay;
	
	/// <summary>
	/// Creates the looping sources here so Update can rely on EngineAudioSource and skidAudioSource
	/// existing; the skid loop starts silent and fades in with drift.
	/// </summary>
	private void Awake()
	{
		// initialize car components
		vehicle = GetComponent<VehicleController>();		
		wheelsControler = GetComponent<WheelsController>();
		lifeModule = GetComponent<LifeModule>();
		
		myTransform = GetComponent<Transform>();		
		
		SoundManager.Instance.CreatePoolInObject(gameObject, 4, audio);
		// add sound of the engine and skid
		EngineAudioSource = SoundManager.Instance.PlaySound(sounds.GetSoundClip(sounds.engineIdle), true, gameObject);
		skidAudioSource = SoundManager.Instance.PlaySound(sounds.GetSoundClip(sounds.driftTarmac), true, gameObject);
		skidAudioSource.volume = 0.0f;
		
		// First start-line rev comes after 0.3 to 0.5 seconds; later revs are spaced 1 to 1.7
		// seconds apart.
		carStartTimeCounter1 = Random.Range(0.3f, 0.5f);
		
		// Flares are cached as GameObjects so ToggleFlares can switch whole objects on and off.
		LensFlare[] flares = GetComponentsInChildren<LensFlare>();
		
		lensFlares = new GameObject[flares.Length];
		for(int i = 0; i < flares.Length; i++)
		{
			lensFlares[i] = flares[i].gameObject;
		}
		
		xRay = FindObjectOfType<PowerUpXRay>();
	}
	
	/// <summary>
	/// cameraController and cameraTransform are set only when a game mode exists, yet player camera
	/// shake, recoil and particle fading all read them.
	/// </summary>
	private void Start()
	{
		if( GameMode.Instance != null )
		{
			GameMode.Instance.GetComponent<SceneInitializer>().OnInitialize += InitializePlayerWeapons;
			cameraController = Camera.main.GetComponent<CameraController>();
			cameraTransform = cameraController.transform;
		}
	}
	
	private void OnEnable()
	{
		vehicle.OnGearChange += HandleOnGearChange;
		lifeModule.OnLifeChange += HandleOnLifeChange;
		lifeModule.OnKill += HandleOnKill;
	}

	private void OnDisable()
	{
		vehicle.OnGearChange -= HandleOnGearChange;
		lifeModule.OnLifeChange -= HandleOnLifeChange;
		lifeModule.OnKill -= HandleOnKill;
	}
	
	/// <summary>
	/// Unsubscribes itself after the first call; until it runs isPlayer stays false, so the vehicle
	/// is treated as non-player.
	/// </summary>
	private void InitializePlayerWeapons()
	{
		isPlayer = CompareTag("Player");
		if( isPlayer )
		{
			RegisterWeapons(GameMode.Instance.PlayerVehicle.Weapons.MainWeapons);
			RegisterWeapons(GameMode.Instance.PlayerVehicle.Weapons.SecondaryWeapons);
		}
		GameMode.Instance.GetComponent<SceneInitializer>().OnInitialize -= InitializePlayerWeapons;
	}
	
	private void Update()
	{
		// update the engine sound, and use the stadistics of the vehicle to calculate it
		if( (vehicle.engineRPM > 0.05) && EngineAudioSource.clip != sounds.engineMove )
		{
			SoundManager.Instance.PlaySound(sounds.GetSoundClip(sounds.engineMove), EngineAudioSource, gameObject);
		}
		else if( (vehicle.engineRPM < 0.05f) && EngineAudioSource.clip != sounds.engineIdle )
		{
			SoundManager.Instance.PlaySound(sounds.GetSoundClip(sounds.engineIdle), EngineAudioSource, gameObject);
		}
		
		// Maps normalized RPM linearly onto the pitch range: RPM 0 gives 0.70, RPM 0.5 gives 1.00,
		// RPM 1 gives 1.30, then scaled by the global pitch.
		EngineAudioSource.pitch = ((ENGINE_MAX_PITCH - ENGINE_MIN_PITCH) * vehicle.engineRPM + ENGINE_MIN_PITCH) * SoundManager.Instance.pitch;
		
		// update skid sound and particles
		AudioClip skidClip = sounds.GetSoundClip(sounds.driftTarmac);
		// Clips are only swapped when the floor tag changes; any tag other than tarmac or gravel
		// keeps the tarmac default.
		if( !string.Equals(vehicle.lastFloorTag, lastFloorContactTag) )
		{
			if( string.Equals(vehicle.lastFloorTag, floorTarmacTag) )
			{
				skidClip = sounds.GetSoundClip(sounds.driftTarmac);
			}
			else if(string.Equals(vehicle.lastFloorTag, floorGravelTag))
			{
				skidClip = sounds.GetSoundClip(sounds.driftGravel);
			}
			else if( string.Equals(vehicle.lastFloorTag, "Untagged") )
			{
				Debug.LogWarning("[WARNING] You have forget to include a floorTag");
			}
			else// none of the above floors
			{
				skidAudioSource.volume = 0.0f;
			}
			
			SoundManager.Instance.PlaySound(skidClip, skidAudioSource, gameObject);
			lastFloorContactTag = vehicle.lastFloorTag;
		}
		
		// The step of deltaTime times 1000 is large, so volume follows drift intensity almost at
		// once, then is scaled by the global volume.
		skidAudioSource.volume = Mathf.MoveTowards(skidAudioSource.volume, wheelsControler.GetDriftIntensity(), Time.deltaTime * 1000f) * SoundManager.Instance.volume;
		// Skid pitch rises with volume, from 0.8 when silent to 1.2 at full volume.
		skidAudioSource.pitch = Mathf.Lerp(0.8f, 1.2f, skidAudioSource.volume) * SoundManager.Instance.pitch;
		
		// update damaged particles
		if( instantiatedDamaged != null )
		{
			UpdateParticleAlpha(instantiatedDamaged, originalDamageParticlesTransform, originalDamageParticlesColor);
		}
		else if( instantiatedHeavilyDamaged != null )
		{
			UpdateParticleAlpha(instantiatedHeavilyDamaged, originalDamageParticlesTransform, originalDamageParticlesColor);
		}
		
		// update vehicle root position after a hit shake
		if( !isPlayer )
		{
			// Eases the hit jitter set in HandleOnLifeChange back to the rest position at 2 units
			// per second.
			vehicle.root.localPosition = Vector3.MoveTowards(vehicle.root.localPosition, Vector3.zero, Time.deltaTime * 2f);
		}
		
		//start lights
		if( startLineSound )
		{
			// Once the timer runs out a rev sound and the idle acceleration animation play, and
			// the timer is rearmed.
			if( carStartTimeCounter1 <= 0f )
			{
				startSound1AudioSource = SoundManager.Instance.PlaySound(sounds.GetSoundClip(sounds.engineStartLine), false, gameObject);
				carStartTimeCounter1 = Random.Range(1f, 1.7f);
				
				GetComponent<Animator>().SetTrigger("IdleAcceleration");
			}
			carStartTimeCounter1 -= Time.deltaTime;
		}
	}
	
	private void OnCollisionEnter(Collision _collision)
	{
		// Throttled by level time so a burst of contacts plays one sound and one spark burst per
		// 0.3 seconds.
		if( Time.timeSinceLevelLoad > timeToPlayNextSound )
		{
			if( _collision.relativeVelocity.sqrMagnitude > MIN_FORCE_FOR_COLLISION_SOUND )
			{
				SoundManager.Instance.PlaySound(sounds.GetSoundClip(sounds.hitCollisions), 1f, Random.Range(0.8f, 1.2f), false, gameObject);
				timeToPlayNextSound = Time.timeSinceLevelLoad + MIN_TIME_BETWEEN_COLLISION_SOUNDS;
				// Sparks are emitted at the first contact point, facing along its normal.
				ParticleSystemManager.Instance.Emit(collisionParticles, _collision.contacts[0].point, _collision.contacts[0].normal, true);
			}
		}
	}
	
	private void HandleOnGearChange (int _currentGear, int _lastGear)
	{
		SoundManager.Instance.PlaySound(sounds.GetSoundClip(sounds.gearChange), false, gameObject);
	}
	
	private void HandleOnLifeChange (GameObject _killer, Transform _hitPart, Vector3 _hitPosition, Vector3 _hitNormal, float _oldLife, float _newLife, LifeModule.DamageTypes _damageType)
	{
		float damageApplied = _oldLife - _newLife;
		
		// Heavy hits shake the camera hardest; normal, reduced, critical and weapon hits give a
		// light shake at most once per 0.4 seconds; any other type gets a medium shake.
		if( isPlayer )
		{
			if( _damageType == LifeModule.DamageTypes.HEAVY )
			{
				cameraController.GetHit(0.35f, 0.1f, 1.5f);
			}
			else if( _damageType == LifeModule.DamageTypes.NORMAL || 
					_damageType == LifeModule.DamageTypes.REDUCED || 
					_damageType == LifeModule.DamageTypes.CRITICAL ||
					_damageType == LifeModule.DamageTypes.WEAPON
					)
			{
				if( Time.timeSinceLevelLoad > (lastTimeDamage + MIN_TIME_BETWEEN_DAMAGE_EFFECTS) )
				{
					cameraController.GetHit(0.1f, 0.007f, 2.7f);
					lastTimeDamage = Time.timeSinceLevelLoad;
				}
			}
			else
			{
				cameraController.GetHit(0.2f, 0.1f, 1.5f);
			}
		}
		
		float lifePercentage = lifeModule.GetPercentage();
		
		// With default thresholds, life at 30% falls in the smoke band and life at 10% in the
		// heavy band; each system is created only once.
		if( lifePercentage > percentageToHeavyDamageParticles &&
		   lifePercentage <= percentageToHeavyParticles )
		{
			if( instantiatedDamaged == null )
			{
				var instance = (GameObject)Instantiate(damageParticles, transform.position, transform.rotation);
				instance.transform.parent = transform;
				instantiatedDamaged = instance.GetComponent<ParticleSystem>();
				
				// The smoke's own transform is used later to judge its position relative to the
				// camera.
				originalDamageParticlesTransform = instantiatedDamaged.transform;
				
				ParticleSystemManager.Instance.Play(damageChangeParticles, myTransform.position + myTransform.up, true);
				SoundManager.Instance.PlaySound(sounds.GetSoundClip(sounds.damageChangeState), false, null);
				originalDamageParticlesColor = instantiatedDamaged.startColor;
			}
		}
		else if( lifePercentage < percentageToHeavyDamageParticles )
		{
			if( instantiatedHeavilyDamaged == null )
			{
				// Light smoke stops emitting and its reference is cleared so Update switches to
				// fading the heavy particles.
				if( instantiatedDamaged != null )
				{
					instantiatedDamaged.enableEmission = false;
				}
				
				var instance = (GameObject)Instantiate(heavilyDamageParticles, transform.position, transform.rotation);
				instantiatedHeavilyDamaged = instance.GetComponentInChildren<ParticleSystem>();
				instance.transform.parent = transform;
				ParticleSystemManager.Instance.Play(damageChangeParticles, myTransform.position + myTransform.up, true);
				SoundManager.Instance.PlaySound(sounds.GetSoundClip(sounds.damageChangeState), false, null);
				var audioSource = SoundManager.Instance.PlaySound(sounds.GetSoundClip(sounds.vehicleFire), false, null);
				// The fire sound is parented to the vehicle so it follows it.
				audioSource.transform.parent = myTransform;
				
				instantiatedDamaged = null;
				originalDamageParticlesColor = instantiatedHeavilyDamaged.startColor;
			}
		}
		
		if( !isPlayer )
		{
			// Non-player vehicles jitter their visual root by up to 0.09 units on every hit.
			vehicle.root.localPosition = Vector3.zero + Random.insideUnitSphere * 0.09f;
			
			// if we get some damage then give some force to the vehicle 
			if( damageApplied >= 25f )
			{
				float magnitude = Mathf.Clamp(0.2f, 0f, 1f);
				rigidbody.AddExplosionForce(magnitude, _hitPosition, 15f, 0.3f, ForceMode.VelocityChange);
			}
		}
		
		// if the damage is critical then make the hit part blink to create a great effect
		if( (_damageType == LifeModule.DamageTypes.CRITICAL) ||
		   (_damageType == LifeModule.DamageTypes.REDUCED) )
		{
			// Blinking is skipped while x-ray is on or the game is in bullet time.
			if(!xRay.IsEnabled() && GameMode.Instance.Fsm.GetCurrentState() != GameMode.Instance.bulletTimeState)
			{
				HitElementInfo hitElementInfo = _hitPart.GetComponent<HitElementInfo>();
				if( hitElementInfo != null && hitElementInfo.renderer != null )
				{
					hitElementInfo.renderer.enabled = true;
					
					weakPartColorProgress = 0f;
					// A part hit again reuses its tweener; on the first hit its current material
					// colour is captured so the completion callback can restore it.
					if( damageTweeners.ContainsKey(hitElementInfo) )
					{
						Tweener tweener = damageTweeners[hitElementInfo];
						tweener.Restart();
					}
					else
					{
						Color hitPartColor = Color.white;
						// The colour comes from the part's own damage type, not from the event's
						// type.
						hitPartColor = ((hitElementInfo.damageType == LifeModule.DamageTypes.CRITICAL)? criticalPartColor: reducedDamageColor);
						Color originalColor = _hitPart.renderer.material.GetColor("_Color");
						Tweener tweener = HOTween.To(this, 0.35f, new TweenParms().
										Prop("weakPartColorProgress", 1f).OnUpdate(WeakPartAnimationUpdate, hitElementInfo, hitPartColor).
										OnComplete(WeakPartAnimationComplete, hitElementInfo, originalColor).AutoKill(false));
						damageTweeners.Add(hitElementInfo, tweener);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Parameters arrive in the order given to OnUpdate: the hit part info, then the flash colour.
	/// </summary>
	private void WeakPartAnimationUpdate(TweenEvent _data)
	{
		HitElementInfo hitElementInfo = _data.parms[0] as HitElementInfo;
		Renderer hitPartRenderer = hitElementInfo.renderer;
		
		Color hitPartColor = (Color)_data.parms[1];
		Color targetColor = hitPartColor;
		targetColor.a = 0f;
		
		float progressNormalized = _data.tween.elapsed / _data.tween.duration;
		Color finalColor = Color.white;
		
		// During the first loop the colour fades from the flash colour to the same hue at zero
		// alpha; after a completed loop the part is set to white.
		if(_data.tween.completedLoops == 0)
			finalColor = Color.Lerp(hitPartColor, targetColor, progressNormalized);
			
		hitPartRenderer.material.SetColor("_Color", finalColor);
	}
	
	/// <summary>
	/// Restores the captured colour and hides the part again unless x-ray is on, so x-ray keeps
	/// revealed parts visible.
	/// </summary>
	private void WeakPartAnimationComplete(TweenEvent _data)
	{            
		HitElementInfo hitElementInfo = _data.parms[0] as HitElementInfo;
		Renderer hitPartRenderer = hitElementInfo.renderer;
		
		Color originalColor = (Color)_data.parms[1];
			
		if( !xRay.IsEnabled() )
			hitPartRenderer.enabled = false;
		hitPartRenderer.material.SetColor("_Color", originalColor);
	}
	
	private void HandleOnKill (GameObject _killer, Vector3 _hitPosition, Vector3 _hitNormal)
	{
		if(alreadyDead)
			return;
		
		alreadyDead = true;
		
		var instance = (GameObject) Instantiate(deathParticles, myTransform.position + Vector3.up * 1f,
							deathParticles.transform.rotation);
		instance.transform.parent = myTransform;
		
		SoundManager.Instance.PlaySound(sounds.GetSoundClip(sounds.vehicleDestroyed), false, null);
		
		Vector3 randomUpVector = Random.insideUnitSphere;
		// Folding y to positive keeps the random offset in the upper hemisphere.
		randomUpVector.y = Mathf.Abs(randomUpVector.y);
		
		// dead force with a little up random force plus small randomness
		Vector3 killedVelocity = GameMode.Instance.PlayerVehicle.velocityWhenDeath;
		if(!isPlayer)
			killedVelocity = GameMode.Instance.EnemyVehicle.velocityWhenDeath;
		forceDirection = Vector3.up * Random.Range(2f, 3.25f) + randomUpVector;
		// The upward component is clamped to 2 to 3.25, while the random horizontal part stays
		// within a unit.
		forceDirection.y = Mathf.Clamp(forceDirection.y, 2f, 3.25f);
		
		// Torque axis points from the vehicle toward the killer plus noise; half the time it is
		// turned 90 degrees about up for a different spin.
		torqueDirection = -(myTransform.position-_killer.transform.position).normalized + Random.insideUnitSphere * 0.5f;
		
		if(Random.Range(0f, 1f) > 0.5f)
			torqueDirection = Quaternion.AngleAxis(90f, Vector3.up) * torqueDirection;
		
		float dot = Vector3.Dot(myTransform.forward, _killer.transform.forward);
		
		// A negative dot means the two vehicles face opposite ways.
		bool killedFromFront = Mathf.Sign(dot) < 0 ? true: false;
		// The death physics material goes on before the launch coroutines start, so the launched
		// body uses it.
		carCollider.sharedMaterial = physicMaterialForDeath;
		EngineAudioSource.enabled = false;
		hitPosition = _hitPosition;
		
		GetComponent<VehicleControlHacks>().enabled = false;
		
		StartCoroutine(Explosion(killedFromFront));
		StartCoroutine(ConfigureVehicleControllerForExplosion());
	}
	
	private IEnumerator ConfigureVehicleControllerForExplosion()
	{
		// Low angular drag lets the launch torque spin the body; after 0.1 seconds the vehicle is
		// stopped with zero throttle.
		vehicle.rigidbody.angularDrag = 0.01f;
		vehicle.GetComponent<VehicleControlHacks>().enabled = false;
		
		yield return new WaitForSeconds(0.1f);
		
		vehicle.rigidbody.angularDrag = 0.01f;
		vehicle.Stop(0f);
	}
	
	/// <summary>
	/// Each call applies one fixed step of curve-scaled force and random torque, waits for the
	/// physics step, then starts a new call until forceCurveTime reaches 1; with a 0.02 fixed step
	/// that is 50 steps, about one second.
	/// </summary>
	private IEnumerator Explosion(bool _killedFromFront)
	{
		float formFrontForceMultiplier = 1.0f;
		
		_killedFromFront = false;
		
		if(_killedFromFront)
		{
			formFrontForceMultiplier = 2f;
			forceDirection = Vector3.up + Random.insideUnitSphere * 0.3f;
		}
		
		float forceOverTime = forceCurve.Evaluate(forceCurveTime);
		forceCurveTime += Time.fixedDeltaTime;
		rigidbody.AddForce(forceDirection * forceWhenDeath * forceOverTime * formFrontForceMultiplier, ForceMode.Acceleration);
		rigidbody.AddRelativeTorque(torqueDirection * Random.Range(4f, 6f), ForceMode.Acceleration);
			
		yield return new WaitForFixedUpdate();
		
		if( forceCurveTime < 1f )
			StartCoroutine(Explosion(_killedFromFront));
	}
	
	/// <summary>
	/// The same method subscribes or, with _unregister set, unsubscribes the shot handler.
	/// </summary>
	private void RegisterWeapons(Weapon[] _weapons, bool _unregister = false)
	{
		foreach(Weapon weapon in _weapons)
		{
			if( !_unregister )
				weapon.OnBulletShoot += HandleOnBulletShoot;
			else
				weapon.OnBulletShoot -= HandleOnBulletShoot;
		}
	}
	
	private void HandleOnBulletShoot (Vector3 _shotDirection, Weapon _who, Transform _target)
	{
		// Kicks the camera down in proportion to spread: a spread of 0.5 gives a recoil of -1.5 on
		// y.
		cameraController.Recoil(new Vector2(0f, -FXController.WEAPON_RECOIL_MODIFIER * _who.GetCurrentSpread()));
	}
	
	/// <summary>
	/// Works on the horizontal plane: dotPosition measures how far ahead of the camera the
	/// particles lie, the forward sign (flipped for the player) decides which side counts, and the
	/// fade curve turns the product into alpha; emission turns off at 0.25 alpha or below.
	/// </summary>
	private void UpdateParticleAlpha(ParticleSystem _particleSystem, Transform _originalParticleTransform, Color _originalParticleColor)
	{
		if(_particleSystem == null || _originalParticleTransform == null)
			return;
		
		float playerDampner = 1f;
		
		if(isPlayer)
			playerDampner = -1f;
		
		Vector3 deltaPosition = (Vector3.Scale(_originalParticleTransform.position, new Vector3(1f, 0f, 1f)) - 
		                         Vector3.Scale(cameraTransform.position, new Vector3(1f, 0f, 1f))).normalized;
		
		float dotPosition = Vector3.Dot(deltaPosition, Vector3.Scale(cameraTransform.forward, new Vector3(1f, 0f, 1f)));
		float dotForward = Vector3.Dot(Vector3.Scale(cameraTransform.forward, new Vector3(1f, 0f, 1f)), Vector3.Scale(_originalParticleTransform.forward, new Vector3(1f, 0f, 1f)));
		dotForward = Mathf.Sign(playerDampner * dotForward);
		
		dotPosition = damageFadeCurve.Evaluate(dotForward * dotPosition);
		
		if(dotPosition <= 0.25f && _particleSystem.enableEmission)
			_particleSystem.enableEmission = false;
		else if(dotPosition > 0.25f && !_particleSystem.enableEmission)
			_particleSystem.enableEmission = true;
		
		_particleSystem.startColor = new Color(_originalParticleColor.r, _originalParticleColor.g, _originalParticleColor.b, dotPosition);
	}
	
	/// <summary>
	/// Turning it off stops any rev still playing; the loop in Update just stops firing.
	/// </summary>
	public void StartLineFX(bool _toggle)
	{
		startLineSound = _toggle;
		
		if(!_toggle)
		{
			if(startSound1AudioSource != null)
				startSound1AudioSource.Stop();
		}
		
	}
	
	public void ToggleFlares(bool _toggle)
	{
		foreach(GameObject flare in lensFlares)
		{
			// Skips flares whose objects have been destroyed.
			if(flare != null)
				flare.SetActive(_toggle);
		}
	}
	
}
