using System.Collections;
using UnityEngine;

/// <summary>
/// A colour laid over a camera's whole view, to fade or flash the screen. Nothing is drawn here:
/// it holds the overlay colour and moves it in unscaled time, so that fades also run while the game
/// is slowed down or paused. A new fade or colour stops the one running.
/// </summary>
public class CameraFade : MonoBehaviour
{
	private Color overlayColor;

	/// <summary>
	/// Starts with a clear overlay.
	/// </summary>
	public void Setup()
	{
		SetScreenOverlayColor(new Color(0f, 0f, 0f, 0f));
	}

	public void SetScreenOverlayColor(Color _color)
	{
		StopAllCoroutines();
		overlayColor = _color;
	}

	public void StartFade(Color _color, float _duration)
	{
		StopAllCoroutines();
		StartCoroutine(Fade(_color, _duration));
	}

	/// <summary>
	/// Fades to the colour, holds it, and fades back to the colour the overlay had before.
	/// </summary>
	public void ScreenFlash(Color _color, float _fadeInTime, float _timeOnColor, float _fadeOutTime)
	{
		StopAllCoroutines();
		StartCoroutine(Flash(_color, _fadeInTime, _timeOnColor, _fadeOutTime));
	}

	private IEnumerator Flash(Color _color, float _fadeInTime, float _timeOnColor, float _fadeOutTime)
	{
		Color previous = overlayColor;
		yield return StartCoroutine(Fade(_color, _fadeInTime));
		for (float time = 0f; time < _timeOnColor; time += Time.unscaledDeltaTime)
		{
			yield return null;
		}
		yield return StartCoroutine(Fade(previous, _fadeOutTime));
	}

	private IEnumerator Fade(Color _color, float _duration)
	{
		Color from = overlayColor;
		for (float time = 0f; time < _duration; time += Time.unscaledDeltaTime)
		{
			overlayColor = Color.Lerp(from, _color, time / _duration);
			yield return null;
		}
		overlayColor = _color;
	}
}
