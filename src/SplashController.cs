/*
 * Plays the startup sequence: it starts game initialization, fades the first logo and background
 * to black, hides the second splash, then plays a full-screen movie. After the movie it waits for
 * initialization, behind a transition if needed, and loads either the performance scene or the
 * main menu. With the default splashTime of 1.5, the fade begins at 1.5 s and the movie starts
 * after 2 s, a 1.5 s tween delay and a 1 s tween, about 4.5 s in.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class SplashController : MonoBehaviour
{
	public UITexture torvaRia;

	public UITexture deathRaceSplash;

	public Color androidBackgroundColor;

	public float splashTime = 1.5f;

	private bool movieEnded;

	public GameObject transitionSplash;

	public string path;

	private Camera hudCamera;

	private void Awake()
	{
		base.StartCoroutine(GameInitializer.Instance.Initialize());
		Blackboard.applicationPlace = "SPLASH";
		this.hudCamera = GameObject.FindGameObjectWithTag("HudCamera").GetComponent<Camera>();
		this.hudCamera.backgroundColor = this.androidBackgroundColor;
	}

	private IEnumerator Start()
	{
		this.deathRaceSplash.alpha = 0f;
		yield return new WaitForSeconds(this.splashTime + 0.5f);
		this.SecondSplash();
		yield break;
	}

	private void Update()
	{
		if (Time.timeSinceLevelLoad >= this.splashTime)
		{
			// Each frame after splashTime, the colours move 2×deltaTime of the remaining distance
			// toward black, an exponential fade that approaches black without reaching it exactly.
			this.hudCamera.backgroundColor = Vector4.Lerp(this.hudCamera.backgroundColor, new Color(0f, 0f, 0f, 1f), Time.deltaTime * 2f);
			this.torvaRia.color = Vector4.Lerp(this.torvaRia.color, new Color(0f, 0f, 0f, 1f), Time.deltaTime * 2f);
		}
	}

	private void SecondSplash()
	{
		HOTween.To(this.deathRaceSplash, 1f, new TweenParms().Prop("alpha", 0f).Delay(this.splashTime).OnComplete(new TweenDelegate.TweenCallback(this.CallCoroutine)));
	}

	public void CallCoroutine()
	{
		base.StartCoroutine("CoroutinePlayMovie");
	}

	private IEnumerator CoroutinePlayMovie()
	{
		// The quit detail reads "MOVIE" only around the playback call.
		Blackboard.applicationQuitDetail = "MOVIE";
		Handheld.PlayFullScreenMovie(this.path, Color.black, FullScreenMovieControlMode.CancelOnInput);
		UnityEngine.Debug.Log("Movie Ended");
		Blackboard.applicationQuitDetail = string.Empty;
		yield return new WaitForEndOfFrame();
		GameObject defaultTransition = null;
		// Creates a transition only when initialization is still running; otherwise
		// defaultTransition stays null for LoadScene.
		if (!GameInitializer.Instance.initialized)
		{
			defaultTransition = (UnityEngine.Object.Instantiate(this.transitionSplash) as GameObject);
			defaultTransition.GetComponent<FadeSceneTransition>().DownloadEnter();
			while (!GameInitializer.Instance.initialized)
			{
				yield return new WaitForSeconds(0.1f);
			}
		}
		// GetInt returns 0 for a missing key, so a first run, which has no saved quality, goes to
		// the performance scene.
		if (PlayerPrefs.GetInt("isQualitySaved") == 0)
		{
			SceneLoader.LoadScene("PerformanceScene", false, defaultTransition);
		}
		else
		{
			SceneLoader.LoadScene("MainMenu", false, defaultTransition);
		}
		yield break;
	}
}
