using System.Text;
using GalriVo.DoctorWho;
using GooglePlayGames;
using UnityEngine;

namespace GalriVo
{
	// The maker's wrapper of Google Play Games' saved games, which keep the save (PlayerPrefs["DWDATA"]) in one slot of
	// the player's cloud. A load merges the cloud's save into the device's (UserData.Merge); a save writes the device's
	// over the cloud's, once the cloud's has been loaded.
	public class SSCloudSavingGoogle : OnStateLoadedListener
	{
		const string NotSignedIn = "not signed in";
		const string NotLoaded = "cloud not loaded";
		const int Slot = 0;

		static SSCloudSavingGoogle s_Instance;

		bool m_ShowResult;

		public static SSCloudSavingGoogle Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new SSCloudSavingGoogle();
				}
				return s_Instance;
			}
		}

		// GameAchievement makes Google Play Games the platform behind Social.
		public bool IsAuthenticated
		{
			get { return GameAchievement.IsAuthenticated; }
		}

		static PlayGamesPlatform Platform
		{
			get { return (PlayGamesPlatform)Social.Active; }
		}

		// Whether the cloud's save has been loaded into this device's: only then may this one be saved over it.
		public bool SyncWithCloud { get; private set; }

		public bool FinishLoading { get; private set; }
		public bool FinishedSaving { get; private set; }

		// Whether the last load or save reached the cloud.
		public bool IsLoadSuccess { get; private set; }

		public string ErrorCode { get; private set; }

		// Signs the player in first where needed.
		public void LoadState()
		{
			FinishLoading = false;
			if (IsAuthenticated)
			{
				Platform.LoadState(Slot, this);
				return;
			}
			Social.localUser.Authenticate(delegate(bool success)
			{
				if (success)
				{
					Platform.LoadState(Slot, this);
				}
				else
				{
					OnStateLoaded(false, Slot, null);
				}
			});
		}

		public void OnStateLoaded(bool success, int slot, byte[] data)
		{
			if (success && data != null)
			{
				byte[] device = PlayerPrefs.HasKey("DWDATA") ? Encoding.UTF8.GetBytes(PlayerPrefs.GetString("DWDATA")) : null;
				UserData.SetPrefsDWData(UserData.Merge(device, data), true);
			}
			SyncWithCloud = success;
			IsLoadSuccess = success;
			ErrorCode = success ? string.Empty : NotSignedIn;

			// The Seed cloud (the service server's copy, LogData.SendSaveGame) sends nothing back to merge.
			UserData.Instance.platformCloudSyncFinished = true;
			UserData.Instance.seedCloudSyncFinished = true;
			FinishLoading = true;
		}

		public void SaveState(bool showResult)
		{
			FinishedSaving = false;
			m_ShowResult = showResult;
			if (!IsAuthenticated)
			{
				Saved(false, NotSignedIn);
			}
			else if (!SyncWithCloud)
			{
				Saved(false, NotLoaded);
			}
			else
			{
				Platform.UpdateState(Slot, Encoding.UTF8.GetBytes(PlayerPrefs.GetString("DWDATA")), this);
			}
		}

		public void OnStateSaved(bool success, int slot)
		{
			Saved(success, NotSignedIn);
		}

		void Saved(bool success, string error)
		{
			IsLoadSuccess = success;
			ErrorCode = success ? string.Empty : error;
			FinishedSaving = true;
			if (m_ShowResult)
			{
				Debug.Log("[SSCloudSavingGoogle] cloud save " + (success ? "done" : ErrorCode));
			}
		}
	}
}
