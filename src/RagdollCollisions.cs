/*
 * Plays a hit sound and a particle effect when a ragdoll collides hard, at most once per 0.4 s.
 * The ragdoll switches itself off 0.1 s after it wakes.
 */
using UnityEngine;
using System.Collections;

public class RagdollCollisions : MonoBehaviour
{
	#region Constants
	const float TIME_TO_AVOID_SOUND_REPETITION = 0.4f;
	#endregion
	
	#region Public memebers
	public AudioClip hitSound;
	public GameObject particleToSpawn;	
	#endregion
	
	#region Private memebers
	private Animator myAnimator;
	private Transform myTransform;
	private float timelAstFX;
	#endregion
	
	#region Unity Methods
	private void Awake()
	{
		myAnimator = GetComponent<Animator>();
		myTransform = GetComponent<Transform>();
		StartCoroutine(DelayedDeactivation());
	}
	
	private IEnumerator DelayedDeactivation()
	{
		yield return new WaitForSeconds(0.1f);
		myAnimator.enabled = false;
		gameObject.SetActive(false);
	}
	
	public void HasCollided(Collision _collision)
	{
		// timelAstFX starts at 0, so no effect plays in the first 0.4 s after a level loads.
		if (Time.timeSinceLevelLoad > timelAstFX + TIME_TO_AVOID_SOUND_REPETITION)
		{
			// A squared relative speed above 2 means a speed above about 1.41 units per second.
			if (_collision.relativeVelocity.sqrMagnitude > 2)
			{
				SoundManager.Instance.PlaySound(hitSound, 1, Random.Range(0.85f, 1.1f), myTransform.position, false, null);
				ParticleSystemManager.Instance.Play(particleToSpawn, _collision.contacts[0].point, _collision.contacts[0].normal, true);
				timelAstFX = Time.timeSinceLevelLoad;
			}
		}
	}
	
	public void EnableCollider()
	{
		collider.enabled = true;
	}
	#endregion
}
