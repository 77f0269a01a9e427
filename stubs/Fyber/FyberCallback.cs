// Stand-in for the Fyber SDK's FyberCallback: the SDK's events. No ad is ever available and no
// currency is ever paid out, so only AdNotAvailable and VirtualCurrencyError are raised, on the frame
// after the request, as the SDK's answers arrive.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FyberPlugin
{
	public static class FyberCallback
	{
		public static event Action<Ad> AdAvailable;
		public static event Action<AdFormat> AdNotAvailable;
		public static event Action<string> RequestFail;
		public static event Action<Ad> AdStarted;
		public static event Action<AdResult> AdFinished;
		public static event Action<string> NativeError;
		public static event Action<VirtualCurrencyResponse> VirtualCurrencySuccess;
		public static event Action<VirtualCurrencyErrorResponse> VirtualCurrencyError;

		internal static void NoAd(AdFormat format)
		{
			FyberCallbacks.Post(delegate
			{
				if (AdNotAvailable != null)
				{
					AdNotAvailable(format);
				}
			});
		}

		internal static void NoCurrency(VirtualCurrencyErrorResponse error)
		{
			FyberCallbacks.Post(delegate
			{
				if (VirtualCurrencyError != null)
				{
					VirtualCurrencyError(error);
				}
			});
		}
	}

	// The object the SDK's answers come through: runs them on the next frame.
	internal class FyberCallbacks : MonoBehaviour
	{
		private static FyberCallbacks instance;

		private readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();

		internal static void Post(Action answer)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("FyberCallbacks");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<FyberCallbacks>();
			}
			instance.pending.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
		}

		private void Update()
		{
			int frame = Time.frameCount;
			List<KeyValuePair<int, Action>> due = pending.FindAll(p => p.Key < frame);
			pending.RemoveAll(p => p.Key < frame);
			foreach (KeyValuePair<int, Action> p in due)
			{
				p.Value();
			}
		}
	}
}
