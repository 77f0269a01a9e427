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
			EngineLoop.NextFrame(delegate
			{
				if (AdNotAvailable != null)
				{
					AdNotAvailable(format);
				}
			});
		}

		internal static void NoCurrency(VirtualCurrencyErrorResponse error)
		{
			EngineLoop.NextFrame(delegate
			{
				if (VirtualCurrencyError != null)
				{
					VirtualCurrencyError(error);
				}
			});
		}
	}
}
