/*
 * Draws a horizontal bar with a full-width red zone, yellow and green zones inside it, and an
 * arrow. Setup sizes the zones as fractions of the red zone's width. Each UpdateZonesPosition call
 * moves the zones part way toward a normalized center, while UpdateArrow places the arrow
 * directly. Update colors the arrow by the zone under it. ShowCurveSliderAddScore adds to the
 * total label and plays a colored "+N" popup. All positions are local x offsets from the bar's
 * center.
 */
using UnityEngine;
using Holoville.HOTween;

public class CurveSlider : MonoBehaviour 
{
	private const float CURVE_FINGER_OFFSET = 1.75f; // to separate the finger a bit from the arrow (main finger-finger)


	/// <summary>
	/// Zone under the arrow: green takes priority over yellow, and red means anywhere else.
	/// </summary>
	public enum CurveColor { RED, YELLOW, GREEN}
	
	public UILabel totalScoreLbl;
	public UILabel addScore;
	
	public UISprite goodZoneSp;
	public UISprite normalZoneSp;
	public UISprite badZoneSp;
	public UISprite arrowSp;
	
	/// <summary>
	/// _greenZoneSize and _yellowZoneSize are fractions of badZoneSp's width; a width of 400 and a
	/// fraction of 0.25 give 100. _car is not read here.
	/// </summary>
	public void Setup(float _centerPos, float _greenZoneSize, float _yellowZoneSize, Transform _car)
	{
		this.goodZoneSp.height = this.badZoneSp.height;
		this.normalZoneSp.height = this.badZoneSp.height;
		
		this.goodZoneSp.width = (int)(this.badZoneSp.width * _greenZoneSize);
		this.normalZoneSp.width = (int)(this.badZoneSp.width * _yellowZoneSize);
		
		UpdateZonesPosition(_centerPos);
		
		// The popup stays hidden and its tweens disabled until a score is shown.
		addScore.alpha = 0f;
		EnableAddScoreTweens(false);
		
		gameObject.SetActive(true);
	}
	
	void Update()
	{
		CurveColor curColor = GetCurrentColor();
		Color arrowColor = Color.white;
		
		switch(curColor)
		{
			case CurveColor.GREEN:
				arrowColor = Color.green;
				break;
			case CurveColor.YELLOW:
				arrowColor = Color.yellow;
				break;
			case CurveColor.RED:
				arrowColor = Color.red;
				break;
		}
		
		arrowSp.color = arrowColor;
	}
	
	private void EnableAddScoreTweens(bool _enable)
	{
		addScore.GetComponent<TweenAlpha>().enabled = _enable;
		addScore.GetComponent<TweenPosition>().enabled = _enable;
	}
	
	public void ShowCurveSliderAddScore(float _score)
	{
		EnableAddScoreTweens(true);

		// The score is scaled by 10 and truncated toward zero, so 2.37 gives +23. totalScoreLbl
		// must hold integer text, or int.Parse throws.
		addScore.text = "+" + (int)(_score * 10f);
		
		int newTotalScore = int.Parse(totalScoreLbl.text) + (int)(_score * 10f);
		totalScoreLbl.text = newTotalScore.ToString();
		
		if(_score > 0)
		{
			// Pulses the total from a height of 1.3 back to its current scale, only for positive
			// scores.
			HOTween.From(totalScoreLbl.transform, 0.3f, new TweenParms().Prop("localScale", new Vector3(1f, 1.3f, 1f)).Ease(EaseType.EaseInOutCubic));
		}
		
		CurveColor curColor = GetCurrentColor();
		Color addScoreColor = Color.white;
		
		switch(curColor)
		{
			case CurveColor.GREEN:
				addScoreColor = Color.green;
				break;
			case CurveColor.YELLOW:
				addScoreColor = Color.yellow;
				break;
			case CurveColor.RED:
				addScoreColor = Color.red;
				break;
		}

		addScore.color = addScoreColor;		
		
		// Resetting before playing makes each popup start from the tweens' beginnings.
		addScore.GetComponent<TweenAlpha>().ResetToBeginning();
		addScore.GetComponent<TweenPosition>().ResetToBeginning();
		
		addScore.GetComponent<TweenAlpha>().PlayForward();
		addScore.GetComponent<TweenPosition>().PlayForward();
	}
	
	public void UpdateZonesPosition(float _centerPos)
	{
		_centerPos = Mathf.Clamp(_centerPos, -1f, 1f);
		
		// _centerPos receives an x value normalized [-1, 1]
		
		// x value from center is half the size of the bar, multiplied by the normalized x
		float normalizedCenterX = this.badZoneSp.width*_centerPos*0.5f;

		// Example: width 400 and center 0.5 give a target x of 100. For a green zone of width 100
		// the clamp is ±150, so the target stays 100.
		SetSpritePosition(goodZoneSp, normalizedCenterX, true); 
		SetSpritePosition(normalZoneSp, normalizedCenterX, true);
	}
	
	private void SetSpritePosition(UISprite _sprite, float _xPos, bool _constrain)
	{

		Vector3 newPos = _sprite.gameObject.transform.localPosition;
		
		if(_constrain)
		{
			// x value in constraints if sprite is inside badZoneSp property
			float constrainValue = ((this.badZoneSp.width - _sprite.width)*0.5f);
			// Keeps the sprite's edges inside the red zone: (400 - 100) * 0.5 = 150.
			newPos.x = Mathf.Clamp(_xPos, -constrainValue, constrainValue);
		}
		else
		{
			newPos.x = _xPos;
		}
		
		if( _sprite == goodZoneSp || _sprite == normalZoneSp ) 	// sprites that change position with less speed
		{
			// Each call covers only a deltaTime*2 fraction of the remaining distance. The zones
			// therefore trail their target and need repeated calls, such as one per frame, to
			// arrive.
			_sprite.gameObject.transform.localPosition = Vector3.Lerp(_sprite.gameObject.transform.localPosition, newPos, Time.deltaTime*2);
		}else
		{
			_sprite.gameObject.transform.localPosition = newPos;
		}
	}
	
	public void UpdateArrow(float _normalizedX)
	{
		// Input is scaled by 1.75 before clamping, so ±0.571 already reaches the bar's edge. An
		// input of 0.4 becomes 0.7, giving x = 140 on a 400-wide bar.
		_normalizedX = Mathf.Clamp(_normalizedX*CURVE_FINGER_OFFSET, -1f, 1f);
		
		// _normalizedX receives an x value normalized [-1, 1]
		
		// x value from center is half the size of the bar, multiplied by the normalized x
		float normalizedCenterX = this.badZoneSp.width*_normalizedX*0.5f;
		SetSpritePosition(arrowSp, normalizedCenterX, false);		
	}
	
	public CurveColor GetCurrentColor()
	{
		Vector3 arrowPos = arrowSp.gameObject.transform.localPosition;
		
		// Green is checked first so it wins where it overlaps yellow.
		if(IsArrowOverSprite(arrowPos.x, goodZoneSp))
		{
			return CurveColor.GREEN;
		}
		else if(IsArrowOverSprite(arrowPos.x, normalZoneSp))
		{
			return CurveColor.YELLOW;
		}
		
		// else return red sprite
		return CurveColor.RED;
	}
	
	private bool IsArrowOverSprite(float _arrowX, UISprite _sprite)
	{
		float spriteX = _sprite.gameObject.transform.localPosition.x;
		float spriteSize = _sprite.width*0.5f;
		
		// Strict comparisons, so an arrow exactly on an edge counts as outside.
		return (_arrowX < spriteX + spriteSize && _arrowX > spriteX - spriteSize);
	}
	
	public void Disable()
	{
		gameObject.SetActive(false);
	}
}
