using System;
using UnityEngine;

/// <summary>
/// Trigger volume on the track before a game-mode trigger: when the player's car enters it, the
/// race plays a transition, seen from one of the cinematic cameras, and announces the mode that
/// nextModeTrigger will set. Like the mode triggers, it is ignored during bullet time and after
/// the race has ended, and a second collider of the car entering during the transition is too.
/// </summary>
public class TransitionTrigger : MonoBehaviour
{
	[Serializable]
	public class CinematicCamera
	{
		public Transform cameraAnchor;
		// Keeps the anchor's heading instead of following the cars.
		public bool fixedRotation;
	}

	public GameModeTrigger nextModeTrigger;
	public CinematicCamera[] cinematicCameras;

	/// <summary>
	/// One of the cinematic cameras at random, or null when there is none.
	/// </summary>
	public CinematicCamera GetCinematicCamera()
	{
		if (cinematicCameras.Length == 0)
		{
			return null;
		}
		return cinematicCameras[UnityEngine.Random.Range(0, cinematicCameras.Length)];
	}

	private void OnTriggerEnter(Collider _collider)
	{
		ColliderGetter getter = _collider.GetComponent<ColliderGetter>();
		if (getter == null || !getter.root.CompareTag("Player"))
		{
			return;
		}
		FSM.FSMState state = GameMode.Instance.Fsm.GetCurrentState();
		if (state != GameMode.Instance.bulletTimeState && state != GameMode.Instance.raceEndState && state != GameMode.Instance.transitionIntroState)
		{
			GameMode.Instance.TransitionIntro(this);
		}
	}
}
