// Stand-in for Unity's UnityEngine.Application, Screen and AudioListener: an Android phone of 640 x 960.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork,
	}

	public static class Application
	{
		static string s_PersistentDataPath;

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		// No network leaves this machine: the game's servers are stand-ins reached through WWW. The player sets
		// NotReachable for a phone without network (--offline).
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		// The player's data folder (PlayerPrefs and saves); the player and the tests set it.
		public static string persistentDataPath
		{
			get
			{
				if (s_PersistentDataPath == null)
					persistentDataPath = Path.Combine(Environment.CurrentDirectory, "PlayerData");
				return s_PersistentDataPath;
			}
			set
			{
				s_PersistentDataPath = Path.GetFullPath(value);
				Directory.CreateDirectory(s_PersistentDataPath);
				PlayerPrefs.Reload();
			}
		}

		public static bool isQuitting { get; private set; }

		public static void Quit()
		{
			isQuitting = true;
		}

		// What Application.OpenURL would open is printed.
		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL " + url);
		}

		internal static void Reset()
		{
			isQuitting = false;
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}
	}

	public enum SleepTimeout
	{
		NeverSleep = -1,
		SystemSetting = -2,
	}

	public static class Screen
	{
		public static int width { get { return 640; } }
		public static int height { get { return 960; } }
		public static int sleepTimeout { get; set; } = (int)SleepTimeout.SystemSetting;
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1f;
	}
}
