/*
 * Holds a car spec type on a button object for other code to read.
 */
using UnityEngine;

public class SpecButton : MonoBehaviour {
	public CarSpecs.SpecType specType;
}
