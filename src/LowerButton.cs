using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// This class handles the behaviour of the lower light buttons.
/// Lights return and the background back and forth on press
/// </summary>
public class LowerButton : MonoBehaviour {
	//CONSTANTS
	private const float TWEEN_TIME = 0.1f;

	/// <summary>
	/// These are sprite names in the atlas; renaming the sprites breaks this lookup.
	/// </summary>
	private const string RED_LIGHT = "light_red";
	private const string GREEN_LIGHT = "light_green";
	private const string BLUE_LIGHT = "light_blue";
	private const string WHITE_LIGHT = "light_off";

	//ENUMS
	public enum ButtonBehaviour{
		PRESS,
		SELECT
	}
	public enum LowerLight{
		RED,
		GREEN,
		WHITE,
		BLUE,
		/// <summary>
		/// NONE means "keep the current colour" in ChangeOnOffColor and falls back to the off
		/// sprite in GetLightColorStr.
		/// </summary>
		NONE
	}

	//EXPORTED
	public bool automatic;

	[SerializeField] private UISprite background;
	[SerializeField] private UISprite buttonLight;
	[SerializeField] private UITexture logoTexture;

	public ButtonBehaviour buttonBehaviour = ButtonBehaviour.PRESS;
	public LowerLight onLight = LowerLight.GREEN;
	public LowerLight offLight = LowerLight.WHITE;

	//PRIVATE
	private bool isSelected;



	/// <summary>
	/// Sets the logo texture
	/// </summary>
	/// <value>The logo tex.</value>
	public Texture logoTex{
		get{
			return logoTexture.mainTexture;
		}set{
			logoTexture.mainTexture = value;
		}
	}

	/// <summary>
	/// Starts the button
	/// </summary>
	private void Awake(){
		// Only automatic buttons set themselves up; others wait for a call to Initialize, and
		// should get only one, because each call adds the listeners again.
		if (automatic) Initialize (false, onLight, offLight);
	}

	/// <summary>
	/// On enable it will sets the post enable state
	/// </summary>
	private void OnEnable(){
		// Restores the state kept on disable, without a tween.
		if (automatic) SelectBtn (isSelected, true);
	}

	/// <summary>
	/// On disable it will clear the background effect
	/// </summary>
	private void OnDisable(){
		if (automatic) {
			//it will remember it's state when it was active at the end
			bool _isSelected = isSelected;
			SelectBtn (false, true);
			isSelected = _isSelected;
		}
	}

	/// <summary>
	/// Kills everything before destroying this object
	/// </summary>
	private void OnDestroy(){
		HOTween.Kill (background);
	}



	/// <summary>
	/// Init the state of the button
	/// </summary>
	/// <param name="_isSelected">If set to <c>true</c> selects the button (if it's not forced at the end).</param>
	/// <param name="_onLight">On light color.</param>
	/// <param name="_offLight">Off light color.</param>
	/// <param name="_logoTexture">Custom button logo.</param>
	public void Initialize(bool _isSelected, LowerLight _onLight, LowerLight _offLight, Texture2D _logoTexture = null){
		// Colours are set before the forced select so the first sprite drawn uses the new colours.
		ChangeOnOffColor (_onLight, _offLight);
		SelectBtn (_isSelected, true);

		UIEventListener _eventListener = UIEventListener.Get (gameObject);
		if (buttonBehaviour == ButtonBehaviour.SELECT) {
			_eventListener.onClick += OnClicked;
		} else {
			_eventListener.onPress += OnPressed;
			_eventListener.onDragOut += OnDraggedOut;
		}

		//Ensure that the button custom texture contains something (if not, just does not change the default logo)
		if (logoTexture != null && _logoTexture != null) {
			logoTex = _logoTexture;
		}
	}

	/// <summary>
	/// Sets the button as unselected
	/// </summary>
	/// <param name="_target"></param>
	private void OnDraggedOut(GameObject _target){
		SelectBtn (false);
	}

	/// <summary>
	/// Sets the selected status based on isPressed
	/// </summary>
	/// <param name="_target"></param>
	/// <param name="_isPressed"></param>
	private void OnPressed(GameObject _target, bool _isPressed){
		SelectBtn (_isPressed);
	}

	/// <summary>
	/// Sets the button as selected
	/// </summary>
	/// <param name="_target"></param>
	private void OnClicked(GameObject _target){
		SelectBtn (true);
	}

	/// <summary>
	/// Enables or disables the lower button
	/// </summary>
	/// <param name="_isSelected">If set to <c>true</c> it enables</param>
	/// <param name="_isForced">If set to <c>true</c> it will be forced to change the state (doesn't tween)</param>
	public void SelectBtn(bool _isSelected, bool _isForced = false){
		//don't overwrites unless it's forced
		if (!_isForced && _isSelected == isSelected) return;
		isSelected = _isSelected;

		//select button color
		buttonLight.spriteName = isSelected ? GetLightColorStr(onLight) : GetLightColorStr(offLight);

		// A selected button fades its background to half alpha, not full.
		float _targetAlpha = isSelected ? .5f : 0;

		//show the background
		background.gameObject.SetActive(true);

		//tween it or force it's alpha
		HOTween.Kill (background);
		// A forced change sets alpha at once; at 0 the background is also hidden.
		if (_isForced) {
			background.alpha = _targetAlpha;
			TweenComplete(); //ensure it gets disabled
		} else {
			HOTween.To (background, TWEEN_TIME, new TweenParms ()
			          .Prop ("alpha", _targetAlpha)
			          .OnComplete (TweenComplete));
		}
	}

	/// <summary>
	/// Changes the on off color for when the button is enabled or back to normal
	/// </summary>
	/// <param name="_onLight">On light.</param>
	/// <param name="_offLight">Off light.</param>
	public void ChangeOnOffColor(LowerLight _onLight, LowerLight _offLight){
		// Passing NONE for either light keeps that colour.
		if (_onLight != LowerLight.NONE) onLight = _onLight;
		if (_offLight != LowerLight.NONE) offLight = _offLight;

		//update the color
		buttonLight.spriteName = isSelected ? GetLightColorStr(onLight) : GetLightColorStr(offLight);
	}

	/// <summary>
	/// Gets the light sprite string matching the ENUM
	/// </summary>
	/// <returns>The light color str.</returns>
	/// <param name="_light">Light.</param>
	private string GetLightColorStr(LowerLight _light){
		switch(_light){
		case LowerLight.RED: return RED_LIGHT;
		case LowerLight.GREEN: return GREEN_LIGHT;
		case LowerLight.BLUE: return BLUE_LIGHT;
		default: return WHITE_LIGHT;
		}
	}

	#region TWEEN
	private void TweenComplete(){
		//disable it when in the default state
		if (background.alpha == 0) background.gameObject.SetActive (false);
	}
	#endregion
}
