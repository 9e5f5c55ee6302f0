using UnityEngine;

namespace GalriVo
{
	// The maker's wrapper of Google Play Games' saved games, which keep the save (PlayerPrefs["DWDATA"]) in the
	// player's cloud. Saved games need a signed-in player: the Google Play Games stand-in has none (and no saved-games
	// client), so loading and saving end at once, unsuccessful, with ErrorCode "not available".
	public class SSCloudSavingGoogle
	{
		public const string NotAvailable = "not available";

		static SSCloudSavingGoogle s_Instance;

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

		public bool IsAuthenticated
		{
			get { return Social.localUser.authenticated; }
		}

		// Whether the cloud's save has been loaded into this device's: only then may this one be saved over it.
		public bool SyncWithCloud { get; private set; }

		public bool FinishLoading { get; private set; }
		public bool FinishedSaving { get; private set; }

		// Whether the last load or save reached the cloud.
		public bool IsLoadSuccess { get; private set; }

		public string ErrorCode { get; private set; }

		public void LoadState()
		{
			IsLoadSuccess = false;
			ErrorCode = NotAvailable;
			FinishLoading = true;

			// The Seed cloud keeps saves under the Google player (LogData.BuildSeedCloudSave): without one there is
			// nothing to merge from either.
			UserData.Instance.platformCloudSyncFinished = true;
			UserData.Instance.seedCloudSyncFinished = true;
		}

		public void SaveState(bool showResult)
		{
			IsLoadSuccess = false;
			ErrorCode = NotAvailable;
			FinishedSaving = true;
			if (showResult)
			{
				Debug.Log("[SSCloudSavingGoogle] cloud save " + ErrorCode);
			}
		}
	}
}
