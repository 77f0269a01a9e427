/*
 * Draws a button over the screen's lower-right quarter; clicking it requests a rewarded video
 * through FyberManager and logs the outcome.
 */
using UnityEngine;

public class TestVideo : MonoBehaviour {

	void OnGUI() {

		if (GUI.Button (new Rect (Screen.width / 2, Screen.height / 2, Screen.width / 2, Screen.height / 2), "Video Reward"))
			FindVideo ();
	}

	void FindVideo() {
		FyberManager.Instance.LoadVideoReward (Reward, VideoFail);

	}

	void Reward() {

		Debug.Log ("Recompensa ganada!!!");
	}

	void VideoFail() {
		
		Debug.Log ("El video ha fallado.   :(");
	}
}
