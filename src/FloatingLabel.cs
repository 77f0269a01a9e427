/*
 * Animates one pooled UI label that floats over a point in the 3D scene and then switches itself
 * off. SetCameras must be called before a label with a target is shown. EnableLabel runs
 * LabelSetup, which starts the motion clock only while the object is inactive; a repeat call while
 * it is active only restores full alpha and restarts the fade clock. Update drives position, alpha
 * and scale from the elapsed fraction of animTime, and calls ResetLabel once both clocks pass it,
 * which deactivates the object for reuse.
 */
using UnityEngine;

public class FloatingLabel : MonoBehaviour {

	public UILabel myLabel;

	[HideInInspector] public Vector3 randomOffset = Vector3.zero;

	public Vector3 minRandomOffset;
	public Vector3 maxRandomOffset;
	public Vector3 targetOffset = Vector3.up;

	public AnimationCurve yOffsetCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
	public AnimationCurve xOffsetCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
	/// <summary>
	/// Both default alpha keys sit at time 1 with value 1, so the label stays fully opaque unless
	/// the curve is edited.
	/// </summary>
	public AnimationCurve alphaCurve = new AnimationCurve(new Keyframe(1, 1), new Keyframe(1, 1));
	public AnimationCurve scaleCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

	Transform target;
	float animTime;

	Camera camera3D;
	Camera uiCamera;

	float currentTime;
	float currentAlphaTime;

	float damage;
	Vector3 originalOffset;

	#region MONOBEHAVIOUR

	void Awake(){
		myLabel = GetComponent<UILabel>();
		ResetLabel();
	}

	void Update(){		
		float progress = currentTime / animTime;
		// The fade clock is reset by every repeat LabelSetup call while the motion clock is not;
		// with animTime 1 and a second hit at 0.6 s, progress is 0.6 but alphaProgress drops back
		// to 0.
		float alphaProgress = currentAlphaTime / animTime;
		transform.localPosition = CalculatePosition(progress);
		myLabel.alpha = alphaCurve.Evaluate(alphaProgress);

		float scaleProgress = scaleCurve.Evaluate(progress);
		// Scale only ever grows from the 0.1 set in LabelSetup; a falling scale curve has no
		// visible effect.
		if(transform.localScale.x < scaleProgress)
			transform.localScale = Vector3.one * scaleProgress;
		
		currentTime += Time.deltaTime;
		currentAlphaTime += Time.deltaTime;
	
		// Both clocks must pass animTime, so a fade restarted by a later hit keeps the label alive
		// past its motion time.
		if(currentTime >= animTime && currentAlphaTime >= animTime)
			ResetLabel();
	}

	#endregion

	void ResetLabel() {
		currentAlphaTime = 0;
		currentTime = 0;
		gameObject.SetActive(false);
		// Clearing originalOffset lets the next LabelSetup take a fresh offset.
		damage = 0;
		originalOffset = Vector3.zero;
	}

	Vector3 CalculatePosition(float _progress){
		// The z factor is 1, so the z parts of the offsets pass through unscaled.
		Vector3 currentCurve = new Vector3(xOffsetCurve.Evaluate(_progress), yOffsetCurve.Evaluate(_progress), 1);
		Vector3 targetOffsetCurved = Vector3.Scale(targetOffset, currentCurve);
		Vector3 randomOffsetCurved = Vector3.Scale(randomOffset, currentCurve);

		Vector3 finalPosition = Vector3.zero;

		if(target != null) {	
			//reheterodyne 3d world coords into ui world coords
			finalPosition = camera3D.WorldToViewportPoint(target.position + originalOffset);
			// The result is converted into the UI camera's local space.
			finalPosition = uiCamera.transform.InverseTransformPoint(uiCamera.ViewportToWorldPoint(finalPosition));
			finalPosition += randomOffsetCurved + targetOffsetCurved;
			finalPosition.z =0 ;
		} else {
			// With no target the label just rises 10 units over the animation, and both offsets
			// are ignored.
			finalPosition.y += _progress * 10;
		}
		return finalPosition; 
	}

	void LabelSetup(Transform _target, Vector3 _offset, float _animTime){
		if(!gameObject.activeSelf) {
			currentTime = 0;
			animTime = _animTime;
			target = _target;

			//if doesn't specify a world point, the damage indicator won't follow the object anymore		
			if(originalOffset == Vector3.zero)
				originalOffset = _offset;

			// Random.Range(0, 2) returns 0 or 1, so each axis independently takes either the max
			// or the min bound, never a value in between.
			float randX = Random.Range(0, 2) == 0 ? maxRandomOffset.x : minRandomOffset.x;
			float randY = Random.Range(0, 2) == 0 ? maxRandomOffset.y : minRandomOffset.y;
			float randZ = Random.Range(0, 2) == 0 ? maxRandomOffset.z : minRandomOffset.z;
			randomOffset = new Vector3(randX, randY, randZ);

			// Placed before activation so the first visible frame is not at a stale position.
			transform.localPosition = CalculatePosition(0);
			gameObject.SetActive(true);
			transform.localScale = Vector3.one * 0.1f;
		}
		
		myLabel.alpha = 1;
		currentAlphaTime = 0;
	}

	public void EnableLabel(string _text, Vector3 _offset, float _animTime = 1f) {
		LabelSetup(null, _offset, _animTime);
		if(myLabel.text != _text) {
			myLabel.text = "+" + _text;
		}
	}

	public void EnableLabel(string _text, float _amount, Transform _target, Vector3 _offset, Color _color, float _animTime = 1f) {
		LabelSetup(_target, _offset, _animTime);
		// Damage adds up across repeat calls until ResetLabel clears it.
		damage += _amount;
		if(myLabel.text != _text) {
			myLabel.text = _text;
		}
		myLabel.color = _color;
	}

	public void SetCameras(Camera _UICamera, Camera _3DCamera){
		uiCamera = _UICamera;
		camera3D = _3DCamera;
	}
}
