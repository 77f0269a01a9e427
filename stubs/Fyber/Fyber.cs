// Stand-in for the Fyber SDK's session start (the SDK and the network are not here): keeps the app id
// and token it is given.
namespace FyberPlugin
{
	public class Fyber
	{
		private readonly string appId;
		private string securityToken;

		private Fyber(string appId)
		{
			this.appId = appId;
		}

		public static Fyber With(string appId)
		{
			return new Fyber(appId);
		}

		public Fyber WithSecurityToken(string securityToken)
		{
			this.securityToken = securityToken;
			return this;
		}

		public Settings Start()
		{
			return new Settings();
		}
	}

	public class Settings
	{
		internal Settings()
		{
		}
	}

	public static class FyberLogger
	{
		private static bool logging;

		public static void EnableLogging(bool enable)
		{
			logging = enable;
		}
	}
}
