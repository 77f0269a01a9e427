// Stand-in for the Fyber SDK's requesters: every ad request is answered with AdNotAvailable for its
// format, and every currency request with VirtualCurrencyError, as without a network.
namespace FyberPlugin
{
	public class OfferWallRequester
	{
		public static OfferWallRequester Create()
		{
			return new OfferWallRequester();
		}

		public void Request()
		{
			FyberCallback.NoAd(AdFormat.OFFER_WALL);
		}
	}

	public class RewardedVideoRequester
	{
		public static RewardedVideoRequester Create()
		{
			return new RewardedVideoRequester();
		}

		// Asked for the reward after a video ends, which never happens here.
		public RewardedVideoRequester WithVirtualCurrencyRequester(VirtualCurrencyRequester requester)
		{
			return this;
		}

		public void Request()
		{
			FyberCallback.NoAd(AdFormat.REWARDED_VIDEO);
		}
	}

	public class InterstitialRequester
	{
		public static InterstitialRequester Create()
		{
			return new InterstitialRequester();
		}

		public void Request()
		{
			FyberCallback.NoAd(AdFormat.INTERSTITIAL);
		}
	}

	public class VirtualCurrencyRequester
	{
		public static VirtualCurrencyRequester Create()
		{
			return new VirtualCurrencyRequester();
		}

		public void Request()
		{
			FyberCallback.NoCurrency(new VirtualCurrencyErrorResponse("ERROR_NETWORK", "NO_NETWORK", "No network"));
		}
	}

	public class VirtualCurrencyResponse
	{
		public double DeltaOfCoins { get; private set; }
		public string LatestTransactionId { get; private set; }
		public string CurrencyId { get; private set; }
		public string CurrencyName { get; private set; }

		private VirtualCurrencyResponse()
		{
		}
	}

	public class VirtualCurrencyErrorResponse
	{
		public string Type { get; private set; }
		public string Code { get; private set; }
		public string Message { get; private set; }

		internal VirtualCurrencyErrorResponse(string type, string code, string message)
		{
			Type = type;
			Code = code;
			Message = message;
		}
	}
}
