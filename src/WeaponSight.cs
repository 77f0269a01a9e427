/*
 * Drives a HUD aiming reticle for a weapon: subclasses implement SetSpread, and Update feeds it
 * the weapon's spread progress every frame. Awake hides the object, and Initialize must run first
 * because it assigns the weapon Update reads and then shows the reticle. In finger-reticle mode
 * the reticle follows the pointer and is pulled toward the enemy collider when it is close.
 * Reticle sprites are tinted by reload and touch state, and enemy life changes pulse a
 * damage-feedback sprite colored by damage type.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using UnityEngine;

public abstract class WeaponSight : MonoBehaviour
{
	public UISprite[] spritesToChangeColor;

	public Color colorWhenReloading;

	public Color normalColor;

	public UISprite damageFeedback;

	public ReloadingCircle reloadingCircle;

	public bool changeColorIfNoTouch;

	public Color reduced;

	public Color normal;

	public Color heavy;

	public Color critical;

	public Color weaponColor;

	public AnimationCurve aimHelperCurve;

	public UIWidget tutorialHand;

	protected float minSpread;

	protected Weapon weapon;

	protected Transform myTransform;

	/// <summary>
	/// Viewport-space offset added to the pointer position, scaled by fingerOffsetMultiplier.
	/// </summary>
	public Vector2 fingerOffset = new Vector2(0f, 0.1f);

	public float maxNormalizedViewportY = 0.2f;

	protected float maxSpread = 0.5f;

	/// <summary>
	/// Stays 1 on tablets, becomes 1.5 otherwise in Awake, and Start sets it to 0 in the editor.
	/// </summary>
	protected float fingerOffsetMultiplier = 1f;

	protected Camera hudCamera;

	/// <summary>
	/// Built on the first hit and replayed with Restart afterwards, since auto-kill is turned off.
	/// </summary>
	private Tweener damageFeedbackTweener;

	private Collider enemycollider;

	protected abstract void SetSpread(float _progress);

	protected virtual void Awake()
	{
		this.myTransform = base.GetComponent<Transform>();
		// Kept inactive so Update, which needs a weapon, cannot run before Initialize turns the
		// object on.
		base.gameObject.SetActive(false);
		if (!Blackboard.Instance.IsTablet())
		{
			this.fingerOffsetMultiplier = 1.5f;
		}
		if (this.tutorialHand != null)
		{
			this.tutorialHand.gameObject.SetActive(false);
		}
	}

	private void Start()
	{
		// Damage feedback is wired only if the enemy vehicle is already initialized when Start
		// runs.
		if (GameMode.Instance.EnemyVehicle.IsInitialized())
		{
			GameMode.Instance.EnemyVehicle.LifeModule.OnLifeChange += new LifeModule.LifeChangeHandler(this.HandleOnLifeChange);
		}
		this.hudCamera = GameObject.FindGameObjectWithTag("HudCamera").GetComponent<Camera>();
		if (Application.isEditor)
		{
			this.fingerOffsetMultiplier = 0f;
		}
		if (this.tutorialHand != null)
		{
			if (DRInput.Instance.useFingerReticle)
			{
				tutorialHand.transform.FindChild("TutorialHand").gameObject.SetActive(true);
			}
			else
			{
				tutorialHand.transform.FindChild("TutorialTILT").gameObject.SetActive(true);
			}
		}
		// Shared by the aim assist and the tutorial hand placement in Update.
		enemycollider = GameMode.Instance.EnemyVehicle.Controller.GetComponent<FXController>().carCollider;
	}

	public virtual void Initialize(Weapon _weapon, float _maxSpread, float _initialSpread = 0f)
	{
		this.weapon = _weapon;
		this.weapon.OnReloading += new Weapon.OnReloadingHandler(this.HandleOnRealoding);
		this.weapon.OnReloaded += new Weapon.OnReloadedHandler(this.HandleOnReloaded);
		this.maxSpread = _maxSpread;
		this.SetSpread(_initialSpread);
		base.gameObject.SetActive(true);
		this.damageFeedback.gameObject.SetActive(false);
		this.RefreshColors();
		this.reloadingCircle.Initialize(_weapon);
	}

	private void Update()
	{
		SetSpread(weapon.GetCurrentSpreadProgress());
		if (DRInput.Instance.useFingerReticle)
		{
			if (!UICamera.isOverUI || Application.isEditor)
			{
				Vector2 mouseViewportCoordinates = DRInput.Instance.GetMouseViewportCoordinates(hudCamera);
				float z = myTransform.position.z;
				// Example: pointer (0.5, 0.4), offset (0, 0.1) and multiplier 1.5 give an aim
				// point of (0.5, 0.55).
				Vector2 vector = mouseViewportCoordinates + fingerOffset * fingerOffsetMultiplier;
				// Projects the aim point at the enemy's distance from the main camera so it can be
				// tested against the collider bounds.
				float magnitude = (enemycollider.transform.position - Camera.main.transform.position).magnitude;
				Vector3 vector2 = Camera.main.ViewportToWorldPoint(new Vector3(vector.x, vector.y, magnitude));
				float num = 5f;
				if (!enemycollider.bounds.Contains(vector2))
				{
					Vector3 vector3 = enemycollider.ClosestPointOnBounds(vector2);
					float magnitude2 = (vector2 - vector3).magnitude;
					// Aim assist works only within 10 world units of the bounds. At 5 units the
					// curve is read at 0.5, and if it returns 0.3 the aim point moves 30% of the
					// way toward the closest point's viewport position. Points inside the bounds
					// get no pull.
					if (magnitude2 < 10f)
					{
						Vector2 vector4 = Camera.main.WorldToViewportPoint(vector3);
						Vector2 vector5 = vector - vector4;
						vector -= vector5 * this.aimHelperCurve.Evaluate(magnitude2 / 10f);
					}
				}
				// Eases toward the target at 5 world units per second on the HUD camera, then
				// restores the original z so the depth never changes.
				this.myTransform.position = Vector3.MoveTowards(this.myTransform.position, this.hudCamera.ViewportToWorldPoint(vector), Time.deltaTime * num);
				this.myTransform.SetPositionZ(z);
			}
		}
		if (this.tutorialHand != null)
		{
			if (TutorialManager.Instance.activeStage == TutorialManager.Stages.WAITFORMENU1 || TutorialManager.Instance.activeStage == TutorialManager.Stages.WAITFORMENU3 || TutorialManager.Instance.activeStage == TutorialManager.Stages.WAITFORMENU4)
			{
				// In tilt mode the hand is always shown; in finger mode it shows only while no
				// finger touches the screen.
				this.tutorialHand.gameObject.SetActive(!DRInput.Instance.useFingerReticle || Input.touchCount == 0);
				Vector2 vector6 = Camera.main.WorldToViewportPoint(enemycollider.transform.position);
				// Anchors the hand to the enemy's screen position, shifted against the finger
				// offset.
				vector6 -= fingerOffset;
				this.tutorialHand.leftAnchor.relative = vector6.x;
				this.tutorialHand.rightAnchor.relative = vector6.x;
				this.tutorialHand.bottomAnchor.relative = vector6.y;
				this.tutorialHand.topAnchor.relative = vector6.y;
				this.tutorialHand.UpdateAnchors();
			}
		}
		this.RefreshColors();
	}

	private void HandleOnRealoding(float _relaodTime)
	{
		this.RefreshColors();
	}

	private void HandleOnReloaded()
	{
		this.RefreshColors();
	}

	private void RefreshColors()
	{
		// Uses the reloading color during a reload, or when changeColorIfNoTouch is set and the
		// main attack is not held.
		if (this.weapon.IsReloading() || (!DRInput.Instance.GetTouch(DRButtonKey.MAIN_ATTACK) && this.changeColorIfNoTouch))
		{
			this.SetColor(this.colorWhenReloading);
		}
		else
		{
			this.SetColor(this.normalColor);
		}
	}

	private void HandleOnLifeChange(GameObject _killer, Transform _hitPart, Vector3 _hitPosition, Vector3 _hitNormal, float _oldLife, float _newLife, LifeModule.DamageTypes _damageTypes)
	{
		this.damageFeedback.gameObject.SetActive(true);
		// Resets the scale so a hit that arrives mid-pulse starts again from full size.
		this.damageFeedback.transform.localScale = Vector3.one;
		Color color = Color.white;
		if (_damageTypes == LifeModule.DamageTypes.REDUCED)
		{
			color = this.reduced;
		}
		else if (_damageTypes == LifeModule.DamageTypes.NORMAL)
		{
			color = this.normal;
		}
		else if (_damageTypes == LifeModule.DamageTypes.HEAVY)
		{
			color = this.heavy;
		}
		else if (_damageTypes == LifeModule.DamageTypes.CRITICAL)
		{
			color = this.critical;
		}
		else if (_damageTypes == LifeModule.DamageTypes.WEAPON)
		{
			color = this.weaponColor;
		}
		this.damageFeedback.color = color;
		if (this.damageFeedbackTweener == null)
		{
			// Tweens localScale toward 1.3 over 0.1 seconds and hides the sprite on completion.
			this.damageFeedbackTweener = HOTween.To(this.damageFeedback.transform, 0.1f, new TweenParms().Prop("localScale", Vector3.one * 1.3f).Loops(1, LoopType.Yoyo).Ease(EaseType.EaseInOutExpo).OnComplete(new TweenDelegate.TweenCallback(this.DelayedDamageFeedbackDisable)));
			this.damageFeedbackTweener.autoKillOnComplete = false;
		}
		else
		{
			this.damageFeedbackTweener.Restart();
		}
	}

	private void DelayedDamageFeedbackDisable()
	{
		this.damageFeedback.gameObject.SetActive(false);
	}

	private void SetColor(Color _newColor)
	{
		UISprite[] array = this.spritesToChangeColor;
		for (int i = 0; i < array.Length; i++)
		{
			UISprite uISprite = array[i];
			uISprite.color = _newColor;
		}
	}

	public void Disable()
	{
		base.gameObject.SetActive(false);
		if (this.tutorialHand != null)
		{
			this.tutorialHand.gameObject.SetActive(false);
		}
		if (this.weapon != null)
		{
			// Removes the reload handlers added in Initialize, so a later Initialize does not
			// subscribe them a second time.
			this.weapon.OnReloading -= new Weapon.OnReloadingHandler(this.HandleOnRealoding);
			this.weapon.OnReloaded -= new Weapon.OnReloadedHandler(this.HandleOnReloaded);
		}
		this.reloadingCircle.Disable();
	}
}
