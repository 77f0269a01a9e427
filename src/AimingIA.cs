using UnityEngine;

/// <summary>
/// The enemy's aimer. From its first weapon's muzzle it turns toward a point on the target's box
/// and holds its weapons' trigger in bursts of burstTime, with pauses of pauseTime. Precision, from
/// 0 to 1, keeps the aim on the box: what is lost (LoosePrecission, on hits to the part it aims
/// for) moves each new aim up to maxAimError off the box and opens the spread of the weapons that
/// leave their spread to be managed; it comes back at precissionRecovery a second.
/// </summary>
public class AimingIA : WeaponTargetCaster
{
	public float burstTime = 1.5f;
	public float pauseTime = 1f;
	public float maxAimError = 3f;
	public float precissionRecovery = 0.1f;

	private BoxCollider target;
	private Weapon[] weapons;
	private bool aiming = true;
	private bool firing;
	private float phaseTimer;
	private float precission = 1f;
	private Vector3 localAimPoint;
	private Vector3 aimError;

	public void Initialize(BoxCollider _target, Weapon[] _weapons)
	{
		target = _target;
		weapons = _weapons;
		NewAim();
	}

	// Aiming on or off; apart from enabled, which stops the aimer altogether.
	public void Toggle(bool _on)
	{
		aiming = _on;
	}

	private void Update()
	{
		if (target == null)
		{
			return;
		}
		precission = Mathf.MoveTowards(precission, 1f, precissionRecovery * Time.deltaTime);
		phaseTimer -= Time.deltaTime;
		if (phaseTimer <= 0f)
		{
			firing = !firing;
			phaseTimer = firing ? burstTime : pauseTime;
			if (firing)
			{
				NewAim();
			}
		}
		myTransform.position = weapons[0].shootPoint.position;
		myTransform.LookAt(GetCurrentAimingPoint());
		foreach (Weapon weapon in weapons)
		{
			if (weapon.manageSpreadManually)
			{
				weapon.SetSpreadManually(1f - precission);
			}
		}
	}

	// A point inside the box, kept in the box's space so that it follows the target.
	private void NewAim()
	{
		localAimPoint = target.center + Vector3.Scale(Random.insideUnitSphere * 0.5f, target.size);
		aimError = Random.insideUnitSphere * maxAimError * (1f - precission);
	}

	public Vector3 GetCurrentAimingPoint()
	{
		return target.transform.TransformPoint(localAimPoint) + aimError;
	}

	public bool IsTriggerPressed()
	{
		return enabled && aiming && firing;
	}

	public bool IsTriggerReleased()
	{
		return !IsTriggerPressed();
	}

	public void LoosePrecission(float _amount)
	{
		precission = Mathf.Clamp01(precission - _amount);
	}
}
