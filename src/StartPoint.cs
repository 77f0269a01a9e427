/*
 * Marks a race start. On Awake it sets its own height to zero and drops the player and enemy spawn
 * transforms onto the surface below them. InitializeTriggers initializes the listed cull zones
 * and, when both mode-change triggers are set, swaps which one is active for 30 seconds before
 * swapping back. DisableStartPoint turns off the enable trigger and then the whole object.
 */
using UnityEngine;
using System.Collections;

public class StartPoint : MonoBehaviour 
{	
	private const float	SPAWN_Y_OFFSET = 0.1f;	// used to avoid spawning vehicles in the ground

	public Transform 	playerPosition;
	public Transform 	enemyPosition;
	public Circuit		accelerationTrack;

	public GameObject	changeModeTriggerToEnable;
	public GameObject	changeModeTriggerToDisable;
	public CullTrigger[] zonesToEnable;

	private void Awake() 
	{
		transform.position = new Vector3(transform.position.x, 0, transform.position.z);

		ConfigureVehicleRespawnPoint(playerPosition);
		ConfigureVehicleRespawnPoint(enemyPosition);

		if (accelerationTrack == null)
		{
			Debug.LogError("StartPoint needs an accelerationTrack set in order to work", this);
		}
	}

	private void ConfigureVehicleRespawnPoint(Transform _transform)
	{
		// The ray starts 10000 units above the spawn point so it finds the topmost surface beneath
		// it; with no hit, the transform stays where it is.
		Ray ray = new Ray (_transform.position + Vector3.up * 10000, Vector3.down);
		RaycastHit hit = new RaycastHit();
		if(Physics.Raycast(ray, out hit))
		{
			_transform.position = hit.point + Vector3.up * SPAWN_Y_OFFSET;
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position + Vector3.up * 8, "RacingFlag.png");

		Gizmos.color = new Color(0.0f, 1.0f, 0.0f, 0.4f);

		// Each cube is drawn in the local space of its transform, so it follows that object's
		// position and rotation.
		Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
		Gizmos.DrawWireCube(Vector3.zero, new Vector3(15f, 0.3f, 15f));
		Gizmos.DrawWireCube(Vector3.forward * 10, new Vector3(15f, 0.3f, 3f));

		if(playerPosition != null)
		{
			Gizmos.color = new Color(1.0f, 0.0f, 0.0f, 0.4f);
			Gizmos.matrix = Matrix4x4.TRS(playerPosition.position, playerPosition.rotation, Vector3.one);
			Gizmos.DrawWireCube(Vector3.zero, new Vector3(3f, 0.8f, 8f));
		}

		if(enemyPosition != null)
		{
			Gizmos.color = new Color(1.0f, 0.0f, 0.0f, 0.4f);
			Gizmos.matrix = Matrix4x4.TRS(enemyPosition.position, enemyPosition.rotation, Vector3.one);
			Gizmos.DrawWireCube(Vector3.zero, new Vector3(3f, 0.8f, 8f));
		}
	}

	public void InitializeTriggers()
	{
		StartCoroutine (ToggleTriggers ());
	}

	public void DisableStartPoint()
	{
		if(changeModeTriggerToEnable != null)
		{
			changeModeTriggerToEnable.SetActive(false);
		}
		gameObject.SetActive(false);
	}

	private IEnumerator ToggleTriggers()
	{
		// zonesToEnable must be assigned, since its Length is read here.
		for(int i = 0; i < zonesToEnable.Length; ++i)
		{
			zonesToEnable[i].Initialize();
		}

		if(changeModeTriggerToEnable != null && changeModeTriggerToDisable != null)
		{
			changeModeTriggerToEnable.SetActive(true);
			changeModeTriggerToDisable.SetActive(false);

			// The enable trigger stays on for 30 seconds of scaled game time before the pair is
			// swapped back.
			yield return new WaitForSeconds(30);

			changeModeTriggerToEnable.SetActive(false);
			changeModeTriggerToDisable.SetActive(true);

		}

		yield return null;
	}
}
