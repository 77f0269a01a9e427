/*
 * Plays a break effect: starts the assigned or child particle system, plays the break sound, and
 * hides this object's renderer.
 */
using UnityEngine;

public class Breakable : MonoBehaviour {
    public ParticleSystem particle;
    public AudioClip breakSound;

    void Awake() {
        if (particle == null) {
            particle = GetComponentInChildren<ParticleSystem>();
        }
    }

    public void Break() {
        particle.Play();
        SoundManager.Instance.PlaySound(breakSound, false, gameObject);
        renderer.enabled = false;
    }
}
