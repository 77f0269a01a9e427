/*
 * Adds nothing to CarIA and inherits all of its path following unchanged.
 */
using UnityEngine;

public class EnemyIA : CarIA {
	
}
