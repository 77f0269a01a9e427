/*
 * Drives the start lights from race events. All lights are hidden on Awake; the countdown shows
 * red at index 1 and swaps it for yellow at 0. Once the scene has initialized, entering the
 * acceleration state shows green alone.
 */
using UnityEngine;

public class StartLights : MonoBehaviour {
	public Transform greenLight;
	public Transform yellowLight;
	public Transform redLight;

	private void Awake() {
		greenLight.gameObject.SetActive(false);
		yellowLight.gameObject.SetActive(false);
		redLight.gameObject.SetActive(false);
	}
	
	// Use this for initialization
	private void Start () {
		GameMode.Instance.countdownState.OnCountDown += HandleOnCountDown;

		//enable green after loading complete
		FindObjectOfType<SceneInitializer>().OnInitialize += HandleOnInitialize;
	}

	private void HandleOnInitialize ()
	{
		FindObjectOfType<SceneInitializer>().OnInitialize -= HandleOnInitialize;
		GameMode.Instance.Fsm.OnStateChange += HandleOnStateChange;
	}

	private void HandleOnStateChange (FSM.FSMState _oldState, FSM.FSMState _newState)
	{
		// Unsubscribes on the first acceleration state, so later state changes leave the lights as
		// they are.
		if(_newState == GameMode.Instance.accelerationState) {
			GameMode.Instance.Fsm.OnStateChange -= HandleOnStateChange;
			greenLight.gameObject.SetActive(true);
			yellowLight.gameObject.SetActive(false);
			redLight.gameObject.SetActive(false);
		}
	}

	private void HandleOnCountDown (int _index) {
		if(_index == 2) {
		} else if(_index == 1) {
			redLight.gameObject.SetActive(true);
		} else if(_index == 0) {
			yellowLight.gameObject.SetActive(true);
			redLight.gameObject.SetActive(false);
		}
	}
}
