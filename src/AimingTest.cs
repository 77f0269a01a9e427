/*
 * Wires one weapon to an AimingIA that targets a box collider. Each frame it passes the AimingIA's
 * trigger press and release decisions on to that weapon's trigger.
 */
using UnityEngine;

public class AimingTest : MonoBehaviour
{
	public AimingIA aimingIa;
	public Transform target;
	public Weapon weapon;
	public Transform shootPoint;
	public Transform aimingIaParent;

	private void Awake()
	{
		weapon.targetCaster = aimingIa;	
		weapon.shootPoint = shootPoint;
		weapon.Initialize();
		aimingIa.Initialize(target.GetComponent<BoxCollider>(), new Weapon[]{weapon});
	}

	void Update ()
	{
		if(aimingIa.IsTriggerPressed())
		{
			weapon.PressTrigger();
		}
		if(aimingIa.IsTriggerReleased())
		{
			weapon.ReleaseTrigger();
		}
	}
}
