// Stand-in for Unity's UnityEngine.WWW and WWWForm: file:// addresses are read from disk; any other address
// reaches the game-server stand-in registered for its prefix (AddServer), else fails as offline, as it does when the
// phone has no network (Application.internetReachability).
// Requests finish at once (isDone is true when the constructor returns).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace UnityEngine
{
	public class WWWForm
	{
		public readonly Dictionary<string, string> fields = new Dictionary<string, string>();

		public void AddField(string fieldName, string value)
		{
			fields[fieldName] = value;
		}
	}

	public class WWW : IDisposable
	{
		// A server stand-in: answers the address (with the posted form, or null) with a body, or null for "404 Not Found".
		public delegate string Server(string url, WWWForm form);

		static readonly List<KeyValuePair<string, Server>> s_Servers = new List<KeyValuePair<string, Server>>();

		public static void AddServer(string urlPrefix, Server server)
		{
			s_Servers.Add(new KeyValuePair<string, Server>(urlPrefix, server));
		}

		internal static void ClearServers()
		{
			s_Servers.Clear();
		}

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			try
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
					text = File.ReadAllText(url.Substring("file://".Length));
				else
					text = Request(url, form);
			}
			catch (IOException e)
			{
				error = "Couldn't open file " + e.Message;
			}
			catch (UnauthorizedAccessException e)
			{
				error = "Couldn't open file " + e.Message;
			}
			if (error != null)
				text = "";
			isDone = true;
		}

		string Request(string address, WWWForm form)
		{
			foreach (KeyValuePair<string, Server> server in s_Servers)
			{
				if (Application.internetReachability == NetworkReachability.NotReachable)
					break;
				if (address.StartsWith(server.Key, StringComparison.OrdinalIgnoreCase))
				{
					string body = server.Value(address, form);
					if (body == null)
						error = "404 Not Found";
					return body;
				}
			}
			error = "Couldn't resolve host name";
			return null;
		}

		public string url { get; private set; }
		public string text { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }

		public void Dispose()
		{
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}
	}
}
