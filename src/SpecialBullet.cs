/*
 * Stores one Inspector-assigned Bullet reference and has no behavior of its own.
 */
using UnityEngine;

public class SpecialBullet : MonoBehaviour 
{
	public Bullet bulletForBulletTime;
}
