// Stand-in for the Fyber SDK's session start (the SDK and the network are not here): takes the app id
// and token it is given and starts nothing.
namespace FyberPlugin
{
	public class Fyber
	{
		public static Fyber With(string appId)
		{
			return new Fyber();
		}

		public Fyber WithSecurityToken(string securityToken)
		{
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
		public static void EnableLogging(bool enable)
		{
		}
	}
}
