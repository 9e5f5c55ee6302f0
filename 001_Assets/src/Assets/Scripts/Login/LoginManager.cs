using System;
using System.Collections.Generic;
using UnityEngine;
using GalriVo;
using GalriVo.DoctorWho.Config;
using GalriVo.Text;
using GalriVo.UIFramework;
using GalriVo.Utility;
using JsonFx.Json;

// Signs the player in on the service server (AppInformation.SERVICE_SERVER_IP) with the save's LoginData; the server
// answers with the player's id and secret key, kept in the save. Without the server the game runs in its offline mode,
// under a self-generated player id (EnsurePlayerID).
public class LoginManager
{
	// The server was not reached.
	const int ErrorNoConnection = 1;

	// The service requests' key, as Promotion's and LogData's.
	static readonly byte[] pk = new byte[8];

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
		Dictionary<string, string> request = new Dictionary<string, string>();
		request.Add("PlayerID", login.PlayerId);
		request.Add("SecretKey", login.SecretKey);
		request.Add("Platform", AppInformation.ClientPlatform);
		byte[] iv = EncryptUtil.generateIV();
		string encrypted = Convert.ToBase64String(EncryptUtil.encrypt(JsonWriter.Serialize(request), pk, iv));
		string url = AppInformation.SERVICE_SERVER_IP + "/Login?d1=" + WWW.EscapeURL(Convert.ToBase64String(iv)) + "&d2=" + WWW.EscapeURL(encrypted);
		new SimpleDownloader(url, delegate(string text, string error)
		{
			Dictionary<string, string> account = string.IsNullOrEmpty(error) ? ReadAccount(text, out error) : null;
			if (account != null)
			{
				login.PlayerId = account["PlayerId"];
				login.SecretKey = account["SecretKey"];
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
				m_LastErrorString = error;
				if (!int.TryParse(error, out m_LastError))
				{
					m_LastError = ErrorNoConnection;
					m_LastErrorString = ErrorNoConnection + ":" + error;
				}
				if (onFail != null)
				{
					onFail();
				}
			}
		});
	}

	// The server's answer: {"d1": IV, "d2": the account {"PlayerId", "SecretKey"} enciphered}, or {"error": its code}.
	static Dictionary<string, string> ReadAccount(string text, out string error)
	{
		Dictionary<string, string> answer = JsonReader.Deserialize<Dictionary<string, string>>(text);
		string d1, d2;
		if (answer.TryGetValue("d1", out d1) && answer.TryGetValue("d2", out d2))
		{
			error = null;
			return JsonReader.Deserialize<Dictionary<string, string>>(EncryptUtil.decrypt(Convert.FromBase64String(d2), pk, Convert.FromBase64String(d1)));
		}
		answer.TryGetValue("error", out error);
		return null;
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
