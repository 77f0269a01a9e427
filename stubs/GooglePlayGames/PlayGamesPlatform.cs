// Stand-in for Google Play Games' PlayGamesPlatform (the service is not here): never signed in, so
// every report fails and no board is shown.
using System;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

		private PlayGamesPlatform()
		{
		}

		public static PlayGamesPlatform Instance
		{
			get { return instance; }
		}

		public void IncrementAchievement(string achievementId, int steps, Action<bool> callback)
		{
			if (callback != null)
			{
				callback(false);
			}
		}

		public void ShowLeaderboardUI(string leaderboardId)
		{
		}
	}
}
