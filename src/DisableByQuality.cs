/*
 * Keeps this GameObject active only when the quality configurator enables flares.
 */
using UnityEngine;

public class DisableByQuality : MonoBehaviour {
	void Awake () {
		gameObject.SetActive(QualitySettingsConfigurator.Instance.UseFlares);
	}
}
