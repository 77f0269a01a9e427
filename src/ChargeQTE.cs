/*
 * Shows a timing prompt as a shrinking outer circle over a fixed inner circle, placed on screen
 * over a world point. Initialize stores the good, excellent, late and end times and sizes the
 * circles. Callers then feed elapsed time to Refresh, which recolors and rescales the outer
 * circle. Disable hides the prompt after a delay.
 */
using UnityEngine;

public class ChargeQTE : MonoBehaviour
{
	public UISprite innerCircle;
	public UISprite outerCircle;
	public UISprite tooLateCircle;

	public Color failColor;
	public Color goodColor;
	public Color excellentColor;
	
	public Vector3 maxScale;
	public Vector3 minScale;
	
	public AnimationCurve easing;

	public bool changeInnerColor = false;
	
	private Camera hudCamera;
	
	/// <summary>
	/// Times on the same scale as Refresh's counter; end is the time that maps to the end of the
	/// easing curve.
	/// </summary>
	private float good, excellent, late, end;
	
	void Awake()
	{
		hudCamera = GameObject.FindWithTag("HudCamera").GetComponent<Camera>();
		gameObject.SetActive(false);
	}
	
	public void Initialize(float _good, float _excellent, float _late, float _end, Vector3 _worldPosition)
	{
		gameObject.SetActive(true);
		
		this.good = _good;
		this.excellent = _excellent;
		this.late = _late;
		this.end = _end;
		
		SetPosition(_worldPosition);
		
		outerCircle.transform.localScale = maxScale;
		// The inner circle gets the size the outer circle reaches at time excellent. With minScale
		// 0.5, maxScale 1.5, a linear curve, excellent 0.8 and end 1: 1 - 0.8 = 0.2, so the scale
		// is 0.7.
		float normalizedX = 1 - easing.Evaluate(excellent / end);
		innerCircle.transform.localScale = minScale + (maxScale-minScale)*(normalizedX);

		if(tooLateCircle != null)
		{
			normalizedX = 1 - easing.Evaluate(late / end);
			tooLateCircle.transform.localScale = minScale + (maxScale-minScale)*(normalizedX);
		}
		
		SetColor(failColor);
		Refresh(0);
	}
	
	public void Refresh(float _timeCounter)
	{
		// Before good the color is left unchanged, which is failColor right after Initialize.
		if(_timeCounter >= good && _timeCounter < excellent)
		{
			SetColor(goodColor);
		}
		else if(_timeCounter >= excellent && _timeCounter < late)
		{
			SetColor(excellentColor);
		}
		else if(_timeCounter >= late)
		{
			SetColor(failColor);
		}
		float normalizedX = 1 - easing.Evaluate(_timeCounter / end);
		outerCircle.transform.localScale = minScale + (maxScale-minScale)*(normalizedX);
	}
	
	private void SetColor(Color _newColor)
	{
		outerCircle.color = _newColor;
		
		if(changeInnerColor)
			innerCircle.color = _newColor;
	}
	
	public void Disable(float _delay)
	{
		Invoke("DelayedDisable", _delay);
	}
	
	private void DelayedDisable()
	{
		gameObject.SetActive(false);
	}

	public void SetPosition( Vector3 _position )
	{
		// A zero vector keeps the current position.
		if(_position == Vector3.zero)
			return;
		
		// Maps a main-camera world point to the viewport, then to a HUD-camera world point, with z
		// flattened to 0.
		Vector3 newPos_viewPort = Camera.main.WorldToViewportPoint(_position);
		Vector3 newPos_world = hudCamera.ViewportToWorldPoint(newPos_viewPort);
		transform.position = new Vector3(newPos_world.x, newPos_world.y, 0f);
	}
	
}
