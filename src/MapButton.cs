using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// It will setup a bit of the image sequence of the Track Map in the career mode selection scene
/// It can also show the progress of a level
/// </summary>
public class MapButton : MonoBehaviour {

	//CONSTANTS
	private const int PROGRESS_MAX_SIZE = 158;

	//EXPORTED
	[SerializeField] private DoubleSpriteButton buttonSp;
	[SerializeField] private DoubleSpriteButton arrowSp;
	[SerializeField] private UISprite progressSp;

	//PRIVATE
	private Vector3 arrowPos;
	private float mProgress;


	/// <summary>
	/// The current progress in width of the track
	/// </summary>
	public float progress{
		get{
			return mProgress;
		}set{
			// Values are clamped to 0..1, and unchanged values are skipped.
			value = Mathf.Clamp01(value);

			if (value != progress){
				if (progressSp != null){
					mProgress = value;
					
					// The sprite grows from minWidth up to 158; with minWidth 20 and progress 0.5,
					// the width is 20 + floor(138 * 0.5) = 89.
					float _width = PROGRESS_MAX_SIZE - progressSp.minWidth;
					progressSp.width = progressSp.minWidth + Mathf.FloorToInt(_width * progress);
				}else{
					Debug.LogError("Tried to setup a progress but the button " + gameObject.name + " doesn't have it!");
				}
			}
		}
	}

	/// <summary>
	/// It will store the original position of the arrow
	/// </summary>
	private void Awake(){
		// The rest position is stored so that deselecting can put the arrow back after the bobbing
		// tween.
		arrowPos = arrowSp.transform.localPosition;
	}

	/// <summary>
	/// Kills all the tweens running to avoid weird state when disabled
	/// </summary>
	private void OnDisable(){
		HOTween.Kill (arrowSp.transform);
	}



	/// <summary>
	/// It will select this button (while un-selecting the others)
	/// </summary>
	/// <param name="_isSelected">If set to <c>true</c> this button will be selected.</param>
	/// <param name="_isForced">If set to <c>true</c> it will not use any tweens.</param>
	public void SelectBtn(bool _isSelected, bool _isForced = false){
		buttonSp.SelectBtn (_isSelected, _isForced);
		arrowSp.SelectBtn (_isSelected, _isForced);

		//reset position to the original state before doing anything
		HOTween.Kill (arrowSp.transform);

		if (_isSelected) {
			// Bobs the arrow 5 units down and back forever, 0.5 seconds each way, until it is
			// killed.
			HOTween.To (arrowSp.transform, 0.5f, new TweenParms().Prop ("localPosition", arrowPos + new Vector3(0, -5, 0)).Loops (-1, LoopType.Yoyo)
			           .Ease (EaseType.EaseInExpo));
		} else {
			arrowSp.transform.localPosition = arrowPos;
		}
	}
}
