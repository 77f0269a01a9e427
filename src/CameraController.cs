using System;
using System.Collections;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The race camera, on the main camera. Its states place it on a rig: an anchor it sits at, with an
/// offset in the anchor's space, and a target it looks at, with an offset in the target's space (or
/// the anchor's heading when it does not look at the target). A move to a new rig blends from the
/// old pose over the time given, in scaled time. The intro shows both cars and then starts the
/// countdown; the follow state adds a sway and, without the finger reticle, aiming by tilting the
/// device; bullet time follows the killing shot in slow motion. On top of the pose come the hit
/// shake and the weapons' recoil. As a target caster it casts along its view, so that with tilt
/// aiming the shots go where the camera looks.
/// </summary>
public class CameraController : WeaponTargetCaster
{
	/// <summary>
	/// Keeps the camera on its rig.
	/// </summary>
	[Serializable]
	public class RigState : FSM.FSMState
	{
		protected CameraController myOwner;

		public override void Init()
		{
			base.Init();
			myOwner = owner as CameraController;
		}

		public override void Update()
		{
			base.Update();
			myOwner.UpdateRig(GetTurn());
		}

		// Turns the view from the rig's rotation.
		protected virtual Quaternion GetTurn()
		{
			return Quaternion.identity;
		}
	}

	/// <summary>
	/// The race intro: the player's car with its presentation and the power-up shop, from enemyTime
	/// the enemy's car with its own, and at introTime the countdown.
	/// </summary>
	[Serializable]
	public class IntroState : RigState
	{
		public float introTime = 6f;
		public float enemyTime = 3f;
		public Vector3 positionOffset = new Vector3(2.5f, 1.2f, 5f);
		public Vector3 lookOffset = new Vector3(0f, 0.8f, 0f);

		private bool enemyShown;

		public float GetIntroTime()
		{
			return introTime;
		}

		public float GetEnemyTime()
		{
			return enemyTime;
		}

		public override void Enter(Hashtable _parameters)
		{
			base.Enter(_parameters);
			enemyShown = false;
			Transform player = GameMode.Instance.PlayerVehicle.CarTransform;
			myOwner.SetRig(player, player, positionOffset, lookOffset, true, 0f);
			DRHud.Instance.leftPresentation.Launch(true);
			DRHud.Instance.TogglePowerUpsShop(true);
		}

		public override void Update()
		{
			base.Update();
			VehicleFSM enemy = GameMode.Instance.EnemyVehicle;
			float time = fsm.GetTimeInCurrentState();
			if (!enemyShown && time >= enemyTime && enemy.IsInitialized())
			{
				enemyShown = true;
				DRHud.Instance.leftPresentation.Hide();
				DRHud.Instance.rightPresentation.Launch(false);
				myOwner.SetRig(enemy.CarTransform, enemy.CarTransform, positionOffset, lookOffset, true, 0f);
			}
			if (time >= introTime && GameMode.Instance.Fsm.GetCurrentState() == GameMode.Instance.introState)
			{
				GameMode.Instance.Fsm.ChangeState(GameMode.Instance.countdownState);
			}
		}

		public override void Exit(FSM.FSMState _nextState)
		{
			base.Exit(_nextState);
			(enemyShown ? DRHud.Instance.rightPresentation : DRHud.Instance.leftPresentation).Hide();
		}
	}

	/// <summary>
	/// Sits behind the player's car.
	/// </summary>
	[Serializable]
	public class CarState : RigState
	{
		public Vector3 positionOffset;
		public Vector3 lookOffset;
		public float time = 1f;

		public CarState(Vector3 _positionOffset, Vector3 _lookOffset)
		{
			positionOffset = _positionOffset;
			lookOffset = _lookOffset;
		}

		public override void Enter(Hashtable _parameters)
		{
			base.Enter(_parameters);
			Transform player = GameMode.Instance.PlayerVehicle.CarTransform;
			myOwner.SetRig(player, player, positionOffset, lookOffset, true, time);
		}
	}

	/// <summary>
	/// Follows the rig with a sway, whose pace is noiseChangeVelocity, and turns the view with the
	/// device's tilt while the player aims with the camera. Both multipliers go back to 1 on Enter.
	/// </summary>
	[Serializable]
	public class FollowState : RigState
	{
		public float noiseChangeVelocity = 1f;
		// Degrees of sway, and of turn at a tilt of 1 g.
		public float noiseAngle = 0.5f;
		public float aimAngle = 30f;

		private float noiseMultiplier = 1f;
		private float sensitivityMultiplier = 1f;
		private float noiseTime;

		public void SetNoiseMultiplier(float _multiplier)
		{
			noiseMultiplier = _multiplier;
		}

		public void SetSensitivityMultiplier(float _multiplier)
		{
			sensitivityMultiplier = _multiplier;
		}

		public override void Enter(Hashtable _parameters)
		{
			base.Enter(_parameters);
			noiseMultiplier = 1f;
			sensitivityMultiplier = 1f;
		}

		protected override Quaternion GetTurn()
		{
			noiseTime += Time.deltaTime * noiseChangeVelocity;
			float sway = noiseAngle * noiseMultiplier;
			float pitch = Mathf.Cos(noiseTime * 1.3f) * sway;
			float yaw = Mathf.Cos(noiseTime * 0.7f + 1f) * sway;
			if (myOwner.rigAims && !DRInput.Instance.useFingerReticle)
			{
				Vector2 tilt = DRInput.Instance.Tilt * (aimAngle * sensitivityMultiplier);
				DRSaveGame save = SaveGame<DRSaveGame>.LoadedSaveGame;
				yaw += save.invertX ? -tilt.x : tilt.x;
				pitch += save.invertY ? tilt.y : -tilt.y;
			}
			return Quaternion.Euler(pitch, yaw, 0f);
		}
	}

	/// <summary>
	/// Stays where it is, turns to the "target" given on Enter and zooms in on it.
	/// </summary>
	[Serializable]
	public class WatchState : RigState
	{
		public float zoomFov = 35f;
		public float zoomTime = 2f;

		public override void Enter(Hashtable _parameters)
		{
			base.Enter(_parameters);
			myOwner.SetRig(null, _parameters["target"] as Transform, Vector3.zero, Vector3.zero, true, 1f);
			myOwner.ChangeFOV(zoomFov, zoomTime);
		}
	}

	// Follows the shot, turned by the rotation offset given.
	[Serializable]
	private class BulletTimeState : RigState
	{
		public Quaternion turn;

		protected override Quaternion GetTurn()
		{
			return turn;
		}
	}

	public FSM.FSMState idleState = new FSM.FSMState();
	public IntroState introState = new IntroState();
	public CarState countdownState = new CarState(new Vector3(0f, 1.8f, -5f), new Vector3(0f, 1f, 5f));
	public CarState accelerationState = new CarState(new Vector3(0f, 2.5f, -4.5f), new Vector3(0f, 0.5f, 0f));
	public FollowState followState = new FollowState();
	public RigState transitionState = new RigState();
	public WatchState endLapState = new WatchState();
	public WatchState deathState = new WatchState();
	private BulletTimeState bulletTimeState = new BulletTimeState();

	public float bulletTimeScale = 0.2f;
	// How fast the recoil settles, per second.
	public float recoilRecovery = 8f;

	/// <summary>
	/// Looked at instead of the target when set; a new camera move clears it.
	/// </summary>
	public Transform referenceLookPosition;

	public FSM Fsm { get; private set; }

	private Transform rigAnchor;
	private Transform rigTarget;
	private Vector3 rigPositionOffset;
	private Vector3 rigLookOffset;
	private bool rigLooks;
	private bool rigAims;
	private float blendTime;
	private float blendElapsed;
	private Vector3 blendPosition;
	private Quaternion blendRotation;
	private Vector3 position;
	private Quaternion rotation;

	private float defaultFov;
	private bool fovPending;
	private float fovTarget;
	private float fovSpeed;

	private float slowMotionFrom;
	private float slowMotionTo;
	private float slowMotionTime;
	private float slowMotionElapsed;

	private float shakeDuration;
	private float shakeElapsed;
	private float shakeMagnitude;
	private float shakeSwings;
	private Vector2 recoil;

	protected override void Awake()
	{
		base.Awake();
		position = myTransform.position;
		rotation = myTransform.rotation;
		defaultFov = camera.fieldOfView;
		Fsm = FSM.CreateFSM(this);
		Fsm.AddFSMState(idleState, introState, countdownState, accelerationState, followState, transitionState, endLapState, deathState, bulletTimeState);
	}

	// The state machine stops with the camera, so that nothing reads cars being destroyed.
	private void OnEnable()
	{
		Fsm.enabled = true;
	}

	private void OnDisable()
	{
		if (Fsm != null)
		{
			Fsm.enabled = false;
		}
	}

	private void Update()
	{
		if (slowMotionElapsed < slowMotionTime)
		{
			slowMotionElapsed += Time.unscaledDeltaTime;
			Time.timeScale = Mathf.Lerp(slowMotionFrom, slowMotionTo, slowMotionElapsed / slowMotionTime);
		}
		shakeElapsed += Time.deltaTime;
		recoil = recoil * (1f - Mathf.Clamp01(Time.deltaTime * recoilRecovery));
	}

	private void LateUpdate()
	{
		if (fovPending)
		{
			fovPending = false;
			camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, fovTarget, Time.deltaTime * fovSpeed);
		}
	}

	private void SetRig(Transform _anchor, Transform _target, Vector3 _positionOffset, Vector3 _lookOffset, bool _lookAtTarget, float _time)
	{
		rigAnchor = _anchor;
		rigTarget = _target;
		rigPositionOffset = _positionOffset;
		rigLookOffset = _lookOffset;
		rigLooks = _lookAtTarget && _target != null;
		rigAims = false;
		referenceLookPosition = null;
		blendTime = _time;
		blendElapsed = 0f;
		blendPosition = position;
		blendRotation = rotation;
	}

	private void UpdateRig(Quaternion _turn)
	{
		Vector3 rigPosition = position;
		if (rigAnchor != null)
		{
			rigPosition = rigAnchor.position + rigAnchor.rotation * rigPositionOffset;
		}
		Quaternion rigRotation = rotation;
		if (rigLooks)
		{
			Transform look = referenceLookPosition != null ? referenceLookPosition : rigTarget;
			rigRotation = Quaternion.LookRotation(look.position + look.rotation * rigLookOffset - rigPosition);
		}
		else if (rigAnchor != null)
		{
			rigRotation = rigAnchor.rotation;
		}
		blendElapsed += Time.deltaTime;
		float blend = blendTime > 0f ? Mathf.SmoothStep(0f, 1f, blendElapsed / blendTime) : 1f;
		position = Vector3.Lerp(blendPosition, rigPosition, blend);
		rotation = Quaternion.Slerp(blendRotation, rigRotation, blend);

		Quaternion view = rotation * _turn * Quaternion.Euler(recoil.y, recoil.x, 0f);
		Vector3 shake = Vector3.zero;
		if (shakeElapsed < shakeDuration)
		{
			float phase = shakeElapsed / shakeDuration * shakeSwings * 2f * Mathf.PI;
			shake = new Vector3(Mathf.Cos(phase), Mathf.Cos(phase * 1.7f), 0f) * shakeMagnitude * (1f - shakeElapsed / shakeDuration);
		}
		myTransform.position = position + view * shake;
		myTransform.rotation = view;
	}

	/// <summary>
	/// Chases the target from the offset, looking at the target with the look offset (or along its
	/// heading), and blends there over _time seconds.
	/// </summary>
	public void FollowCar(Transform _target, Vector3 _positionOffset, Vector3 _lookOffset, bool _lookAtTarget, float _time)
	{
		SetRig(_target, _target, _positionOffset, _lookOffset, _lookAtTarget, _time);
		Fsm.ChangeState(followState);
	}

	/// <summary>
	/// The combat camera: sits at the anchor and looks at the target, the enemy when
	/// _lookAtTarget, the player aiming with the camera; otherwise it looks along the anchor.
	/// The camera tester passes two more values (false, 0), which change nothing here.
	/// </summary>
	public void GoDefense(Transform _anchor, Transform _lookTarget, Vector3 _positionOffset, Vector3 _lookOffset, bool _lookAtTarget, float _time, bool _flag = false, int _mode = 0)
	{
		SetRig(_anchor, _lookTarget, _positionOffset, _lookOffset, _lookAtTarget, _time);
		rigAims = _lookAtTarget;
		Fsm.ChangeState(followState);
	}

	/// <summary>
	/// Cuts to a cinematic anchor, looking at the follow target, or keeping the anchor's heading
	/// when there is none.
	/// </summary>
	public void ChangeThirdCamera(Transform _anchor, Transform _followTarget, Vector3 _positionOffset, Vector3 _lookOffset)
	{
		SetRig(_anchor, _followTarget, _positionOffset, _lookOffset, true, 0f);
		Fsm.ChangeState(transitionState);
	}

	public void CameraSimpleLookAt(Vector3 _forward)
	{
		rotation = Quaternion.LookRotation(_forward);
		myTransform.rotation = rotation;
	}

	/// <summary>
	/// The kill cam, in slow motion: from the offset to the shot's shoot point, or to the bullet
	/// once there is one, looking at the target turned by the rotation offset (Euler angles).
	/// </summary>
	public void BulletTime(Transform _bullet, Transform _shootPoint, Transform _target, Vector3 _positionOffset, Vector3 _rotationOffset)
	{
		slowMotionTime = 0f;
		Time.timeScale = bulletTimeScale;
		SetRig(_bullet != null ? _bullet : _shootPoint, _target, _positionOffset, Vector3.zero, true, 0f);
		bulletTimeState.turn = Quaternion.Euler(_rotationOffset);
		Fsm.ChangeState(bulletTimeState);
	}

	/// <summary>
	/// Moves the time scale to the value over _time seconds of real time, or at once for a time of
	/// 0 or less.
	/// </summary>
	public void SlowMotion(float _timeScale, float _time)
	{
		slowMotionFrom = Time.timeScale;
		slowMotionTo = _timeScale;
		slowMotionTime = _time;
		slowMotionElapsed = 0f;
		if (_time <= 0f)
		{
			Time.timeScale = _timeScale;
		}
	}

	public void ResetFOV(float _time)
	{
		ChangeFOV(defaultFov, _time);
	}

	public void ChangeFOV(float _fov, float _time)
	{
		HOTween.Kill(camera);
		fovPending = false;
		if (_time <= 0f)
		{
			camera.fieldOfView = _fov;
		}
		else
		{
			HOTween.To(camera, _time, new TweenParms().Prop("fieldOfView", _fov));
		}
	}

	/// <summary>
	/// Eases the field of view toward the value this frame, at _speed per second; callers ask
	/// every frame, and the last call in a frame counts.
	/// </summary>
	public void ChangeFOVWithSpeed(float _fov, float _speed)
	{
		HOTween.Kill(camera);
		fovPending = true;
		fovTarget = _fov;
		fovSpeed = _speed;
	}

	/// <summary>
	/// Shakes the camera by up to _magnitude units, fading over _duration seconds, with _swings
	/// back-and-forth moves in that time, and flashes the hit distortion when there is one.
	/// </summary>
	public void GetHit(float _duration, float _magnitude, float _swings)
	{
		shakeDuration = _duration;
		shakeElapsed = 0f;
		shakeMagnitude = _magnitude;
		shakeSwings = _swings;
		HitDistortionEffect distortion = GetComponent<HitDistortionEffect>();
		if (distortion != null)
		{
			distortion.enabled = true;
		}
	}

	/// <summary>
	/// Kicks the view by the angles in degrees, x to the right and y down; it settles back at
	/// recoilRecovery.
	/// </summary>
	public void Recoil(Vector2 _kick)
	{
		recoil += _kick;
	}
}
