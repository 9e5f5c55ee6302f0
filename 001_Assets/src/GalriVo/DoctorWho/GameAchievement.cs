using System;
using System.Collections.Generic;
using GooglePlayGames;
using JsonFx.Json;
using UnityEngine;

namespace GalriVo.DoctorWho
{
	// The maker's wrapper of the platform's achievements (Google Play Games on Android). The player's progress is
	// counted here and kept in PlayerPrefs (Save); it goes to the platform when the player is signed in
	// (SyncAchievementServer, at each start and each Save). The reports that take a level's ReportAchievementData are
	// in GameAchievement.Level.cs.
	public static partial class GameAchievement
	{
		const string PrefsKey = "DWACHIEVEMENT";
		const string Combos = "Combos";
		const string Matches = "Matches";
		const string CompleteSeason = "CompleteSeason_";

		/// <summary>
		/// Read from PlayerPrefs on first use through Progress. The keys are the ids handed to
		/// Social.ReportProgress.
		/// </summary>
		static Dictionary<string, int> s_Progress;

		static GameAchievement()
		{
			// PlayGamesPlatform.Activate(): on Android, Google Play Games is the platform behind Social.
			if (Application.platform == RuntimePlatform.Android && !(Social.Active is PlayGamesPlatform))
			{
				Social.Active = new PlayGamesPlatform();
			}
		}

		static Dictionary<string, int> Progress
		{
			get
			{
				if (s_Progress == null)
				{
					s_Progress = PlayerPrefs.HasKey(PrefsKey)
						? JsonReader.Deserialize<Dictionary<string, int>>(PlayerPrefs.GetString(PrefsKey))
						: new Dictionary<string, int>();
				}
				return s_Progress;
			}
		}

		public static bool IsAuthenticated
		{
			get { return Social.localUser.authenticated; }
		}

		public static string GetPlatform()
		{
			return Application.platform == RuntimePlatform.Android ? "Google Play Games" : "Game Center";
		}

		public static void Authenticate(Action<bool> onDone)
		{
			Social.localUser.Authenticate(delegate(bool success)
			{
				if (onDone != null)
				{
					onDone(success);
				}
			});
		}

		public static void ShowAchievementUI()
		{
			Social.ShowAchievementsUI();
		}

		public static void ResetAchievements(Action<bool> onDone)
		{
			// Save also syncs, but an empty table reports nothing to the platform.
			Progress.Clear();
			Save();
			if (onDone != null)
			{
				onDone(true);
			}
		}

		// The best combo of a level.
		public static void ReportCombos(int combos)
		{
			// The Report methods change only this table; PlayerPrefs and the platform see it at
			// Save.
			int best;
			// Keeps the highest; an equal or lower combo changes nothing.
			if (!Progress.TryGetValue(Combos, out best) || combos > best)
			{
				Progress[Combos] = combos;
			}
		}

		public static void ReportMatches(int matches)
		{
			Add(Matches, matches);
		}

		public static void ReportCompleteSeason(string season)
		{
			Progress[CompleteSeason + season] = 1;
		}

		static void Add(string key, int count)
		{
			int value;
			// A missing key leaves value at 0, so the first report starts the count.
			Progress.TryGetValue(key, out value);
			Progress[key] = value + count;
		}

		public static void Save()
		{
			PlayerPrefs.SetString(PrefsKey, JsonWriter.Serialize(Progress));
			SyncAchievementServer();
		}

		// Hands the progress to the platform; a player who is not signed in has nothing to sync with.
		public static void SyncAchievementServer()
		{
			if (!IsAuthenticated)
			{
				return;
			}
			foreach (KeyValuePair<string, int> progress in Progress)
			{
				// A season key reports 100 percent once set. Other keys send their count as the
				// percent, e.g. 37 matches report 37.0.
				double percent = progress.Key.StartsWith(CompleteSeason) && progress.Value > 0 ? 100.0 : progress.Value;
				Social.ReportProgress(progress.Key, percent, null);
			}
		}
	}
}
