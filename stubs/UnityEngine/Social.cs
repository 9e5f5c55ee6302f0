// Stand-in for Unity's UnityEngine.Social: the platform's sign-in and achievements; Unity's own platform signs no one
// in (GooglePlayGames.PlayGamesPlatform does).
using System;

namespace UnityEngine
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
	}

	public static class Social
	{
		// Unity's own platform unless another (such as GooglePlayGames.PlayGamesPlatform) is activated.
		public static ISocialPlatform Active { get; set; } = new Local();

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Active.ReportProgress(achievementID, progress, callback);
		}

		public static void ShowAchievementsUI()
		{
			Active.ShowAchievementsUI();
		}

		class Local : ISocialPlatform, ILocalUser
		{
			public ILocalUser localUser { get { return this; } }
			public bool authenticated { get { return false; } }

			public void Authenticate(Action<bool> callback)
			{
				callback(false);
			}

			public void ReportProgress(string achievementID, double progress, Action<bool> callback)
			{
				if (callback != null)
					callback(false);
			}

			public void ShowAchievementsUI()
			{
			}
		}
	}
}
