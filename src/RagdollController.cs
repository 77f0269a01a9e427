/*
 * Spawns ragdoll copies of the player and enemy copilots once the scene initializer raises
 * OnInitialize, then, on request, poses one like its copilot, shows or hides it and launches it
 * with a random push. The two ragdoll fields hold the only state. Start must have subscribed and
 * the event must have fired before ToggleRagdoll can do anything.
 */
using UnityEngine;
using System.Collections;

public class RagdollController : MonoBehaviour
{
	private GameObject instanitatedPlayerRagdoll;
	private GameObject instanitatedEnemyRagdoll;
	

	private void Start()
	{
		GameMode.Instance.GetComponent<SceneInitializer>().OnInitialize += Initialize;
	}

	private void Initialize()
	{
		// Unsubscribing first means a later OnInitialize raise cannot spawn a second pair of
		// ragdolls.
		GameMode.Instance.GetComponent<SceneInitializer>().OnInitialize -= Initialize;

		if (GameInitializer.Instance.GetGVD().useRagdolls) {
			if (GameMode.Instance.PlayerVehicle.Copilot != null) {
				// The prefab is loaded from Resources as the copilot object's name plus "_Ragdoll"
				// and placed at (10000,10000,10000), out of view until ToggleRagdoll poses it.
				instanitatedPlayerRagdoll = Instantiate(Resources.Load<GameObject>(GameMode.Instance.PlayerVehicle.Copilot.name + "_Ragdoll"), new Vector3(10000,10000,10000), Quaternion.identity) as GameObject;
		        instanitatedPlayerRagdoll.name = "Player Ragdoll";
		        SetLayer(instanitatedPlayerRagdoll, "Player");
			}
			if (GameMode.Instance.EnemyVehicle.Copilot != null) {
				instanitatedEnemyRagdoll = Instantiate(Resources.Load<GameObject>(GameMode.Instance.EnemyVehicle.Copilot.name + "_Ragdoll"), new Vector3(10000,10000,10000), Quaternion.identity) as GameObject;
		        instanitatedEnemyRagdoll.name = "Enemy Ragdoll";
		        SetLayer(instanitatedEnemyRagdoll, "Enemy");
			}
		}
	}

	/// <summary>
	/// Toggles the ragdoll. Sometimes you dont want the ragdoll Controller to put the ragdoll to the ragdoll position.
	/// So you can toggle it off with this options.
	/// </summary>
	public void ToggleRagdoll(bool _isPlayer, bool _option, bool _setTransforms = true)
	{
		if (GameInitializer.Instance.GetGVD().useRagdolls == false) {
			return;
		}

		GameObject instanitatedRagdoll = null;
		CopilotController instanitatedSkin = null; 

		if (!_isPlayer) {
			instanitatedRagdoll = instanitatedEnemyRagdoll;
			instanitatedSkin = GameMode.Instance.EnemyVehicle.Copilot;
		} else {
			instanitatedRagdoll = instanitatedPlayerRagdoll;
			instanitatedSkin = GameMode.Instance.PlayerVehicle.Copilot;
		}

		// If Initialize has not run or a copilot is null, the call changes nothing and no force is
		// applied.
		if (instanitatedSkin != null && instanitatedRagdoll != null) {
			if (_setTransforms) {
				Transform[] skinPartTransforms = instanitatedSkin.GetComponentsInChildren<Transform>(true);
				Transform[] ragdollTransforms = instanitatedRagdoll.GetComponentsInChildren<Transform>(true);
				
				// Parts are matched by name, every skin transform against every ragdoll transform,
				// so a name that occurs twice copies the same pose onto each match.
				for (int skinTransform = 0; skinTransform < skinPartTransforms.Length; skinTransform++) {
					for (int ragdollTransform = 0; ragdollTransform < ragdollTransforms.Length; ragdollTransform++) {
						if (skinPartTransforms[skinTransform].name == ragdollTransforms[ragdollTransform].name) {
							ragdollTransforms[ragdollTransform].position = skinPartTransforms[skinTransform].position;
							ragdollTransforms[ragdollTransform].rotation = skinPartTransforms[skinTransform].rotation;
						}
					}
				}
			}

			instanitatedRagdoll.SetActive(_option);
			// The launch coroutine starts whether _option shows or hides the ragdoll.
			StartCoroutine(ApplyForce(_isPlayer, instanitatedRagdoll));
		}
	}

	private IEnumerator ApplyForce(bool _isPlayer, GameObject _ragdoll)
	{
		Vector3 forceModifier = new Vector3(5, 40, 24);

        // The rigidbody is only touched after the next physics step, once the ragdoll has been
        // activated.
        yield return new WaitForFixedUpdate();

        // Example: the push is right*5 + forward*24 in the vehicle's frame, scaled by a random 1
        // to 2, plus up*40 times another random 1 to 2, so draws of 1.5 and 1.2 give 7.5 right, 36
        // forward and 48 up.
        Vector3 forceDirection = GameMode.Instance.PlayerVehicle.CarTransform.right * forceModifier.x + GameMode.Instance.PlayerVehicle.CarTransform.forward * forceModifier.z;
        
        if (!_isPlayer) {
	       forceDirection = GameMode.Instance.EnemyVehicle.CarTransform.right * forceModifier.x + GameMode.Instance.EnemyVehicle.CarTransform.forward * forceModifier.z;
        }
        
        forceDirection *= Random.Range(1f, 2f);
        forceDirection += Vector3.up * Random.Range(1f, 2f) * forceModifier.y;
        Vector3 torqueDirection = Random.insideUnitSphere * 10;

        // The first Rigidbody found in the hierarchy is the one driven. It starts at the vehicle's
        // recorded death velocity, and the two VelocityChange calls add to that regardless of
        // mass.
        Rigidbody ragdollHipRigidbody = _ragdoll.GetComponentInChildren<Rigidbody>();
        ragdollHipRigidbody.velocity = (_isPlayer ? GameMode.Instance.PlayerVehicle : GameMode.Instance.EnemyVehicle).velocityWhenDeath;
        ragdollHipRigidbody.AddForce(forceDirection, ForceMode.VelocityChange);
        ragdollHipRigidbody.AddTorque(torqueDirection, ForceMode.VelocityChange);

        // After 0.1 seconds the whole ragdoll hierarchy moves to the "Weapon" layer.
        yield return new WaitForSeconds(0.1f);
		SetLayer(_ragdoll,"Weapon");
	}

	private void SetLayer(GameObject _target, string _layer) {

		_target.layer = LayerMask.NameToLayer(_layer);
        foreach (Transform target in _target.GetComponentsInChildren<Transform>(true)) {
            target.gameObject.layer = LayerMask.NameToLayer(_layer);
        }
	}
}
