using UnityEngine;

/// <summary>
/// A script to attach to an object which's colider is made of just many shapes
/// where a hit will make a ricochet sound  
/// </summary>
public class RicochetSounds : MonoBehaviour {

	public Weapon[] weaponsToListen;
	public float minAngleToPlayRicochet;
	public float maxAngleToPlayRicochet = 7f;
	public AudioClip[] ricochetClips;
	private bool initialized;


    private void Start() {
		if (!initialized) {
			Initialize(weaponsToListen);
		}
    }

    private void OnEnable() {
    	
    }

    /// <summary>
    /// Unsubscribes only instant weapons, mirroring Initialize.
    /// </summary>
    private void OnDisable() {
		foreach (Weapon weapon in weaponsToListen) {
			if (weapon.instant) {
				weapon.OnBulletShoot -= HandleOnBulletShoot;
			}
		}
    }

    /// <summary>
    /// Subscribes at most once; later calls are ignored, even with a different weapon list.
    /// </summary>
    public void Initialize(Weapon[] _weaponsToListen) {
    	if (initialized) {
    		return;
    	}

    	weaponsToListen = _weaponsToListen;

		foreach (Weapon weapon in weaponsToListen) {
			if (weapon.instant) {
				weapon.OnBulletShoot += HandleOnBulletShoot;
			}
		}

		initialized = true;
    }

	private void HandleOnBulletShoot(Vector3 _shotDirection, Weapon _weapon, Transform _target)
	{
		//Play sound only if the shoot direction was not from the player or a shae was hit, but not the player
		if (_target == null || (_target != null && !_target.CompareTag("Player"))) {

			//Calculate angle between the shoot position and the ricochet position
			Vector3 dirRicochetPos = (transform.position - _weapon.shootPoint.position).normalized;
			// Compares the shot direction with the direction from the muzzle to this object. A
			// small angle means the shot passed near this scenery.
			float angleShootAndRicochet = Vector3.Angle(_shotDirection.normalized, dirRicochetPos);
			float randomOffset = Random.Range(0f, 1f);

			// Within the angle band, only about half of the shots play a sound.
			if (angleShootAndRicochet > minAngleToPlayRicochet && angleShootAndRicochet < maxAngleToPlayRicochet && randomOffset >= 0.5f) {
				float pitchVariation = Random.Range(0.9f, 1.1f); //Play the ricochet sound at a random pitch
				// A random offset of up to 0.4 units keeps repeated ricochets from sounding from
				// one point.
				Vector3 ricochetRandomPosition = transform.position + Random.insideUnitSphere * 0.4f;
				AudioClip currentClipToPlay = ricochetClips[Random.Range(0, ricochetClips.Length)];

				SoundManager.Instance.PlaySound(currentClipToPlay, ricochetRandomPosition, 50, 0.1f, 1f, pitchVariation);
			}
		}
	}
}
