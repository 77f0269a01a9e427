/*
 * A sprite-based stat bar. Enabling it resets the front bar's x scale to 0. Toggle fades the label
 * and both bars in or out, with the back bar reaching only 35% of the target alpha.
 * UpdateStatValue tweens the front bar's x scale to the given value after a delay.
 */
using UnityEngine;
using Holoville.HOTween;

public class UI3DBar : MonoBehaviour {
	public SpriteRenderer frontBar;
	public SpriteRenderer backBar;
	[SerializeField] private EasyFontTextMesh statLbl = null;
	
	void OnEnable()
	{
		frontBar.transform.localScale = new Vector3( 0, frontBar.transform.localScale.y, 1 );
	}
	
	public void Toggle( bool _show, float _time )
	{
		// Killing the running tweens lets a new Toggle replace one still in progress.
		HOTween.Kill( statLbl );
		HOTween.Kill( frontBar );
		HOTween.Kill( backBar );
		float alpha = _show ? 1f : 0f;
		Color frontColor = new Color( frontBar.color.r, frontBar.color.g, frontBar.color.b, alpha );
		Color backColor =new Color( backBar.color.r, backBar.color.g, backBar.color.b, alpha * 35f/100f );
		HOTween.To( statLbl, _time, new TweenParms().Prop("Alpha", alpha) );
		HOTween.To( frontBar, _time, new TweenParms().Prop("color", frontColor) );
		HOTween.To( backBar, _time, new TweenParms().Prop("color", backColor) );
	}
	
	public void UpdateStatName( string _statName )
	{
		statLbl.Text = _statName;
	}
	
	public void UpdateStatValue( float _percent, float _time )
	{
		// Each call replaces the previous scale tween. With _time 0.5 the bar waits 0.5 s, then
		// eases to _percent, used directly as the x scale, over 1.5 s.
		HOTween.Kill( frontBar.transform );
		HOTween.To( frontBar.transform, _time * 3.0f, new TweenParms()
						.Prop( "localScale", new Vector3(_percent, frontBar.transform.localScale.y, 1) )
						.Delay( _time )
						.Ease(EaseType.EaseInOutQuad) );
	}
}
