/*
 * Runs the pause menu. Open greys out the quit and reset buttons during the early tutorial, and
 * greys out reset when fuel is zero. It then loads the four switches from saved data, hides both
 * HUD sights and subscribes the button and switch handlers. Close removes those same handlers and
 * puts the sights back as they were. The handlers re-check the tutorial and fuel conditions, so a
 * greyed button also does nothing when tapped. Escape acts like the resume button.
 */
using UnityEngine;

public class PauseWindow : DRWindow {
	/// <summary>
	/// Assigned in Start, so it holds the last window that started.
	/// </summary>
	public static PauseWindow Instance;
	public UISprite resumeSp;
	public UISprite resetSp;
	public UISprite quitSp;
	public UILabel quitLbl;
	public UILabel resetLbl;
	
	/// <summary>
	/// Record whether the weapon and secondary sights were visible when Open ran, so Close restores
	/// that exact state instead of forcing them on.
	/// </summary>
	private bool normalSight;
	private bool secondarySight;
	
	[SerializeField] private UISwitch musicSwitch;
	[SerializeField] private UISwitch soundSwitch;
	[SerializeField] private UISwitch invertX;
	[SerializeField] private UISwitch invertY;
	
	protected override void Start () {
		Instance = this;
		// With the finger reticle the invert switches are hidden. The sound switch is placed from
		// the music switch's already moved y: music at y=100 moves to 70, then sound goes to 30.
		// Both new positions set world x and z to 0.
		if ( DRInput.Instance.useFingerReticle )
		{
			invertX.gameObject.SetActive( false );
			invertY.gameObject.SetActive( false );
			musicSwitch.transform.position = new Vector3( 0, musicSwitch.transform.position.y - 30, 0 );
			soundSwitch.transform.position = new Vector3( 0, musicSwitch.transform.position.y - 40, 0 );
		}
		base.Start();
	}
	
	void Update()
	{
		// Escape passes a null target through OnResumeTouch into Close.
		if ( Input.GetKeyDown( KeyCode.Escape ) )
		{
			OnResumeTouch( null );	
		}
	}
	
	public override void Open ()
	{
		// This relies on enum order, so stages up to and including shootingTutorial0 count as too
		// early. The grey is only visual, and OnQuitTouch repeats the check to block the action.
		if ( TutorialManager.Instance.activeStage <= TutorialStage.shootingTutorial0 )
		{
			quitSp.spriteName = "button_grey";
			quitSp.color = new Color32( 136, 136, 136, 255 );
			quitSp.transform.FindChild( "Exit Touch Btn" ).GetComponent<UISprite>().spriteName = "button_grey_hover";
			quitLbl.effectColor = new Color32( 107, 107, 107, 255 );
		}
		// Reset is greyed on zero fuel or early tutorial, the same condition OnResetTouch checks
		// before resetting.
		if ( Blackboard.saveGame.fuel == 0 || TutorialManager.Instance.activeStage <= TutorialStage.shootingTutorial0 )
		{
			resetSp.spriteName = "button_grey";
			resetSp.color = new Color32( 136, 136, 136, 255 );
			resetSp.transform.FindChild( "Replay Touch Btn" ).GetComponent<UISprite>().spriteName = "button_grey_hover";
			resetLbl.effectColor = new Color32( 107, 107, 107, 255 );
		}
		
		// Switch values are set before the handlers are attached below, so any change callback
		// from these assignments cannot reach OnSwitchChange.
		musicSwitch.value = SaveGame<DRSaveGame>.LoadedSaveGame.music;
		soundSwitch.value = SaveGame<DRSaveGame>.LoadedSaveGame.sound;
		
		invertX.value = Blackboard.saveGame.invertX;
		invertY.value = Blackboard.saveGame.invertY;
		
		// Capture visibility before hiding, because Close restores from these fields.
		normalSight = DRHud.Instance.weaponSight.gameObject.activeInHierarchy;
		secondarySight = DRHud.Instance.secondarySight.gameObject.activeInHierarchy;
		DRHud.Instance.weaponSight.gameObject.SetActive( false );
		DRHud.Instance.secondarySight.gameObject.SetActive( false );
		// Handlers are added on every Open and removed in Close, so each Open needs a matching
		// Close to avoid handlers running twice.
		UIEventListener.Get( resumeSp.gameObject ).onClick += OnResumeTouch;
		UIEventListener.Get( resetSp.gameObject ).onClick += OnResetTouch;
		UIEventListener.Get( quitSp.gameObject ).onClick += OnQuitTouch;
		
		musicSwitch.onSwitchChange += OnSwitchChange;
		soundSwitch.onSwitchChange += OnSwitchChange;
		invertX.onSwitchChange += OnSwitchChange;
		invertY.onSwitchChange += OnSwitchChange;
		
		base.Open();
	}
	
	public override void Close( GameObject _target )
	{
		UIEventListener.Get( resumeSp.gameObject ).onClick -= OnResumeTouch;
		UIEventListener.Get( resetSp.gameObject ).onClick -= OnResetTouch;
		UIEventListener.Get( quitSp.gameObject ).onClick -= OnQuitTouch;
		
		musicSwitch.onSwitchChange -= OnSwitchChange;
		soundSwitch.onSwitchChange -= OnSwitchChange;
		invertX.onSwitchChange -= OnSwitchChange;
		invertY.onSwitchChange -= OnSwitchChange;
		
		DRHud.Instance.weaponSight.gameObject.SetActive( normalSight );
		DRHud.Instance.secondarySight.gameObject.SetActive( secondarySight );
		
		base.Close( _target );
	}
	
	//Handlers
	private void OnResumeTouch( GameObject _target )
	{
		// Resume the game first, then close the window, which restores the sights and
		// unsubscribes.
		GameMode.Instance.ResumeGame();
		Close( _target );
	}

	private void OnResetTouch( GameObject _target )
	{
		// The window stays open here because Close is not called.
		if ( TutorialManager.Instance.activeStage > TutorialStage.shootingTutorial0 
			&& Blackboard.saveGame.fuel != 0 )
		{
			GameMode.Instance.ResetGame();
		}
	}
	
	private void OnQuitTouch( GameObject _target )
	{
		if ( TutorialManager.Instance.activeStage > TutorialStage.shootingTutorial0 )
		{
			GameMode.Instance.QuitGame();
		}
	}
	
	/// <summary>
	/// One handler serves all four switches, chosen by reference. Music and sound go through
	/// Blackboard.Instance setters. The invert flags are written straight into Blackboard.saveGame
	/// from the switch's value rather than from _isOn.
	/// </summary>
	private void OnSwitchChange( UISwitch _switch, bool _isOn )
	{
		if ( _switch == musicSwitch )
		{
			Blackboard.Instance.SetMusic( _isOn );
		}
		else if ( _switch == soundSwitch )
		{
			Blackboard.Instance.SetSound( _isOn );	
		}
		else if ( _switch == invertX )
		{
			Blackboard.saveGame.invertX = invertX.value;
		}
		else if ( _switch == invertY )
		{
			Blackboard.saveGame.invertY = invertY.value;
		}
	}
}
