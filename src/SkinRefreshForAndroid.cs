/*
 * Re-applies the CarBuilder skin to this object each time the application resumes from pause.
 */
using UnityEngine;

public class SkinRefreshForAndroid : MonoBehaviour {
	//private
	private CarBuilder builder;

	private void Awake() {
		builder = Blackboard.Instance.GetComponent<CarBuilder>();
	}

	private void OnApplicationPause(bool _paused) {
		if(!_paused) {
			builder.RefreshSkin(gameObject);
		}
	}
}
