using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// Slides this object between showPos and hidePos in local space. Setup must be called before
/// PlayAnimation.
/// </summary>
public class HOTweenPosition : MonoBehaviour {

	public Vector3 showPos;
	public Vector3 hidePos;
	public EaseType showEase;
	public EaseType hideEase;

	public float animTime;

	bool initialized;

	public void Setup(Vector3 _showPos, Vector3 _hidePos, EaseType _showEase, EaseType _hideEase, float _animTime){
		initialized = true;
		showPos = _showPos;
		hidePos = _hidePos;
		showEase = _showEase;
		hideEase = _hideEase;
		animTime = _animTime;
	}

	public void Setup(Vector3 _showPos, Vector3 _hidePos, EaseType _ease, float _animTime){
		Setup(_showPos, _hidePos, _ease, _ease, _animTime);
	}

	/// <summary>
	/// The current local position becomes the show position.
	/// </summary>
	public void Setup(Vector3 _hidePos, EaseType _showEase, EaseType _hideEase, float _animTime){
		Setup(transform.localPosition, _hidePos, _showEase, _hideEase, _animTime);
	}

	public void Setup(Vector3 _hidePos, EaseType _ease, float _animTime){
		Setup(transform.localPosition, _hidePos, _ease, _ease, _animTime);
	}

	/// <summary>
	/// Plays the animation.
	/// </summary>
	/// <param name="_show">If set to <c>true</c>, plays the going in animation, otherwise, plays the going out.</param>
	public float PlayAnimation(bool _show, bool _animate = true){
		// Killed first so a half-run tween stops before the position comparison below.
		HOTween.Kill(transform);

		if(!initialized) {
			Debug.LogError(gameObject.name + " can't play an animation because it's not initialized!");
			return 0;
		}

		//this is the animation show direction, if it's already showing, let's don't play it (but only if it's showing on the showPostion....)
		if(gameObject.activeSelf == _show && transform.localPosition == (_show? showPos : hidePos))
			return 0;

		gameObject.SetActive(true);
		// Always restarts from the opposite end, so a call during a slide makes it jump.
		transform.localPosition = _show ? hidePos : showPos;

		// With no animation the tween takes zero time. The returned duration lets callers wait.
		float usedAnimTime = _animate ? animTime : 0;
		

		if(_show) {
			HOTween.To(transform, usedAnimTime, new TweenParms().Prop("localPosition", showPos).Ease(showEase));
		} else {
			// Only hiding deactivates the object, and only once the tween completes.
			HOTween.To(transform, usedAnimTime, new TweenParms().Prop("localPosition", hidePos).Ease(hideEase).OnComplete(() => gameObject.SetActive(false)));
		}

		return usedAnimTime;
	}
}
