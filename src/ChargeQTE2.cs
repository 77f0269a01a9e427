/*
 * Shows a timing prompt as two circles sliding together horizontally, colored by timing window.
 * Awake records the circles' resting positions and the object's scale. Initialize sets the
 * windows, places the prompt over a world point and can mirror it. Refresh then moves and recolors
 * the circles from the elapsed time.
 */
using UnityEngine;

public class ChargeQTE2 : MonoBehaviour
{
	public UISprite leftCircle;
	public UISprite rightCircle;
	
	public Color failColor;
	public Color goodColor;
	public Color excellentColor;
	
	public AnimationCurve easing;
	
	private Camera hudCamera;
	private float good, excellent, late;
	
	private Vector3 leftOriginalPosition;
	private Vector3 rightOriginalPosition;
	private Vector3 originalLocalScale;
	
	void Awake()
	{
		hudCamera = GameObject.FindWithTag("HudCamera").GetComponent<Camera>();
		leftOriginalPosition = leftCircle.transform.localPosition;
		rightOriginalPosition = rightCircle.transform.localPosition;
		// Kept so that each Initialize scales from the original, and _side values do not compound.
		originalLocalScale = transform.localScale;
		

		
		gameObject.SetActive(false);
	}
	
	public void Initialize(float _good, float _excellent, float _late, Vector3 _worldPosition, float _side)
	{
		gameObject.SetActive(true);
		
		this.good = _good;
		this.excellent = _excellent;
		this.late = _late;
	
		SetPosition(_worldPosition);
		
		SetColor(failColor);
		Refresh(0);
		
		
		// _side multiplies only the x scale: -1 mirrors the prompt and 1 leaves it as is.
		transform.localScale = Vector3.Scale(originalLocalScale, new Vector3( _side, 1f, 1f));

	}
	
	public void Refresh(float _timeCounter)
	{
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
		// Time is normalized to excellent. With a curve mapping 0 to 0 and 1 to 1, the circles
		// start 90 units out on each side and reach their resting places at time excellent.
		// Halfway there, with linear easing, the offset is 45.
		float normalizedX = _timeCounter / excellent;
		normalizedX = easing.Evaluate(normalizedX);
		
		leftCircle.transform.localPosition = leftOriginalPosition + (1 - normalizedX)*Vector3.left*90;
		
		rightCircle.transform.localPosition = rightOriginalPosition + ( 1 - normalizedX)*Vector3.right*90;

	}
	
	private void SetColor(Color _newColor)
	{
		rightCircle.color = _newColor;
		leftCircle.color = _newColor;
	}
	
	public void SetPosition( Vector3 _position )
	{
		Vector3 newPos_viewPort = Camera.main.WorldToViewportPoint(_position);
		Vector3 newPos_world = hudCamera.ViewportToWorldPoint(newPos_viewPort);
		transform.position = new Vector3(newPos_world.x, newPos_world.y, 0f);
	}
	
	public void Disable()
	{
		// Fixed 0.2 s delay before deactivation.
		Invoke("DelayedDisable", 0.2f);
	}
	
	private void DelayedDisable()
	{
		gameObject.SetActive(false);
	}
	
}
