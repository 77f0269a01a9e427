/*
 * Holds one Inspector-set value: the base aim time for secondary weapons.
 */
using UnityEngine;

public class DRCustomWeaponParameters : MonoBehaviour {
	[Tooltip("The time to aim. Used for secondary weapons. This base value will be multiplied based on secondary weapon upgrade level.")]
	public float timeToAim = 3;
}
