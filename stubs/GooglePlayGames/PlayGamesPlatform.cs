// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform, PlayGamesLocalUser): no one is signed in;
// signing in fails and nothing reaches a network.
using System;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : ILocalUser
	{
		public string id { get { return ""; } }
		public bool authenticated { get { return false; } }

		public void Authenticate(Action<bool> callback)
		{
			callback(false);
		}
	}

	public class PlayGamesPlatform : ISocialPlatform
	{
		readonly PlayGamesLocalUser m_LocalUser = new PlayGamesLocalUser();

		public ILocalUser localUser { get { return m_LocalUser; } }

		public bool IsAuthenticated()
		{
			return false;
		}

		public string GetUserId()
		{
			return "0";
		}

		public void SignOut()
		{
		}

		public void ShowAchievementsUI()
		{
		}
	}
}
