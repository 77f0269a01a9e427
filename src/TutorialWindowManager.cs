/*
 * Runs a tutorial popup. Setup limits the HUD camera to the UIDialog layer, anchors the panel,
 * sets the localization keys, shows the sprite for the tutorial number and records the open time
 * for tracking. Escape, once tap-to-continue is showing and the popup is not tweening, calls
 * Deactivate. That slides the popup off to the right, then Disable logs the time open and restores
 * the camera mask. Disable also hides the window, unpauses TutorialManager, restores its previous
 * time scale and, by default, moves to the next stage.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class TutorialWindowManager : MonoBehaviour {

	public UILocalize title;
	public UILocalize text;
	public GameObject background;
	public GameObject tapToContinue;
	public GameObject[] sprites;
	int index;
	DateTime timeStampWhenWindowOpened;
	
	public void Setup( string _titleKey, string _textKey, int _tutorialNumber )
	{
		GameObject.FindWithTag("HudCamera").GetComponent<Camera>().cullingMask = LayerMask.GetMask(new string[]{"UIDialog"});
		GetComponent<UIPanel>().SetAnchor( transform.parent.gameObject, -2, -2, 2, 2 );
		title.key = _titleKey;
		text.key = _textKey;
		// An out-of-range number leaves index unchanged, so Disable hides whichever sprite index
		// last pointed at, which starts at 0.
		if ( _tutorialNumber < sprites.Length && _tutorialNumber >= 0 )
		{
			sprites[_tutorialNumber].SetActive(true);
			index = _tutorialNumber;
		}
		
		timeStampWhenWindowOpened = DateTime.Now;
		
		new EventTracker.TutorialWindowOpenedTrckingInfo( _titleKey );
	}
	
	void Update()
	{
		if ( tapToContinue.activeSelf && Input.GetKeyDown( KeyCode.Escape ) && !HOTween.IsTweening( transform.FindChild("Tutorial Popup") ) )
		{
			Deactivate();
		}
	}
	
	public void Deactivate( bool _changeStageTutorial = true )
	{
		// The time-scale-independent update lets the slide run regardless of Time.timeScale, which
		// Disable restores only after the slide finishes.
		HOTween.To( transform.FindChild("Tutorial Popup"), 1, new TweenParms()
		            .Prop( "localPosition", Vector3.right * Screen.width, false )
		            .UpdateType( UpdateType.TimeScaleIndependentUpdate )
		            .OnComplete( delegate(){Disable( _changeStageTutorial ); } ) );
	}
	
	void Disable( bool _changeStageTutorial )
	{
		// Wall-clock time, so the tracked duration includes any time the game was slowed or
		// stopped.
		double seconds = (DateTime.Now - timeStampWhenWindowOpened).TotalSeconds;
		new EventTracker.TutorialWindowCloseTrckingInfo( title.key, (float)seconds );
		
		GameObject.FindWithTag("HudCamera").GetComponent<Camera>().cullingMask = LayerMask.GetMask(new string[]{"UI"});
		// Park the popup off the left edge, opposite where the slide-out left it.
		transform.FindChild("Tutorial Popup").localPosition = new Vector3( -Screen.width, 0, 0 );
		sprites[index].SetActive(false);
		gameObject.SetActive(false);
		TutorialManager.Instance.isPaused = false;
		Time.timeScale = TutorialManager.Instance.previousTimeScale;
		if ( _changeStageTutorial )
		{
			TutorialManager.Instance.NextStage();
		}
	}
}
