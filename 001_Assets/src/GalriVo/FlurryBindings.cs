/*
 * Turns analytics calls into log lines, each tagged with the key of the open session, if there is
 * one.
 */
using System.Text;
using UnityEngine;

namespace GalriVo
{
	// The maker's wrapper of Flurry analytics. Events are written to the log; nothing is sent anywhere.
	public static class FlurryBindings
	{
		static string s_ApiKey;

		public static void StartSession(string apiKey)
		{
			s_ApiKey = apiKey;
			Write("session started");
		}

		public static void EndSession()
		{
			Write("session ended");
			s_ApiKey = null;
		}

		public static void LogEvent(string eventName)
		{
			Write("event " + eventName);
		}

		// parameters: "value,name[,value,name...]".
		public static void LogEventParams(string eventName, string parameters)
		{
			string[] items = parameters.Split(',');
			StringBuilder text = new StringBuilder("event ").Append(eventName);
			// Items are read in pairs of value then name, so "3,level,win,result" gives "event X
			// {level: 3, result: win}". An odd last item is dropped, and a single item gets no
			// braces.
			for (int i = 0; i + 1 < items.Length; i += 2)
			{
				text.Append(i == 0 ? " {" : ", ").Append(items[i + 1].Trim()).Append(": ").Append(items[i].Trim());
			}
			if (items.Length > 1)
			{
				text.Append("}");
			}
			Write(text.ToString());
		}

		public static void LogError(string errorId, string message)
		{
			Write("error " + errorId + ": " + message);
		}

		static void Write(string text)
		{
			Debug.Log("[Flurry" + (s_ApiKey != null ? " " + s_ApiKey : string.Empty) + "] " + text);
		}
	}
}
