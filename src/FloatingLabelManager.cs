/*
 * Turns life lost by one target into pooled floating damage numbers. Initialize runs once through
 * SceneInitializer's OnInitialize. It hooks SaveDamageInfo to every player and copilot weapon, or
 * only to explicitWeapon, so the name of the hit part is recorded, and it hooks the target's
 * OnLifeChange. HandleOnLifeChange turns the drop in life into a damage value and a localized key.
 * It then calls ShowDamageLabel, which picks a colour by damage type and takes a label from the
 * pool by its text. Labels are parented under a UIPanel child created in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloatingLabelManager : MonoBehaviour {


	#region VARIABLES

	public FloatingLabel floatingLabel;
	public Camera cameraUI;
	public Camera camera3D;

	public Weapon explicitWeapon;

	//FOR TEST PURPOSES ONLY!!!
	public LifeModule debugTarget;

	//Weapon Damage Definition
	public float smallDamage;
	public float normalDamage;
	public float heavyDamage;

	public Color reduced;
	public Color normal;
	public Color heavy;
	public Color critical;
	public Color weapon;
	public Color charge;

	public float animTime;

	public string defaultHitKey = "BODY";

	Transform floatingParent;
	LifeModule targetLifeModule;
	Dictionary<string, FloatingLabel> labelsList = new Dictionary<string, FloatingLabel>();
	/// <summary>
	/// Shared between the weapon event and the life event; HandleOnLifeChange reads whatever part
	/// name was stored last.
	/// </summary>
	string hitPartName;

	#endregion

	#region MONOBEHAVIOUR

	/// <summary>
	/// Set in Awake and cleared in OnDestroy.
	/// </summary>
	public static FloatingLabelManager Instance {
		get; private set;
	}

	void Awake() {
		Instance = this;
		if (cameraUI == null)
			cameraUI = GetComponentInChildren<Camera>();

		if (camera3D == null)
			camera3D = Camera.main;

		// Returning here skips creating the panel and registering the pool, and since Start does
		// not run on a disabled component, Initialize is never subscribed.
		if (cameraUI == null || camera3D == null) {
			Debug.LogError("[ERROR] You forgot to assign camera3D or cameraUI on FloatingLabelManager. This component will be disabled");
			enabled = false;
			return;
		}
		
		floatingParent = NGUITools.AddExistingChild(gameObject, new GameObject("Floating Parent")).transform;
		floatingParent.gameObject.AddComponent<UIPanel>();
		// Registering the prefab gives GetLabelFromPool a pool to look up.
		PoolManager.Instance.Register(floatingLabel.gameObject);

	}

	void Start(){
		GameMode.Instance.GetComponent<SceneInitializer>().OnInitialize += Initialize;
	}

	void OnDestroy() {
		Instance = null;
	}

	#endregion

	#region INIT

	void Initialize(){
		//debug purposes, it will be defined on initialize
		if(explicitWeapon == null) {
			foreach(Weapon w in GameMode.Instance.PlayerVehicle.Weapons.MainWeapons) {
				w.OnDamageCalculated += SaveDamageInfo;
			}

			foreach(Weapon w in GameMode.Instance.PlayerVehicle.Weapons.SecondaryWeapons) {
				w.OnDamageCalculated += SaveDamageInfo;
			}

			if(GameMode.Instance.PlayerVehicle.Copilot != null) {
				foreach(Weapon w in GameMode.Instance.PlayerVehicle.Copilot.weaponCollection.MainWeapons) {
					w.OnDamageCalculated += SaveDamageInfo;
				}

				foreach(Weapon w in GameMode.Instance.PlayerVehicle.Copilot.weaponCollection.SecondaryWeapons) {
					w.OnDamageCalculated += SaveDamageInfo;
				}
			}


		} else {
			explicitWeapon.OnDamageCalculated += SaveDamageInfo;
		}
		
		// Without debugTarget, the enemy's life module is used only if the enemy is already
		// initialized; otherwise targetLifeModule stays null and no life events are hooked.
		if(debugTarget == null && GameMode.Instance != null) {
			if(GameMode.Instance.EnemyVehicle.IsInitialized())
				targetLifeModule = GameMode.Instance.EnemyVehicle.LifeModule;
		} else {
			targetLifeModule = debugTarget;
		}

		if(targetLifeModule != null)
			targetLifeModule.OnLifeChange += HandleOnLifeChange;

		// Unsubscribing makes the hookup run only once.
		GameMode.Instance.GetComponent<SceneInitializer>().OnInitialize -= Initialize;
	}

	#endregion

	/// <summary>
	/// Saves the current damage being dealt to apply on the last instanced vfx later;
	/// </summary>
	/// <param name="_target">Target.</param>
	/// <param name="_damage">Damage.</param>
	float SaveDamageInfo(Weapon _sourceWeapon, Transform _target, Vector3 _point, float _damage, LifeModule _lifeModule, HitElementInfo _hitInfo){
		if(_hitInfo != null)
			hitPartName = _hitInfo.elementName.ToString();
		else
			hitPartName = defaultHitKey;

		// Returns the damage unchanged, so this listener only records the part name.
		return _damage;
	}

	void HandleOnLifeChange (GameObject _killer, Transform _hitPart, Vector3 _hitPosition, Vector3 _hitNormal, float _oldLife, float _newLife, LifeModule.DamageTypes _damageType) {
		// Offset from the target's origin, so the label tracks the target as it moves.
		Vector3 offset = _hitPosition - targetLifeModule.transform.position;
		float damage = _oldLife - _newLife;

		// Example: life 50 to 47 with a modifier of 1.5 gives a damage of 2.
		damage /= targetLifeModule.HackDamageModifier;


		if(string.IsNullOrEmpty(hitPartName))
			hitPartName = defaultHitKey;

		// With the default key this asks for "_BODY_HIT".
		string label =  Localization.Get("_" + hitPartName + "_HIT");

		ShowDamageLabel(label, damage, targetLifeModule.transform, offset, _damageType, animTime);
	}


	public FloatingLabel ShowDamageLabel(string _text, float _amount, Transform _target, Vector3 _offset, LifeModule.DamageTypes _damageType, float _animTime = 1.0f) {
		Color labelColor = Color.white;
		string fullDamage = string.Empty; 

		
		_amount *= 10;
		// Example: 2.34 becomes 23.4, shown as "23".
		fullDamage = _amount.ToString("0");

		// Each listed type replaces the localized text with the number, so that text only survives
		// for an unlisted type, which stays white.
		if(_damageType == LifeModule.DamageTypes.REDUCED) {
			labelColor = reduced;
			_text = fullDamage;
		} 

		else if(_damageType == LifeModule.DamageTypes.NORMAL) {
			labelColor = normal;
			_text = fullDamage;
		} 

		else if(_damageType == LifeModule.DamageTypes.HEAVY) {
			labelColor = heavy;
			_text = fullDamage;
		}

		else if(_damageType == LifeModule.DamageTypes.CRITICAL) {
			labelColor = critical;
			_text = fullDamage;
		} 

		else if(_damageType == LifeModule.DamageTypes.WEAPON) {
			labelColor = weapon;
			_text = fullDamage;
		}
		else if(_damageType == LifeModule.DamageTypes.COLLISION) {
			labelColor = charge;
			_text = fullDamage;
		}
		
		FloatingLabel instance = GetLabelFromPool(_text);

		instance.EnableLabel(_text, _amount, _target, _offset, labelColor, _animTime);
		
		return instance;
	}

	FloatingLabel GetLabelFromPool(string _text) {
		FloatingLabel labelInstance = null;
		Pool pool = PoolManager.Instance.GetPool(floatingLabel.gameObject);

		// Only an inactive label whose name equals the text is reused; the name is set when the
		// label is first created.
		foreach(Poolable item in pool.pooledElements) {
			if(item.name == _text && item.gameObject.activeSelf == false){
				labelInstance = item.GetComponent<FloatingLabel>();
				break;
			}
		}

		if(labelInstance == null) {
			// No match, so a new instance is taken from the pool, placed under the panel parent,
			// named by its text and given the cameras.
			GameObject temp = PoolManager.Get(floatingLabel.gameObject, Vector3.zero, Quaternion.identity).gameObject;
			temp.transform.parent = floatingParent;

			labelInstance = temp.GetComponent<FloatingLabel>();
			labelInstance.name = _text;

			labelInstance.SetCameras(cameraUI, camera3D);
		}

		return labelInstance;
	}
}
