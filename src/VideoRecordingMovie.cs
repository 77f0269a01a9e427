/*
 * Sets up a scene for recording footage: it hides the regular cameras, spawns a RecordingCamera,
 * and tunes the player and enemy vehicles once the scene has initialized. After that, each frame
 * it aims the player's weapons or copilot at the enemy. It fires them from the Space key or from
 * the auto-fire flag that RecordingTrigger writes, and GetRecordingCamera hands the spawned camera
 * to those triggers.
 */
using UnityEngine;

public class VideoRecordingMovie : MonoBehaviour {
    public RecordingCamera recordingCameraPrefab;
    public bool enemyAuthoShoot;
    public bool playerAutoFire;
    public Vector3 shootToEnemyOffset = Vector3.zero;

    public string initialParentTag;
    public string initialLookAtTag;
    public Vector3 initialPosOffset;
    public Vector3 initialLookAtOffset;

    RecordingCamera recordingCamera;
    bool initialized;
    bool previousAutoFire;

    void Awake() {
        // A culling mask of 0 makes the main and HUD cameras render no layers.
        Camera.main.cullingMask = 0;
        GameObject.FindWithTag("HudCamera").GetComponent<Camera>().cullingMask = 0;
        ReflectionFx _reflectionFx = Camera.main.GetComponent<ReflectionFx>();
        _reflectionFx.enabled = false;
        if (FindObjectOfType<IxvoZo.ScreenResolutionChanger>() != null) {
            FindObjectOfType<IxvoZo.ScreenResolutionChanger>().gameObject.SetActive(false);
        }

        recordingCamera = Instantiate(recordingCameraPrefab) as RecordingCamera;
        // The spawned camera's ReflectionFx is given the same reflective objects list as the main
        // camera's.
        recordingCamera.GetComponent<ReflectionFx>().reflectiveObjects = _reflectionFx.reflectiveObjects;
    }

    


    void Start() {
        GameMode.Instance.GetComponent<SceneInitializer>().OnInitialize += HandleOnInitialize;
    }

    void HandleOnInitialize() {
        PlayerVehicle playerVehicle = GameMode.Instance.PlayerVehicle as PlayerVehicle;
        EnemyVehicle enemyVehicle = GameMode.Instance.EnemyVehicle as EnemyVehicle;
        // Unsubscribing at once means this setup runs for a single initialization event.
        GameMode.Instance.GetComponent<SceneInitializer>().OnInitialize -= HandleOnInitialize;

        // This flag gates Update, which reads the vehicles from GameMode only after
        // initialization.
        initialized = true;

        if (!enemyAuthoShoot) {
            enemyVehicle.ToggleIas(false);
        }

        // Each main weapon gets its own WeaponTargetCaster on its shoot point, keeping the old
        // cast mask but with a max cast distance of 99.
        foreach (Weapon _weapon in playerVehicle.Weapons.MainWeapons) {
            LayerMask _mask = _weapon.targetCaster.castMask;
            WeaponTargetCaster _newCast = _weapon.shootPoint.gameObject.AddComponent<WeaponTargetCaster>();
            _newCast.castMask = _mask;
            _newCast.maxCastDistance = 99;
            _weapon.targetCaster = _newCast;
        }

        playerVehicle.LifeModule.SetMaxLife(1000, gameObject);
        enemyVehicle.LifeModule.SetMaxLife(1000, gameObject);

        recordingCamera.tagToBeChild = initialParentTag;
        recordingCamera.tagToLookAt = initialLookAtTag;
        recordingCamera.positionOffset = initialPosOffset;
        recordingCamera.lookAtOffset = initialLookAtOffset;
    }

    void Update() {
        if (initialized) {

            PlayerVehicle _player = GameMode.Instance.PlayerVehicle as PlayerVehicle;
            EnemyVehicle _enemy = GameMode.Instance.EnemyVehicle as EnemyVehicle;
            FSM.FSMState _currenState = _player.Fsm.GetCurrentState();
            Vector3 _enemyOffset = _enemy.CarTransform.TransformDirection(shootToEnemyOffset);

            if (_currenState == _player.attackingState) {
                _player.Weapons.SetAimingPoint(_enemy.CarTransform.position + _enemyOffset);
            } else {
                // Outside the attacking state, the aim point is 10 units ahead of the enemy along
                // its forward direction.
                _player.Weapons.SetAimingPoint(_enemy.CarTransform.position + _enemy.CarTransform.forward * 10);
            }
            if (_currenState == _player.defendingState) {
                _player.Copilot.SetAimingPoint(_enemy.CarTransform.position + _enemyOffset);
            }


            // Fires on a Space key press or on the frame auto-fire turns from false to true;
            // previousAutoFire makes the flag act only on its changes.
            if (Input.GetKeyDown(KeyCode.Space) || (playerAutoFire && !previousAutoFire)) {
                if (_currenState == _player.attackingState) {
                    _player.Weapons.ToggleMainWeapons(true);
                } else if (_currenState == _player.defendingState) {
                    _player.Copilot.weaponCollection.ToggleMainWeapons(true);
                }
            }
            if (Input.GetKeyUp(KeyCode.Space) || (!playerAutoFire && previousAutoFire)) {
                if (_currenState == _player.attackingState) {
                    _player.Weapons.ToggleMainWeapons(false);
                } else if (_currenState == _player.defendingState) {
                    _player.Copilot.weaponCollection.ToggleMainWeapons(false);
                }
            }

            previousAutoFire = playerAutoFire;
        }
    }

    public RecordingCamera GetRecordingCamera() {
        return recordingCamera;
    }
}
