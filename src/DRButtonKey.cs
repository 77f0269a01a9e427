/*
 * Button keys numbered 0 to 2, with MAX at 3, equal to the count of the keys before it.
 */
using UnityEngine;

public enum DRButtonKey
{
	MAIN_ATTACK,
	SECONDARY_ATTACK,
	PAUSE,
	MAX
}
