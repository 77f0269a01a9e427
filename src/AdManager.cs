using FyberPlugin;
using UnityEngine;

/// <summary>
/// The interstitial ads, through FyberManager: one is asked for when a race starts and shown when
/// the player leaves it, if the last one was shown advertTime seconds (of the active sample) ago
/// or more, counting from the start. It survives scene loads.
/// </summary>
public class AdManager : MonoBehaviour
{
	private static AdManager instance;

	private float lastShownTime;

	public static AdManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<AdManager>();
				if (instance == null)
				{
					GameObject go = new GameObject("AdManager");
					instance = go.AddComponent<AdManager>();
					DontDestroyOnLoad(go);
				}
			}
			return instance;
		}
	}

	private void Awake()
	{
		if (FindObjectOfType<FyberManager>() == null)
			gameObject.AddComponent<FyberManager>();
	}

	private void OnEnable()
	{
		FyberCallback.AdStarted += OnAdStarted;
	}

	private void OnDisable()
	{
		FyberCallback.AdStarted -= OnAdStarted;
	}

	public void CacheIntersitial()
	{
		FyberManager.Instance.InterstitialRequest();
	}

	/// <summary>
	/// Shows the interstitial asked for, if one came and the interval has passed.
	/// </summary>
	public void TryToShowCacheIntersitial()
	{
		if (Time.realtimeSinceStartup - lastShownTime >= GameInitializer.Instance.GetActiveData().advertTime)
			FyberManager.Instance.ShowInterstitial();
	}

	private void OnAdStarted(Ad _ad)
	{
		if (_ad.AdFormat == AdFormat.INTERSTITIAL)
		{
			lastShownTime = Time.realtimeSinceStartup;
			new EventTracker.ShowIntersitial();
		}
	}
}
