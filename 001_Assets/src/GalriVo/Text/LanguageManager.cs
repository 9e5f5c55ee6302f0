namespace GalriVo.Text
{
	/// <summary>
	/// Keeps the string table in step with the Localization content: it is updated when the content catalog
	/// holds another version than the one the strings came from, and loadAvailableLanguage reloads it.
	/// </summary>
	public class LanguageManager
	{
		public const string Language = "en";

		// Single contents (configs, localisation) are id 1.
		private const uint ContentId = 1;

		public delegate void NotifyComplete();

		public static event NotifyComplete notifyComplete;

		private static LanguageManager s_Instance;

		private bool m_IsLoading;

		public static LanguageManager instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new LanguageManager();
				}
				return s_Instance;
			}
		}

		public bool isUpdated
		{
			get
			{
				BaseContentInfo info = ContentManager.instance.getBaseContentInfo(ContentId, (uint)ContentType.Localization);
				return info != null && (!Localization.IsLoaded || Localization.Version != info.version);
			}
		}

		public void loadAvailableLanguage()
		{
			if (m_IsLoading)
			{
				return;
			}
			m_IsLoading = true;

			ContentManager.notifyProgress += LoadingProgressCallBack;
			ContentManager.instance.addLoadFile(ContentId, ContentType.Localization, false);
			ContentManager.instance.load(false, true);
		}

		private void LoadingProgressCallBack(int remainCount, string file)
		{
			if (remainCount > 0)
			{
				return;
			}
			ContentManager.notifyProgress -= LoadingProgressCallBack;
			m_IsLoading = false;

			Localization.Load(ContentManager.instance.findContent(ContentType.Localization) as LocContent, Language);

			if (notifyComplete != null)
			{
				notifyComplete();
			}
		}
	}
}
