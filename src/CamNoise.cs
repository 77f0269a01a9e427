/*
 * Jitters this transform's local position without end by chaining HOTween tweens, each to a random
 * point within radius noise over noiseTime seconds, with each tween's completion starting the
 * next. Disabling eases back to the origin.
 */
using Holoville.HOTween;
using UnityEngine;

public class CamNoise : MonoBehaviour
{
	private float mNoise;

	private float mNoiseTime;

	public float noise = 0.025f;

	public float noiseTime = 3f;

	public EaseType ease = EaseType.EaseInOutQuad;

	/// <summary>
	/// Must run before ResetNoise, or the stored values stay zero.
	/// </summary>
	public void Setup()
	{
		mNoise = noise;
		mNoiseTime = noiseTime;
	}

	private void OnEnable()
	{
		DoEndlessNoise();
	}

	private void OnDisable()
	{
		// Kills the running noise tween so it cannot fight the return tween.
		HOTween.Kill(base.transform);
		HOTween.To(base.transform, noiseTime, new TweenParms().Prop("localPosition", Vector3.zero).Ease(ease));
	}

	private void OnDestroy()
	{
		HOTween.Kill(base.transform);
	}

	public void SetNoise(float _noise, float _time)
	{
		noise = _noise;
		noiseTime = _time;
		HOTween.Kill(base.transform);
		DoEndlessNoise();
	}

	public void ResetNoise()
	{
		SetNoise(mNoise, mNoiseTime);
	}

	private void DoEndlessNoise()
	{
		Vector3 endVal = Random.insideUnitCircle;
		// For example, (0.6, -0.8) with noise 0.025 gives (0.015, -0.02, 0).
		endVal = new Vector3(endVal.x, endVal.y) * noise;
		HOTween.Kill(base.transform);
		HOTween.To(base.transform, noiseTime, new TweenParms().Prop("localPosition", endVal).Ease(ease)
			.OnComplete(DoEndlessNoise));
	}
}
