// Stand-in for the Fyber SDK's ads and their outcomes. No ad is ever available here, so none of these
// is ever made; they are the types the callers hold.
namespace FyberPlugin
{
	public enum AdFormat
	{
		REWARDED_VIDEO,
		INTERSTITIAL,
		OFFER_WALL
	}

	public class Ad
	{
		public AdFormat AdFormat { get; private set; }

		private Ad()
		{
		}

		// Nothing is shown here.
		public void Start()
		{
		}
	}

	public class AdResult
	{
		public AdFormat AdFormat { get; private set; }
		public string Status { get; private set; }
		public string Message { get; private set; }

		private AdResult()
		{
		}
	}
}
