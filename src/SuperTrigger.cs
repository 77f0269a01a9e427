/*
 * Fires a configurable set of actions when a collider enters this trigger. The actions toggle
 * scripts and objects, play or stop animations, particles and sounds, and call methods by name.
 * Each entry runs in its own coroutine that waits its delay and then calls TriggeIt, whose enable
 * flag picks the on or off action. allowedTag filters colliders, and once limits the whole set to
 * a single firing.
 */
using UnityEngine;
using System.Collections;

public class SuperTrigger : MonoBehaviour {
	public abstract class BaseTriggerable {
		/// <summary>
		/// Seconds waited before this entry acts. Entries run independently, so their delays do not
		/// add up.
		/// </summary>
		public float delay;
		public bool enable = true;

		public float GetDelay() {
			return delay;
		}

		public abstract void TriggeIt();
	}

	[System.Serializable]
	public class MonoBehaviourTrigger : BaseTriggerable {
		public MonoBehaviour script;

		public override void TriggeIt ()
		{
			if(enable) {
				script.enabled = true;
			} else {
				script.enabled = false;
			}
		}
	}

	[System.Serializable]
	public class GameObjectTrigger : BaseTriggerable {
		public GameObject gameObject;

		public override void TriggeIt ()
		{
			if(enable) {
				gameObject.SetActive(true);
			} else {
				gameObject.SetActive(false);
			}
		}
	}

	[System.Serializable]
	public class AnimationTrigger : BaseTriggerable {
		public Animation animation;

		public override void TriggeIt ()
		{
			if(enable) {
				animation.Play();
			} else {
				animation.Stop();
			}
		}
	}

	[System.Serializable]
	public class ParticleTrigger : BaseTriggerable {
		public ParticleSystem particleSystem;

		public override void TriggeIt ()
		{
			if(enable) {
				// The object is activated first so Play runs on an active system; stopping
				// deactivates it.
				particleSystem.gameObject.SetActive(true);
				particleSystem.Play();
			} else {
				particleSystem.gameObject.SetActive(false);
				particleSystem.Stop();
			}
		}
	}

	[System.Serializable]
	public class Sound3DTrigger : BaseTriggerable {
		public AudioSource audioSource;

		public override void TriggeIt ()
		{
			if(enable) {
				SoundManager.Instance.PlaySound(audioSource.clip, audioSource, null);
			} else {
				audioSource.Stop();
			}
		}
	}

	[System.Serializable]
	public class Sound2DTrigger : BaseTriggerable {
		public AudioClip audioClip;

		public override void TriggeIt ()
		{
			if(enable) {
				SoundManager.Instance.PlaySound(audioClip);
			} else {
				Debug.LogError("An SoundManager Stop(AudioCLip) method must be created");
			}
		}
	}

	[System.Serializable]
	public class MethodTrigger : BaseTriggerable {
		public string methodName;
		public MonoBehaviour target;

		public override void TriggeIt ()
		{
			if(enable) {
				// Invoke looks the method up by name on target, so renaming that method breaks
				// this entry without a compile error.
				target.Invoke(methodName, 0);
			} else {
				Debug.LogError("An SoundManager Stop(AudioCLip) method must be created");
			}
		}
	}

	//exposed
	public MonoBehaviourTrigger[] monobehaviours;
	public GameObjectTrigger[] objectsToActivate;
	public AnimationTrigger[] animationsToPlay;
	public ParticleTrigger[] particlesToEmit;
	public Sound3DTrigger[] sounds3DToPlay;
	public Sound2DTrigger[] sounds2DToPlay;
	public MethodTrigger[] methodsToCall;
	public string allowedTag;
	public bool once = true;

	//private
	private bool triggered;
	
	private void OnTriggerEnter(Collider _collider) {
		// An empty allowedTag accepts any collider; otherwise only colliders whose object carries
		// that tag pass.
		if(string.IsNullOrEmpty(allowedTag) || _collider.gameObject.CompareTag(allowedTag)) {
			if(!triggered) {
				if(once) {
					// The flag is set before the coroutines start, so entering again while delays
					// are pending does not fire a second set.
					triggered = true;
				}

				foreach(MonoBehaviourTrigger mono in monobehaviours) {
					StartCoroutine(TriggeIt(mono));
				}

				foreach(GameObjectTrigger actObj in objectsToActivate) {
					StartCoroutine(TriggeIt(actObj));
				}

				foreach(AnimationTrigger anim in animationsToPlay) {
					StartCoroutine(TriggeIt(anim));
				}

				foreach(ParticleTrigger particle in particlesToEmit) {
					StartCoroutine(TriggeIt(particle));
				}

				foreach(Sound3DTrigger sound in sounds3DToPlay) {
					StartCoroutine(TriggeIt(sound));
				}

				foreach(Sound2DTrigger sound in sounds2DToPlay) {
					StartCoroutine(TriggeIt(sound));
				}

				foreach(MethodTrigger method in methodsToCall) {
					StartCoroutine(TriggeIt(method));
				}
			}
		}
	}

	private IEnumerator TriggeIt(BaseTriggerable _triggerable) {
		// These coroutines run on this component, so deactivating its GameObject cancels any
		// entries still waiting.
		yield return new WaitForSeconds(_triggerable.GetDelay());
		_triggerable.TriggeIt();
	}
}
