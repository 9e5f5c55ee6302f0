// Stand-in for the game's time server (/D50/Service/UTCTimestamp.php, DailyDateTimeData.DailyMissionServerURL): it
// answers the seconds since 1970-01-01 UTC of its clock, as plain text. Its clock is a made-up moment (the first
// day of the shipped daily-mission schedule), set again by each GameServers.Register, that a test may move (Now).
using System;
using UnityEngine;

public static class TimeServer
{
	public static readonly DateTime DefaultNow = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);

	public static DateTime Now = DefaultNow;

	internal static string Answer(string url, WWWForm form)
	{
		string rest = url.Substring(GameServers.TimeServerAddress.Length);
		int query = rest.IndexOf('?');
		string path = query < 0 ? rest : rest.Substring(0, query);
		if (path != "/D50/Service/UTCTimestamp.php")
			return null;
		return ((long)(Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
	}
}
