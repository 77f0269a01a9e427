/*
 * Drives a camera each physics step from public fields that other scripts rewrite. It can re-find
 * a parent and a look-at target by tag, sit at an offset under the parent, aim at and orbit the
 * target, and drift at a set velocity. It also applies its own time scale to the whole game.
 */
using UnityEngine;

public class RecordingCamera : MonoBehaviour {
    public string tagToBeChild;
    public Transform parent;
    public Vector3 positionOffset;
    public string tagToLookAt;
    public Transform lookAtTarget;
    public Vector3 lookAtOffset;
    public Vector3 displacementVelocity;
    public float rotationSpeed;
    public float timeScale = 1f;
    public bool displacementInLocal = true;

    Transform myTransform;

    void Awake() {
        myTransform = GetComponent<Transform>();
    }

    void FixedUpdate() {
        if (!string.IsNullOrEmpty(tagToBeChild)) {
            parent = GameObject.FindWithTag(tagToBeChild).transform;
        }
        if (!string.IsNullOrEmpty(tagToLookAt)) {
            lookAtTarget = GameObject.FindWithTag(tagToLookAt).transform;
        }

        if (parent != null) {
            myTransform.parent = parent;
            myTransform.localPosition = positionOffset;
        }
        if (lookAtTarget != null) {
            myTransform.LookAt(lookAtTarget.position + lookAtTarget.TransformDirection(lookAtOffset));
            // Dividing by Time.timeScale makes up for physics steps coming less often under a
            // reduced scale: at 0.5, steps come half as often and each moves twice as far, so
            // speed per real second stays the same.
            myTransform.RotateAround(lookAtTarget.position, Vector3.up, rotationSpeed * Time.deltaTime / Time.timeScale);
        }
        if (displacementInLocal) {
            myTransform.Translate(displacementVelocity * Time.deltaTime / Time.timeScale, Space.Self);
        } else {
            myTransform.Translate(displacementVelocity * Time.deltaTime / Time.timeScale, Space.World);
        }

        // This runs every step, so a timeScale value written by a trigger takes effect on the next
        // physics step.
        Time.timeScale = timeScale;
    }
}
