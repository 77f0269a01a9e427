/*
 * Runs once scene initialization finishes. If an Enemy-tagged object exists, each physics step
 * places this transform at the midpoint between player and enemy, facing their averaged forward.
 * Otherwise it becomes a child of the player at zero local offset.
 */
using UnityEngine;

public class TransformBetweenCars : MonoBehaviour {
	//private
	private Transform player;
	private Transform enemy;
	private Transform myTransform;
	private bool initialized;

	private void Start() {
		GameMode.Instance.GetComponent<SceneInitializer>().OnInitialize += Initialize;
	}

	private void Initialize() {
		player = GameObject.FindWithTag("Player").transform;
		if(GameObject.FindWithTag("Enemy") != null) {
			enemy = GameObject.FindWithTag("Enemy").transform;
			myTransform = transform;
			myTransform.forward = player.forward;
			initialized = true;
		} else {
			transform.parent = player.transform;
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}
		// Unsubscribing means initialization runs only once.
		GameMode.Instance.GetComponent<SceneInitializer>().OnInitialize -= Initialize;
	}

	private void FixedUpdate() {
		if(initialized) {
			var centerPoint = (player.position + enemy.position) / 2.0f;
			myTransform.position = centerPoint;
			myTransform.forward = (player.forward + enemy.forward) / 2.0f;
		}
	}
}
