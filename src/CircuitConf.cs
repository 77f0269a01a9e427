using UnityEngine;

/// <summary>
/// Stores all CircuitConf in the scene and controls its inithial configuration
/// </summary>
public class CircuitConf : MonoBehaviour {
	//runtime
	public UniSplineComponent circuit;
	/// <summary>
	/// Only holds references; nothing in this class reads them.
	/// </summary>
	public UniSplineComponent[] iaPaths;
}
