/*
 * Gives layer 31 a camera cull distance of distanceToCull times the quality cull multiplier.
 */
using UnityEngine;

public class CameraCullDistances : MonoBehaviour {

	public float distanceToCull = 50;

	// Use this for initialization
	void Start () {
		float[] cullDistances = new float[32];
		cullDistances[31] = QualitySettingsConfigurator.Instance.cullMultiplier * distanceToCull;
		camera.layerCullDistances = cullDistances;
}
}
