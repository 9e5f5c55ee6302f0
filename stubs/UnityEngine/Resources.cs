// Stand-in for Unity's UnityEngine.Resources and TextAsset: Load(path) reads the file of that path, with any
// extension, under the game's Resources folder (001_Assets/Resources).
using System;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; private set; }
	}

	public static class Resources
	{
		static string s_Root;

		// The Resources folder; found above the working folder or the program's folder unless set.
		public static string root
		{
			get
			{
				if (s_Root == null)
					s_Root = Find(Environment.CurrentDirectory) ?? Find(AppContext.BaseDirectory);
				return s_Root;
			}
			set { s_Root = value; }
		}

		static string Find(string dir)
		{
			for (; dir != null; dir = Path.GetDirectoryName(dir))
			{
				string candidate = Path.Combine(dir, "001_Assets", "Resources");
				if (Directory.Exists(candidate))
					return candidate;
			}
			return null;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(TextAsset));
		}

		public static Object Load(string path, Type type)
		{
			if (root == null || type != typeof(TextAsset))
				return null;
			string full = Path.Combine(root, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir))
				return null;
			string[] found = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
			Array.Sort(found, StringComparer.Ordinal);
			return found.Length == 0 ? null : new TextAsset(File.ReadAllText(found[0]));
		}
	}
}
