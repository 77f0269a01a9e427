/*
 * While enabled, scales the outer circle toward 0.6 and restarts in an endless loop. Each pass
 * lasts 2 seconds times the time scale at enable, and disabling kills the tween.
 */
using UnityEngine;
using Holoville.HOTween;

public class TutorialButtonAnimation : MonoBehaviour {

	public GameObject outerCircle;
	
	void OnEnable()
	{
		HOTween.To( outerCircle.transform, 2 * Time.timeScale, new TweenParms()
		            .Prop( "localScale", new Vector3(0.6f, 0.6f, 0.6f), false )
		            .Loops(-1, LoopType.Restart) );
	}
	
	void OnDisable()
	{
		HOTween.Kill( outerCircle.transform );
	}
}
