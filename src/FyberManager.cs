/*
 * Wraps the Fyber SDK in a persistent singleton that requests and shows rewarded videos,
 * interstitials and offer walls. Awake starts the SDK, and OnEnable and OnDisable add and remove
 * handlers on FyberCallback's static events. A request only asks the SDK; AdAvailable stores the
 * ad in a per-format field, and a Show method starts and clears it. For rewarded videos,
 * LoadVideoReward queues caller callbacks and requests, the arriving ad plays at once, and the
 * finish, abort or failure handler runs the matching callback and then drops every subscription.
 */
using UnityEngine;
using System.Collections;
using FyberPlugin;
using System;
using System.Collections.Generic;


public class FyberManager : MonoBehaviour {

	#region Campos

	[SerializeField]
	string androidAppID;

	[SerializeField]
	string androidSecurityToken;

	[SerializeField]
	string IOSAppID;

	[SerializeField]
	string IOSSecurityToken;

	public delegate void VideoEvent();
	/// <summary>
	/// Callbacks from every LoadVideoReward call since the last clear accumulate and fire together,
	/// and both events are set to null after any rewarded-video result or request failure.
	/// </summary>
	public event VideoEvent onVideoFinish;
	public event VideoEvent onVideoFail;

	/// <summary>
	/// Holds the latest available ad of each format until it is started or reported unavailable;
	/// null means nothing is ready.
	/// </summary>
	Ad videoAd;
	Ad interstitialAd;
	Ad ofwAd;

	Settings settings;

	static FyberManager instance = null;

	List<EventHandler> listEventHandler;
	#endregion

	#region Propiedades
	public static FyberManager Instance {
		get {
			if (instance == null) {
				// AddComponent runs Awake immediately, so Awake assigns instance before this
				// assignment stores the same object.
				instance = new GameObject ("FyberManager").AddComponent<FyberManager> ();
				DontDestroyOnLoad (instance.gameObject);
			}
			return instance;
		}
	}
	#endregion

	#region Metodos Unity

	void Awake ()
	{
		// A scene-placed FyberManager also overwrites the static reference when it wakes, so the
		// last one to wake becomes Instance.
		instance = this;
		string test = string.Empty;
		string pruebaToken = string.Empty;

		test = androidAppID;
		pruebaToken = androidSecurityToken;

		settings = Fyber.With (test)
			.WithSecurityToken (pruebaToken)
			.Start ();
		
		FyberLogger.EnableLogging (true);

		DontDestroyOnLoad (this);
	}

	#region Suscripciones a Eventos
	void OnEnable ()
	{
		FyberCallback.AdAvailable += OnAdAvailable;
		FyberCallback.AdNotAvailable += OnAdNotAvailable;
		FyberCallback.RequestFail += OnRequestFail;
		// OnRequestFail is generic, so each of these four subscriptions binds it to that event's
		// argument type. Because it is added after OnAdNotAvailable, a missing ad first clears its
		// field and then fires the failure callbacks.
		FyberCallback.AdNotAvailable += OnRequestFail;
		FyberCallback.NativeError += OnRequestFail;
		FyberCallback.VirtualCurrencyError += OnRequestFail;
		FyberCallback.AdStarted += OnAdStarted;
		FyberCallback.AdFinished += OnAdFinished;
		FyberCallback.VirtualCurrencySuccess += OnCurrencyResponse;
		FyberCallback.VirtualCurrencyError += OnCurrencyErrorResponse;
		FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;
	}

	/// <summary>
	/// Removes exactly the pairs added in OnEnable, so a disabled manager receives no SDK events.
	/// </summary>
	void OnDisable ()
	{
		FyberCallback.AdAvailable -= OnAdAvailable;
		FyberCallback.AdNotAvailable -= OnAdNotAvailable;
		FyberCallback.RequestFail -= OnRequestFail;
		FyberCallback.AdNotAvailable -= OnRequestFail;
		FyberCallback.NativeError -= OnRequestFail;
		FyberCallback.VirtualCurrencyError -= OnRequestFail;
		FyberCallback.AdStarted -= OnAdStarted;
		FyberCallback.AdFinished -= OnAdFinished;
		FyberCallback.VirtualCurrencySuccess -= OnCurrencyResponse;
		FyberCallback.VirtualCurrencyError -= OnCurrencyErrorResponse;
		FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
	}

	#endregion
	#endregion

	#region Metodos
	#region Metodos publicos

	#region API
	public void OfferWallRequest ()
	{
		OfferWallRequester.Create ()
			.Request ();
	}

	public void LoadVideoReward (Action videoFinished, Action videoFail)
	{

		onVideoFinish += () => {
			videoFinished ();
		};

		onVideoFail += () => {
			videoFail ();
		};

		RewardedVideoRequest ();
	}

	void ClearAllSubscriptions ()
	{
		onVideoFinish = null;
		onVideoFail = null;
	}

	void RewardedVideoRequest ()
	{
		RewardedVideoRequester.Create ()
			.Request ();
	}

	/// <summary>
	/// Attaches a VirtualCurrencyRequester to the request but registers no result callbacks, unlike
	/// LoadVideoReward.
	/// </summary>
	public void RewardedVideoRequest (VirtualCurrencyRequester virtualCurrencyRequester)
	{
		RewardedVideoRequester.Create ()
			.WithVirtualCurrencyRequester (virtualCurrencyRequester)
			.Request ();
	}

	public void InterstitialRequest ()
	{
		InterstitialRequester.Create ()
			.Request ();
	}

	public void VirtualCurrencyRequest ()
	{
		VirtualCurrencyRequester.Create ()
			.Request ();
	}

	public void ShowOfferWall ()
	{
		if (ofwAd != null) {
			ofwAd.Start ();
			ofwAd = null;
		}
	}

	/// <summary>
	/// Starting consumes the stored ad, so a second call without a new AdAvailable logs an error
	/// instead of replaying it.
	/// </summary>
	public void ShowVideo ()
	{
		if (videoAd != null) {
			videoAd.Start ();
			videoAd = null;
		} else
			Debug.LogError ("Null Reference, no hay video que valga...");


	}

	public void ShowInterstitial ()
	{
		if (interstitialAd != null) {
			interstitialAd.Start ();
			interstitialAd = null;
		}
	}
	#endregion

	#region Event Receivers
	void OnAdAvailable (Ad ad)
	{
		switch (ad.AdFormat) {
		case AdFormat.REWARDED_VIDEO:

			videoAd = ad;
			// Rewarded videos play as soon as they arrive, so callers of LoadVideoReward never
			// need to call ShowVideo.
			ShowVideo ();

			break;
		case AdFormat.INTERSTITIAL:
			interstitialAd = ad;
			break;
		case AdFormat.OFFER_WALL:
			ofwAd = ad;
			break;
		}
	}

	void OnAdNotAvailable (AdFormat adFormat)
	{

		switch (adFormat) {
		case AdFormat.OFFER_WALL:
			ofwAd = null;
			break;
		case AdFormat.REWARDED_VIDEO:
			videoAd = null;
			break;
		case AdFormat.INTERSTITIAL:
			interstitialAd = null;
			break;
		}
	}

	/// <summary>
	/// The error value is ignored; any failure runs every queued fail callback and then clears both
	/// events.
	/// </summary>
	void OnRequestFail<T> (T error)
	{
		Debug.Log ("OnRequestError: ");
		if (onVideoFail != null)
			onVideoFail ();
		ClearAllSubscriptions ();
	}

	/// <summary>
	/// Clears the stored ad of the started format, as the Show methods already do.
	/// </summary>
	void OnAdStarted (Ad ad)
	{

		switch (ad.AdFormat) {
		case AdFormat.OFFER_WALL:
			ofwAd = null;
			break;
		case AdFormat.REWARDED_VIDEO:
			videoAd = null;
			break;
		case AdFormat.INTERSTITIAL:
			interstitialAd = null;
			break;
		}
	}

	IEnumerator OnAdFinishedInEditor ()
	{

		yield return new WaitForSeconds (3f);

		onVideoFinish ();
		ClearAllSubscriptions ();
	}

	void OnAdFinished (AdResult result)
	{

		Debug.Log ("OnAdFinished. Ad " + result.AdFormat + " finished with status: " + result.Status + " and message: " + result.Message);

		switch (result.AdFormat) {
		case AdFormat.OFFER_WALL:
			Debug.Log ("Ofw closed with result: " + result.Status + "and message: " + result.Message);
			break;
		case AdFormat.REWARDED_VIDEO:
			Debug.Log ("video closed with result: " + result.Status + "and message: " + result.Message);
			// Only these two messages invoke a callback; any other rewarded-video message fires
			// neither.
			if (result.Message == "CLOSE_FINISHED") {

				if (onVideoFinish != null)
					onVideoFinish ();
			} else if (result.Message == "CLOSE_ABORTED") {
				if (onVideoFail != null)
					onVideoFail ();
			}
			// Runs for every rewarded-video result, so callbacks are dropped even when neither
			// fired.
			ClearAllSubscriptions ();
			break;
		case AdFormat.INTERSTITIAL:
			Debug.Log ("interstitial closed with result: " + result.Status + "and message: " + result.Message);
			break;
		}

	}

	/// <summary>
	/// Currency success and error responses are only logged; nothing else changes here.
	/// </summary>
	public void OnCurrencyResponse (VirtualCurrencyResponse response)
	{
		Debug.Log ("Delta of coins: " + response.DeltaOfCoins.ToString () +
			". Transaction ID: " + response.LatestTransactionId + ".\n" +
			"Curreny ID: " + response.CurrencyId +
			". Currency Name: " + response.CurrencyName);
	}

	public void OnCurrencyErrorResponse (VirtualCurrencyErrorResponse vcsError)
	{
		Debug.Log (string.Format ("Delta of coins request failed.\n" +
			"Error Type: {0}\n" +
			"Error Code: {1}\n" +
			"Error Message: {2}",
			vcsError.Type,
			vcsError.Code,
			vcsError.Message));
	}

	public void OnNativeExceptionReceivedFromSDK (string message)
	{
		Debug.LogError (message);
	}
	#endregion
	#endregion



	#endregion
}
