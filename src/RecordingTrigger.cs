/*
 * Retargets the recording camera when a tagged root's collider enters this trigger. It copies this
 * trigger's camera settings, time scale and auto-fire flag into the scene's VideoRecordingMovie.
 * It can also pause the editor or kill the entering object.
 */
using UnityEngine;

public class RecordingTrigger : MonoBehaviour {
    public string tagToBeChild;
    public string tagToLookAt;
    public Transform cameraParent;
    public Transform cameraLookAt;
    public Vector3 cameraPosOffset;
    public Vector3 cameraLookAtOffset;
    public bool playerAutoFire;
    public Vector3 displacementVelocity;
    public string tagToEnableCollider = "Player";
    public float timeScale = 1f;
    public bool pauseGame;
    public bool kill;

    VideoRecordingMovie videoRecordingMovie;

    void Awake() {
        videoRecordingMovie = FindObjectOfType<VideoRecordingMovie>();
        
        if (videoRecordingMovie == null) {
            // With no VideoRecordingMovie in the scene, the trigger destroys itself, so it acts
            // only in recording scenes.
            Destroy(gameObject);
        }
    }

    void OnTriggerEnter(Collider _collider) {
        ColliderGetter _getter = _collider.GetComponent<ColliderGetter>();

        if (_getter != null) {
            // Colliders are matched through their ColliderGetter root, so a child collider counts
            // as its tagged root object.
            if (_getter.root.CompareTag(tagToEnableCollider)) {
                RecordingCamera _recordingCamera = videoRecordingMovie.GetRecordingCamera();
                _recordingCamera.tagToBeChild = tagToBeChild;
                _recordingCamera.parent = cameraParent;
                _recordingCamera.positionOffset = cameraPosOffset;
                _recordingCamera.tagToLookAt = tagToLookAt;
                _recordingCamera.lookAtTarget = cameraLookAt;
                _recordingCamera.lookAtOffset = cameraLookAtOffset;
                _recordingCamera.displacementVelocity = displacementVelocity;
                _recordingCamera.timeScale = timeScale;
                videoRecordingMovie.playerAutoFire = playerAutoFire;

                if (pauseGame) {
                    // Debug.Break pauses the editor at the moment of entry.
                    Debug.Break();
                }
                if (kill) {
                    _getter.root.GetComponent<LifeModule>().SetLife(0, gameObject, null, Vector3.zero, Vector3.zero, LifeModule.DamageTypes.NONE);
                }
            }
        }
    }
}
