using System;
using System.Collections.Generic;
using UnityEngine;
using GalriVo;
using GalriVo.DoctorWho.Config;
using GalriVo.Text;
using GalriVo.UIFramework;
using GalriVo.Utility;
using LoginService;

// Signs the player in to the maker's account service with the save's LoginData. Without the service (its stand-in
// answers "offline") the game runs in its offline mode, under a self-generated player id (EnsurePlayerID).
public class LoginManager
{
	static LoginManager s_Instance;

	int m_LastError;
	string m_LastErrorString = string.Empty;

	public static LoginManager Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = new LoginManager();
			}
			return s_Instance;
		}
	}

	public bool DidLogin { get; private set; }

	// Whether the daily bonus data came with the last sign-in.
	public bool IsGetBonusData { get; set; }

	// Time.realtimeSinceStartup at the last sign-in.
	public double loginTimeByPlaytime { get; private set; }

	public void PerformLogin(Action onSuccess, Action onFail)
	{
		RequestServerTime();
		LoginData login = UserData.Instance.data.loginData;
		SignInService.SignIn(login.PlayerId, login.SecretKey, delegate(SignInResult result)
		{
			if (result.Success)
			{
				login.PlayerId = result.PlayerId;
				login.SecretKey = result.SecretKey;
				DidLogin = true;
				IsGetBonusData = true;
				loginTimeByPlaytime = Time.realtimeSinceStartup;
				m_LastError = 0;
				m_LastErrorString = string.Empty;
				if (onSuccess != null)
				{
					onSuccess();
				}
			}
			else
			{
				DidLogin = false;
				m_LastError = result.ErrorCode;
				m_LastErrorString = result.ErrorCode + ":" + result.Error;
				if (onFail != null)
				{
					onFail();
				}
			}
		});
	}

	// The time server's clock (UTC seconds, UserData.GetDailyMissionServer): while it answers, the daily missions run
	// on its day (UserData.SetDailyMissionServerEnable); unreached, they stay as they were (off at first).
	void RequestServerTime()
	{
		new SimpleDownloader(UserData.Instance.GetDailyMissionServer(), delegate(string text, string error)
		{
			int seconds;
			if (string.IsNullOrEmpty(error) && int.TryParse(text.Trim(), out seconds))
			{
				UserData.Instance.SetDailyMissionServerEnable(true, seconds);
			}
		});
	}

	public int GetLastError()
	{
		return m_LastError;
	}

	public string GetLastErrorString()
	{
		return m_LastErrorString;
	}

	// A player who never signed in gets a self-generated id and secret key, kept in the save.
	public void EnsurePlayerID()
	{
		if (UserData.Instance.data.loginData == null)
		{
			UserData.Instance.data.loginData = new LoginData();
		}
		LoginData login = UserData.Instance.data.loginData;
		bool changed = login.GenerateSelfID();
		changed |= login.GenerateSelfSecretKey();
		if (changed)
		{
			UserData.Instance.Save(false);
		}
	}

	// Writes the client's platform, version and player to the message log (sent with the other logs).
	public void LogClientInfo()
	{
		Dictionary<string, object> info = new Dictionary<string, object>();
		info.Add("type", "client_info");
		info.Add("platform", AppInformation.ClientPlatform);
		info.Add("version", CurrentBundleVersion.Version);
		info.Add("device", Application.platform.ToString());
		LoginData login = UserData.Instance.data.loginData;
		info.Add("player_id", login != null && login.HasPlayerId() ? login.PlayerId : string.Empty);
		LogData.LogDictionary(info);
	}

	public void ShowCheatingDialog()
	{
		UIMessageBox messageBox = new UIMessageBox(Localization.GetString("id_msgbox_cheating_detected"), UIMessageBox.ShowButton.Ok);
		messageBox.Start();
	}
}
