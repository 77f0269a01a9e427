// Stand-in for NGUI's UITweener (the UI library is not here): plays once from its start to its end over
// duration seconds, after delay seconds, in scaled time or, with ignoreTimeScale, in real time; it
// disables itself at the end.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public float delay;
	public float duration = 1f;
	public bool ignoreTimeScale = true;

	private float factor;
	private bool started;
	private float startTime;

	private void Update()
	{
		float now = ignoreTimeScale ? Time.realtimeSinceStartup : Time.time;
		if (!started)
		{
			started = true;
			startTime = now + delay;
		}
		if (now < startTime)
		{
			return;
		}
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		factor = duration > 0f ? Mathf.Clamp01(factor + delta / duration) : 1f;
		Sample(factor);
		if (factor >= 1f)
		{
			enabled = false;
		}
	}

	// Back to the start, which is shown at once; the delay counts again.
	public void ResetToBeginning()
	{
		started = false;
		factor = 0f;
		Sample(0f);
	}

	public void PlayForward()
	{
		enabled = true;
	}

	protected abstract void Sample(float t);
}
