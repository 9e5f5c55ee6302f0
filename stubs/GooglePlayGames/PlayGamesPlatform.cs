// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform, PlayGamesLocalUser, OnStateLoadedListener): the
// phone's Google account signs in when asked, unless the phone has no network (Application.internetReachability), and
// SignOut signs it out; each start of the app begins signed out. The account (its player id), its saved-game slots
// (the cloud) and its achievements' progress are kept in PlayGames.json in the player's data folder;
// ShowAchievementsUI prints the progress. Answers come at once.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace GooglePlayGames
{
	public interface OnStateLoadedListener
	{
		void OnStateLoaded(bool success, int slot, byte[] data);
		void OnStateSaved(bool success, int slot);
	}

	// What the Google account keeps, in the stand-in's file.
	class Account
	{
		public string PlayerId;
		public Dictionary<int, byte[]> Slots = new Dictionary<int, byte[]>();
		public Dictionary<string, double> Achievements = new Dictionary<string, double>();

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayGames.json"); } }

		public static Account Read()
		{
			return File.Exists(FilePath) ? JsonConvert.DeserializeObject<Account>(File.ReadAllText(FilePath)) : new Account();
		}

		public void Write()
		{
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
		}
	}

	public class PlayGamesLocalUser : ILocalUser
	{
		static bool s_SignedIn;

		static PlayGamesLocalUser()
		{
			PlayerLoop.reset += () => s_SignedIn = false;
		}

		public string id { get { return s_SignedIn ? Account.Read().PlayerId : ""; } }
		public bool authenticated { get { return s_SignedIn; } }

		public void Authenticate(Action<bool> callback)
		{
			if (!s_SignedIn && Application.internetReachability != NetworkReachability.NotReachable)
			{
				Account account = Account.Read();
				if (account.PlayerId == null)
				{
					account.PlayerId = "g" + Guid.NewGuid().ToString("N").Substring(0, 20);
					account.Write();
				}
				s_SignedIn = true;
			}
			callback(s_SignedIn);
		}

		internal static void SignOut()
		{
			s_SignedIn = false;
		}
	}

	public class PlayGamesPlatform : ISocialPlatform
	{
		readonly PlayGamesLocalUser m_LocalUser = new PlayGamesLocalUser();

		public ILocalUser localUser { get { return m_LocalUser; } }

		public bool IsAuthenticated()
		{
			return m_LocalUser.authenticated;
		}

		public string GetUserId()
		{
			return IsAuthenticated() ? m_LocalUser.id : "0";
		}

		public void SignOut()
		{
			PlayGamesLocalUser.SignOut();
		}

		// The slot's data as last saved (null when none), to the signed-in player only.
		public void LoadState(int slot, OnStateLoadedListener listener)
		{
			byte[] data = null;
			if (IsAuthenticated())
				Account.Read().Slots.TryGetValue(slot, out data);
			listener.OnStateLoaded(IsAuthenticated(), slot, data);
		}

		public void UpdateState(int slot, byte[] data, OnStateLoadedListener listener)
		{
			if (IsAuthenticated())
			{
				Account account = Account.Read();
				account.Slots[slot] = data;
				account.Write();
			}
			listener.OnStateSaved(IsAuthenticated(), slot);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (IsAuthenticated())
			{
				Account account = Account.Read();
				account.Achievements[achievementID] = progress;
				account.Write();
			}
			if (callback != null)
				callback(IsAuthenticated());
		}

		public void ShowAchievementsUI()
		{
			if (!IsAuthenticated())
				return;
			Console.WriteLine("Achievements of " + m_LocalUser.id + ":");
			foreach (KeyValuePair<string, double> achievement in Account.Read().Achievements)
				Console.WriteLine("  " + achievement.Key + " " + achievement.Value);
		}
	}
}
