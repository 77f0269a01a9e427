using UnityEngine;

/// <summary>
/// Controls the time scale coherence with the time scale variation, to perform perfect slow-mottion
/// </summary>
public class SlowmotionTimeScaleController : MonoBehaviour {
	private float lastTimeScale = 1.0f;

	/// <summary>
	/// At timeScale 0.5 the step becomes 0.02 * 0.5 = 0.01, keeping 50 physics steps per scaled
	/// second.
	/// </summary>
	private void Update() {
		//fixedDeltatime cannot be 0
		if(!Mathf.Approximately(Time.timeScale, lastTimeScale) && Time.timeScale >= 0.001f) {
			//fixedDeltatime is set according to its original value
			Time.fixedDeltaTime = (1.0f / 50.0f) * Time.timeScale;
			lastTimeScale = Time.timeScale;
		}
	}
}
