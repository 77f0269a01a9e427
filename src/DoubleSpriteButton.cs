using UnityEngine;
using Holoville.HOTween;

public class DoubleSpriteButton : MonoBehaviour {

	//CONSTANTS
	private const float TWEEN_TIME = 0.1f;

	//ENUMS
	public enum ButtonBehaviour{
		PRESS,
		SELECT
	}

	//EXPORTED
	public UISprite touchedSp;
	public ButtonBehaviour buttonBehaviour = ButtonBehaviour.PRESS;

	//PRIVATE
	private bool isSelected;



	/// <summary>
	/// Setup the delegates
	/// </summary>
	private void Awake(){
		// A forced call hides the highlight at once, with no tween, before any input comes in.
		SelectBtn (false, true);

		UIEventListener _eventListener = UIEventListener.Get (gameObject);
		// SELECT buttons only react to clicks; PRESS buttons follow press, release and drag-out.
		if (buttonBehaviour == ButtonBehaviour.SELECT) {
			_eventListener.onClick += OnClicked;
		} else {
			_eventListener.onPress += OnPressed;
			_eventListener.onDragOut += OnDraggedOut;
		}
	}

	/// <summary>
	/// Resets the button as unselected
	/// </summary>
	private void OnDisable(){
		SelectBtn (false, true);
	}

	/// <summary>
	/// Kills all the tweens
	/// </summary>
	private void OnDestroy(){
		HOTween.Kill (touchedSp);
	}

	/// <summary>
	/// Sets the button as unselected
	/// </summary>
	/// <param name="_target"></param>
	private void OnDraggedOut(GameObject _target){
		if (buttonBehaviour != ButtonBehaviour.SELECT) SelectBtn (false);
	}

	/// <summary>
	/// Sets the selected status based on isPressed
	/// </summary>
	/// <param name="_target"></param>
	private void OnPressed(GameObject _target, bool _isPressed){
		if (buttonBehaviour != ButtonBehaviour.SELECT) SelectBtn (_isPressed);
	}

	/// <summary>
	/// Sets the button as selected
	/// </summary>
	/// <param name="_target"></param>
	private void OnClicked(GameObject _target){
		// This is only wired up in SELECT mode, where a click turns the highlight on.
		if (buttonBehaviour == ButtonBehaviour.SELECT) SelectBtn (true);
	}

	/// <summary>
	/// Enables or disables the selection scope of the button
	/// </summary>
	/// <param name="_isSelected">If set to <c>true</c> it enables</param>
	/// <param name="_isForced">If set to <c>true</c> it isn't tweening</param>
	public void SelectBtn(bool _isSelected, bool _isForced = false){
		//won't change the state unless it's forced
		if (!_isForced && _isSelected == isSelected) return;
		// Unforced calls with the current state return early so a running tween is not restarted.
		isSelected = _isSelected;

		float _targetAlpha = isSelected ? 1 : 0;

		//show it
		touchedSp.gameObject.SetActive (true);

		//tween it or force it's alpha
		HOTween.Kill (touchedSp);
		// The highlight is turned on first so a fade-in is visible; TweenComplete hides it again
		// once its alpha ends at 0.
		if (_isForced) {
			touchedSp.alpha = _targetAlpha;
			TweenComplete(); //ensure it gets disabled
		} else {
			HOTween.To (touchedSp, TWEEN_TIME, new TweenParms ()
			          .Prop ("alpha", _targetAlpha)
			          .OnComplete (TweenComplete));
		}
	}

	#region TWEEN
	private void TweenComplete(){
		//disable it when in the default state
		if (touchedSp.alpha == 0) touchedSp.gameObject.SetActive (false);
	}
	#endregion

}
