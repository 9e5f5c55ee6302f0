// Stand-in for Unity's UnityEngine.PlayerPrefs: keys kept in PlayerPrefs.json under Application.persistentDataPath,
// written on Save() and when the application quits, as Unity does.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_Values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_Values == null)
				{
					string path = FilePath;
					s_Values = File.Exists(path)
						? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path))
						: new Dictionary<string, object>();
				}
				return s_Values;
			}
		}

		// Forgets what was read, so that the next call reads the (new) data folder.
		internal static void Reload()
		{
			s_Values = null;
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key) { Values.Remove(key); }

		public static void SetInt(string key, int value) { Values[key] = (long)value; }

		public static void SetString(string key, string value) { Values[key] = value; }

		public static int GetInt(string key)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is long ? (int)(long)value : 0;
		}

		public static string GetString(string key)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is string ? (string)value : "";
		}

		public static void Save()
		{
			if (s_Values != null)
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Values, Formatting.Indented));
		}
	}
}
