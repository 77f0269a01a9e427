/*
 * Swings a window open and closed by easing its local rotation toward a target each LateUpdate.
 * Opening rotates openAngle degrees about the back axis from the starting pose; closing returns to
 * that pose after delayTimeToClose seconds, and a new open cancels a pending close.
 */
using UnityEngine;
using System.Collections;

public class CopilotWindowController : MonoBehaviour {

	public float openAngle = 170f;
	public float delayTimeToClose = 1f;

	private Transform myTransform;
	private Quaternion targetRotation;
	private Quaternion originalRotation;
	private Quaternion lastRotation;

	private void Start () {
		myTransform = transform;
		originalRotation = myTransform.localRotation;
		lastRotation = originalRotation;
		targetRotation = originalRotation;
		CloseWindow();
	}

	private void LateUpdate () {
		if(Quaternion.Angle(myTransform.rotation, targetRotation) > 0.01f) {
			// The last eased rotation is written back first, so the easing continues from it even
			// if something else changed localRotation this frame.
			myTransform.localRotation = lastRotation;
			myTransform.localRotation = Quaternion.Lerp(myTransform.localRotation, targetRotation, Time.deltaTime * 10f);
			lastRotation = myTransform.localRotation;
		}
	}

	public void OpenWindow () {
		StopCoroutine("DelayedWindowClose");
		targetRotation = originalRotation * Quaternion.AngleAxis(openAngle, Vector3.back);
	}

	public void CloseWindow () {
		StartCoroutine("DelayedWindowClose");
	}

	private IEnumerator DelayedWindowClose () {
		yield return new WaitForSeconds(delayTimeToClose);
		targetRotation = originalRotation;
	}
}
