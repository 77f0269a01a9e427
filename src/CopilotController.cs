/*
 * Drives a seated copilot character that aims, shoots, reloads and swaps weapons by feeding an
 * Animator and stepping AimIK and LimbIK solvers by hand. Update turns the aim point into blend
 * parameters and gates IKEnabled and shootingEnable on the base layer being settled in the Aiming
 * state; LateUpdate then poses the left hand and the aim chain. InitializeCopilot must run before
 * weapon events reach this class, since it subscribes to the first main and secondary weapons.
 * ChangeWeapon sets changingWeapon and ChangeWeaponFinish clears it, and Reload is ignored in
 * between.
 */
using UnityEngine;
using System.Collections;
using RootMotion.FinalIK;

public class CopilotController : MonoBehaviour {

	public Transform vehicleTransform;
	public Transform weaponHandBone;

	private Animator myAnimator;
	private Transform myTransform;
	private AimIK aimIK;
	private LimbIK limbIK;

	public WeaponCollection weaponCollection;
	public GameObject primaryWeapon;
	public GameObject secondaryWeapon;

	private Vector3 aimPosition;
	private bool isAI;
	public bool allowReload = true;

	public AudioClip startReload;
	public AudioClip midReload;
	public AudioClip endReload;

	public bool IKEnabled { get; private set; }
	public bool shootingEnable { get; private set; }

	/// <summary>
	/// Hashed names are compared against AnimatorStateInfo.nameHash, so the full "Layer.State" path
	/// must match the controller exactly.
	/// </summary>
	private int xAxisHash = Animator.StringToHash("xAim");
	private int yAxisHash = Animator.StringToHash("yAim");
	private int aimStateHash = Animator.StringToHash("Base Layer.Aiming");
	private int idleStateHash = Animator.StringToHash("Base Layer.InCarIdle");
	private int changeWeaponStateHash = Animator.StringToHash("Base Layer.ChangeWeapon");
	private int reloadStateHash = Animator.StringToHash("Base Layer.CopilotReload");

	private int toShootTransition = Animator.StringToHash("Recoil.None -> Recoil.ShootRecoil");
	private int shootingRecoilState = Animator.StringToHash("Recoil.ShootRecoil");

	/// <summary>
	/// Speed to restore after a reload has been stretched; captured in Reload before
	/// MatchReloadAnimationSpeed changes it.
	/// </summary>
	private float animatorOriginalSpeed = 1f;


	private Transform leftHandWeaponAnchorPrimary;
	private Transform leftHandWeaponAnchorSecondary;
	private Transform currentLeftHandAnchor;

	private bool enablePrimaryWeapon = false;

	// Recoil variables
	private Vector3 aimRecoilOffset;

	private bool aimIKSecurityCheckEnabled = false;

	/// <summary>
	/// ChangeWeapon(true, 0f) takes the zero-delay path, so the primary left-hand anchor is
	/// assigned here before LateUpdate can read it, and changingWeapon is left true until
	/// ChangeWeaponFinish is called.
	/// </summary>
	void Awake () {
		myTransform = transform;

		// Anchors are found by exact child name; if a name is missing the matching anchor stays
		// null.
		foreach (Transform childTransform in transform.GetComponentsInChildren<Transform>()) {
			if (childTransform.name == "CopilotLeftHandAnchorPrimary") {
				leftHandWeaponAnchorPrimary = childTransform;
			}
			else if (childTransform.name == "CopilotLeftHandAnchorSecondary") {
				leftHandWeaponAnchorSecondary = childTransform;
			}
		}

		myAnimator = GetComponent<Animator>();
		aimIK = GetComponent<AimIK>();
		limbIK = GetComponent<LimbIK>();
		aimIK.GetIKSolver().SetIKPositionWeight(1f);
		Toggle(false);

		if(gameObject.activeSelf) {
			myAnimator.SetLayerWeight(1, 1f);
			myAnimator.SetBool("toggleInCar", true);
			myAnimator.SetLayerWeight(2, 0);
		}

		primaryWeapon.SetActive(true);
		secondaryWeapon.SetActive(false);
		ChangeWeapon(true, 0f);

		aimIK.Disable();
		limbIK.Disable();
	}

	public void Toggle(bool _option) {
		gameObject.SetActive(_option);
		IKEnabled = _option;
	}
	
	void Update () {
		int currentState = myAnimator.GetCurrentAnimatorStateInfo(0).nameHash;
		if(IKEnabled) {
			// The aim direction is expressed in the copilot's local space so its x and y can drive
			// the xAim and yAim blend parameters.
			Vector3 weaponDirection = (aimPosition - weaponHandBone.position).normalized;
			Vector3 weaponAxis = myTransform.InverseTransformDirection(weaponDirection);

			Vector3 playerToAimIK = (aimPosition - myTransform.position).normalized;
			playerToAimIK = myTransform.InverseTransformDirection(playerToAimIK);
			// Mathf.Lerp clamps its t, so the offset runs from 0 at z ≤ 0 to 1 at z ≥ 0.667.
			// Example: z = 0.4 gives 0.6; with weaponAxis.x negative it becomes -0.6, and xAim is
			// -x + 0.6.
			float offset = Mathf.Lerp(0f, 1f, playerToAimIK.z * 1.5f);
			offset = offset * Mathf.Sign(weaponAxis.x);

			myAnimator.SetFloat(yAxisHash, weaponAxis.y);
			myAnimator.SetFloat(xAxisHash, -weaponAxis.x - offset);

			aimIKSecurityCheckEnabled = false;
			// Leaving the Aiming state drops both IK and shooting; shooting is only re-enabled
			// once the layer is settled in Aiming with no transition running.
			if(currentState != aimStateHash) {
				IKEnabled = false;
				shootingEnable = false;
			}
			else {
				if(!myAnimator.IsInTransition(0)) {
					shootingEnable = true;
				}
			}
		}
		else {
			// After a reload or weapon change has been seen, IK turns itself back on as soon as
			// the Aiming state is reached and settled, even without ChangeWeaponFinish or
			// ToggleHandIK.
			if(aimIKSecurityCheckEnabled && currentState == aimStateHash && !myAnimator.IsInTransition(0)) {
				IKEnabled = true;
			}
		}

		if((myAnimator.GetCurrentAnimatorStateInfo(0).nameHash == reloadStateHash) || (myAnimator.GetCurrentAnimatorStateInfo(0).nameHash == changeWeaponStateHash)) {
			aimIKSecurityCheckEnabled = true;
		}
	}
	
	void LateUpdate () {
		if(IKEnabled) {
			aimIK.solver.IKPosition = aimPosition;

			// The left hand is placed on the current weapon's anchor before the aim solver runs;
			// Awake calls Disable on both components, and their solvers are stepped here after
			// animation has posed the bones.
			limbIK.solver.IKPosition = currentLeftHandAnchor.position;
			limbIK.solver.IKRotation = currentLeftHandAnchor.rotation;
			limbIK.solver.Update();

			aimIK.solver.Update();
		}

		// aim recoil offset relax
		aimRecoilOffset = Vector3.Lerp(aimRecoilOffset, Vector3.zero, Time.deltaTime * 3f);
	}

	/// <summary>
	/// Parents the copilot to the attach point with zero local offset and wires reload and shot
	/// events from index 0 of each weapon list, so those lists must not be empty.
	/// </summary>
	public void InitializeCopilot(Transform _carTransform, Transform _attachPoint, WeaponTargetCaster _primaryTargetCaster, WeaponTargetCaster _secondaryTargetCaster, string _shooterLayer, string _bulletsLayer) {
		vehicleTransform = _carTransform;
		myTransform.parent = _attachPoint;
		myTransform.position = _attachPoint.position;
		myTransform.rotation = _attachPoint.rotation;
		weaponCollection.Initialize(_primaryTargetCaster, _secondaryTargetCaster, _shooterLayer, _bulletsLayer);
		weaponCollection.MainWeapons[0].OnBulletShoot += WeaponTriggered;
		weaponCollection.MainWeapons[0].OnReloading += HandleOnRealoading;
		weaponCollection.SecondaryWeapons[0].OnBulletShoot += SecondaryWeaponShoot;
		weaponCollection.SecondaryWeapons[0].OnReloading += HandleOnRealoading;
		GetComponent<LookAtIK>().enabled = false;

		ShadowProjector[] shadowProjectors = GetComponentsInChildren<ShadowProjector>();
		foreach (ShadowProjector shadowProjector in shadowProjectors) {
			shadowProjector.gameObject.SetActive(false);
		}
	}

	public void ToggleCopilot(bool _option) {
		if(_option) {
			myAnimator.speed = animatorOriginalSpeed;
			gameObject.SetActive(true);
			myAnimator.SetBool("toggleInCar", false);
			// Enter and exit are confirmed by polling the base layer each frame instead of by a
			// fixed delay.
			StartCoroutine(CheckForEnterAnim());
		}
		else {
			IKEnabled = false;
			myAnimator.SetBool("toggleInCar", true);
			weaponCollection.ToggleMainWeapons(false);
			weaponCollection.ToggleSecondaryWeapon(false);
			StartCoroutine(CheckForExitAnim());
		}
	}

	/// <summary>
	/// Each check waits for the end of the frame and, if the target state is not reached, starts a
	/// fresh coroutine, so it keeps polling until Aiming appears; only then does Toggle set
	/// IKEnabled.
	/// </summary>
	IEnumerator CheckForEnterAnim() {
		yield return new WaitForEndOfFrame();
		if(myAnimator.GetCurrentAnimatorStateInfo(0).nameHash == aimStateHash) {
			Toggle(true);
		}
		else {
			StartCoroutine(CheckForEnterAnim());
		}
	}

	IEnumerator CheckForExitAnim() {
		yield return new WaitForEndOfFrame();
		if(myAnimator.GetCurrentAnimatorStateInfo(0).nameHash == idleStateHash) {
			gameObject.SetActive(false);
		}
		else {
			StartCoroutine(CheckForExitAnim());
		}
	}
	
	public void SetAimingPoint (Vector3 _newPosition) {
		aimPosition = _newPosition;
	}

	/// <summary>
	/// The coroutine is started by name so ChangeWeapon can stop it with StopCoroutine by the same
	/// string.
	/// </summary>
	public void Reload (float _reloadTime) {
		if(!gameObject.activeSelf) {
			return;
		}

		if(changingWeapon) {
			return;
		}
		myAnimator.SetTrigger("reload");
		animatorOriginalSpeed = myAnimator.speed;
		StartCoroutine("MatchReloadAnimationSpeed", _reloadTime);

	}

	IEnumerator MatchReloadAnimationSpeed (float _reloadTime) {
		// Waits until layer 0 starts a transition or enters the ChangeWeapon state, and gives up
		// if a weapon change begins while waiting.
		while(!myAnimator.IsInTransition(0) && myAnimator.GetCurrentAnimatorStateInfo(0).nameHash != changeWeaponStateHash) {
			if(changingWeapon) {
				yield break;
			}
			yield return new WaitForEndOfFrame();
		}

		float clipLenght = 1f;
		// During a transition the clip being entered is measured instead of the one being left.
		if(myAnimator.IsInTransition(0)) {
			clipLenght = myAnimator.GetNextAnimationClipState(0)[0].clip.length;
		}
		else {
			clipLenght = myAnimator.GetCurrentAnimationClipState(0)[0].clip.length;
		}
		// Stretches the clip to fill the reload time: a 2 s clip with a 4 s reload gives speed
		// 0.5. ToggleHandIK(1) restores the captured speed.
		myAnimator.speed = clipLenght / _reloadTime;
	}

	// Weapons Events
	private void WeaponTriggered (Vector3 _shotDirection, Weapon _weapon, Transform _target) {
		// Three checks keep repeated shots from stacking the trigger while the recoil layer is
		// already heading into or playing ShootRecoil.
		if(!myAnimator.GetBool("shot")) {
			if(myAnimator.GetAnimatorTransitionInfo(1).nameHash != toShootTransition) {
				if(myAnimator.GetCurrentAnimatorStateInfo(1).nameHash != shootingRecoilState) {
					myAnimator.SetTrigger("shot");
				}
			}
		}
	}

	private void SecondaryWeaponShoot (Vector3 _shotDirection, Weapon _weapon, Transform _target) {
		Debug.Log("Has shoot Secondary");
		aimRecoilOffset = Vector3.up*5f;
	}

	private void HandleOnRealoading (float _reloadTime) {
		if(allowReload){
			Reload(_reloadTime);
		}
	}

	/// <summary>
	/// 0 turns IK off for the reload; any other value turns it back on and restores the pre-reload
	/// animator speed.
	/// </summary>
	public void ToggleHandIK (int _option) {
		if(_option == 0) {
			Debug.Log("Start reload");
			IKEnabled = false;
		}
		else {
			Debug.Log("End Reload");
			IKEnabled = true;
			myAnimator.speed = animatorOriginalSpeed;
		}
	}

	private bool changingWeapon = false;

	public void ChangeWeapon (bool _toPrimary, float _delay = 0f) {
		StopCoroutine("MatchReloadAnimationSpeed");

		Debug.Log("Change weapon");
		myAnimator.speed = animatorOriginalSpeed;
		myAnimator.ResetTrigger("reload");

		if(_toPrimary) {
			// A delay is honoured only while the object is active in the hierarchy, because
			// coroutines cannot start on an inactive object; otherwise the swap happens at once.
			if(gameObject.activeInHierarchy && _delay != 0f) {
				StartCoroutine(DelayedChange(_delay));
			}
			else {
				ChangeToPrimaryWeapon();
			}
		}
		else {
			// The secondary anchor is chosen now, but IK stays off until ChangeWeaponFinish turns
			// it back on.
			myAnimator.SetTrigger("changeWeapon");
			enablePrimaryWeapon = false;
			IKEnabled = false;
			currentLeftHandAnchor = leftHandWeaponAnchorSecondary;
		}
		changingWeapon = true;
	}

	IEnumerator DelayedChange (float _delay) {
		yield return new WaitForSeconds(_delay);
		ChangeToPrimaryWeapon();
	}

	void ChangeToPrimaryWeapon () {
		myAnimator.SetTrigger("changeWeapon");
		IKEnabled = false;
		enablePrimaryWeapon = true;
		currentLeftHandAnchor = leftHandWeaponAnchorPrimary;
	}

	/// <summary>
	/// Layer 2 is fully weighted for the secondary weapon and zero for the primary, matching the
	/// flag chosen in ChangeWeapon.
	/// </summary>
	public void ChangeWeaponFinish () {
		if(enablePrimaryWeapon) {
			myAnimator.SetLayerWeight(2, 0);
		}
		else {
			myAnimator.SetLayerWeight(2, 1f);
		}
		IKEnabled = true;
		changingWeapon = false;
	}

	/// <summary>
	/// Only shows or hides the weapon objects, so it should follow ChangeWeapon, which sets
	/// enablePrimaryWeapon.
	/// </summary>
	public void MakeWeaponChange () {
		if(enablePrimaryWeapon) {
			primaryWeapon.SetActive(true);
			secondaryWeapon.SetActive(false);
		}
		else {
			primaryWeapon.SetActive(false);
			secondaryWeapon.SetActive(true);
		}
	}

	/// <summary>
	/// Values 0, 1 and 2 pick the start, middle and end clip; any other value plays nothing.
	/// </summary>
	public void ReloadSound (int _soundSample) {
		if(_soundSample == 0) {
			SoundManager.Instance.PlaySound(startReload, myTransform.position, 500f, 1f, 1f, 1f, false);
		}
		else if(_soundSample == 1) {
			SoundManager.Instance.PlaySound(midReload, myTransform.position, 500f, 1f, 1f, 1f, false);
		}
		else if(_soundSample == 2) {
			SoundManager.Instance.PlaySound(endReload, myTransform.position, 500f, 1f, 1f, 1f, false);
		}
	}

	/// <summary>
	/// Reports true whenever IK is off: during enter, reload, weapon change or while hidden.
	/// </summary>
	public bool IsAnimationInProgress () {
		return !IKEnabled;
	}
}
