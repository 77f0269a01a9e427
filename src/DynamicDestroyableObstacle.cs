/*
 * Extends DynamicObstacle with a visible break. The optional replacement object is hidden in
 * Awake. BreakObject hides the renderer, disables the colliders, reveals the replacement, and
 * plays break particles and sound at positionToSpawnParticles. A trigger entry by any collider
 * carrying a ColliderGetter breaks it directly.
 */
using UnityEngine;

public class DynamicDestroyableObstacle : DynamicObstacle {
	public Renderer rendererToHide;
	public GameObject objetToShow;
	public GameObject partriclesOnDestroy;
	public Transform positionToSpawnParticles;
	public AudioClip soundOnBreak;
	public Collider hideCollider;
	
	protected override void Awake() {
		base.Awake();
		if( objetToShow != null ) {
			objetToShow.SetActive(false);
		}
	}
	
	protected override void BreakObject() {
		base.BreakObject();
		rendererToHide.enabled = false;
		collider.enabled = false;
		if( objetToShow != null ) {
			objetToShow.SetActive(true);
		}
		ParticleSystemManager.Instance.Play(partriclesOnDestroy, positionToSpawnParticles.position, true);
		SoundManager.Instance.PlaySound(soundOnBreak, positionToSpawnParticles.position, 500, 1, 1, 1, false);

		if (hideCollider != null) {
			hideCollider.enabled = false;
		}
	}
	
	void OnTriggerEnter(Collider _collider) {
		if( _collider.GetComponent<ColliderGetter>() != null ) {
			BreakObject();
		}
	}
}
