/*
 * Shows a banner made of a localized label between two side pieces, sliding them in with HOTween
 * and sliding them out on Hide. Awake stores the resting positions and hides the object, and
 * OnFinished restores those positions once the hide tweens end.
 */
using UnityEngine;
using Holoville.HOTween;

public class GameModeLabel : MonoBehaviour {

	public UILocalize label;
	public Transform left;
	public Transform right;

	Vector3 leftPosition;
	Vector3 rightPosition;
	Vector3 labelPosition;

	void Awake(){
		gameObject.SetActive(false);
		leftPosition = left.localPosition;
		rightPosition = right.localPosition;
		labelPosition = label.transform.localPosition;
	}

	public void Show(string _gameModeKey, float _time, float _delay) {
		//if it's already showing, don't do anything.
		if(gameObject.activeSelf)
			return;

		label.key = _gameModeKey;
		gameObject.SetActive(true);

		// From with relative offsets starts each piece displaced and tweens it back to its resting
		// spot; the label starts 150 above, 0.15 s later.
		HOTween.From(left, 0.45f, new TweenParms().Prop("localPosition", Vector3.left * 600, true).Delay(_delay));
		HOTween.From(label.transform, 0.45f, new TweenParms().Prop("localPosition", Vector3.up * 150, true).Ease(EaseType.EaseOutBack).Delay(0.15f + _delay));
		HOTween.From(right, 0.45f, new TweenParms().Prop("localPosition", Vector3.right * 600, true).Delay(_delay));

	}

	public void Hide(float _delay){
		HOTween.To(left, 0.45f, new TweenParms().Prop("localPosition", Vector3.left * 600, true));
		// Only the label tween has a completion callback; its 0.15 s delay makes it the last of
		// the three to finish.
		HOTween.To(label.transform, 0.45f, new TweenParms().Prop("localPosition", Vector3.up * 150, true).Ease(EaseType.EaseOutBack).Delay(0.15f).OnComplete(OnFinished));
		HOTween.To(right, 0.45f, new TweenParms().Prop("localPosition", Vector3.right * 600, true));
	}

	void OnFinished() {
		gameObject.SetActive(false);
		// Resting positions are restored because the hide tweens left the pieces offset.
		left.localPosition = leftPosition;
		right.localPosition = rightPosition;
		label.transform.localPosition = labelPosition;
	}
}
