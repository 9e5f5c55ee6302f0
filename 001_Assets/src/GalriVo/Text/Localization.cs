using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GalriVo.Text
{
	/// <summary>
	/// The string table of the current language: strings by id, taken from the Localization content
	/// (LocContent.loc_lang[].json, an object of id -> string). An id it lacks comes back as itself.
	/// </summary>
	public static class Localization
	{
		private static Dictionary<string, string> m_Strings;

		public static bool IsLoaded
		{
			get { return m_Strings != null; }
		}

		public static uint Version { get; private set; }

		public static string GetString(string id)
		{
			Dictionary<string, string> table = Table;
			string text;
			if (id != null && table != null && table.TryGetValue(id, out text))
			{
				return text;
			}
			return id;
		}

		public static bool ContainsString(string id)
		{
			Dictionary<string, string> table = Table;
			return id != null && table != null && table.ContainsKey(id);
		}

		/// <summary>
		/// Takes the strings of the given language from the content, or those of its first available
		/// language when it has none for that one.
		/// </summary>
		public static void Load(LocContent content, string language)
		{
			if (content == null)
			{
				return;
			}

			string json = content.getLangJson(language);
			if (string.IsNullOrEmpty(json))
			{
				foreach (LocContent.LocLangData lang in content.loc_lang)
				{
					if (lang.available && !string.IsNullOrEmpty(lang.json))
					{
						json = lang.json;
						break;
					}
				}
			}

			Dictionary<string, string> strings = null;
			if (!string.IsNullOrEmpty(json))
			{
				strings = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
			}
			m_Strings = strings ?? new Dictionary<string, string>();
			Version = content.version;
		}

		// Until a language is loaded, the strings come from the Localization content ContentManager holds, or before it
		// holds it (the first screens of a start), from the content's file: the downloaded copy, else the shipped one.
		private static Dictionary<string, string> Table
		{
			get
			{
				if (m_Strings == null)
				{
					Load(ContentManager.instance.findContent(ContentType.Localization) as LocContent ?? ReadContent(), LanguageManager.Language);
				}
				return m_Strings;
			}
		}

		private static LocContent ReadContent()
		{
			uint type = (uint)ContentType.Localization;
			string path = ContentHelper.getDocumentPathWithJson(1, type);
			if (!ContentHelper.isExist(path))
			{
				path = ContentHelper.getSystemPathWithJson(1, type);
			}
			if (!ContentHelper.isExist(path))
			{
				return null;
			}
			return JsonConvert.DeserializeObject<LocContent>(ContentHelper.decodeText(File.ReadAllText(path), "T" + type + "N1"));
		}
	}
}
