using System.Collections.Generic;
using UnityEngine;
using GalriVo.Text;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// The messages of the player's milestones, shown once each. The level flow (LevelProgress) only marks them in
	/// the save (a special pack, the free kids pack or the free adventure pack completed); Update(screen) shows
	/// those of that screen as notifications, when the player leaves it, and forgets the marks. The messages
	/// already shown are kept in the preferences; Reset forgets them, for a player who starts over.
	/// </summary>
	public class PopupMessageManager
	{
		public const string ResultMenuScreen = "ResultMenu";

		private const string m_ShownKey = "PopupMessageShown";
		private const string m_CompletePackPrefix = "id_msgbox_complete_special_";

		private static PopupMessageManager m_Instance = null;

		private readonly List<string> m_Shown = new List<string>();

		public static PopupMessageManager instance
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = new PopupMessageManager();
				}

				return m_Instance;
			}
		}

		private PopupMessageManager()
		{
			if (PlayerPrefs.HasKey(m_ShownKey))
			{
				m_Shown.AddRange(PlayerPrefs.GetString(m_ShownKey).Split(','));
			}
		}

		public void Update(string screen)
		{
			if (screen != ResultMenuScreen)
			{
				return;
			}

			if (UserData.Instance.data.PassSpeicalLevel)
			{
				UserData.Instance.data.PassSpeicalLevel = false;
				Show(UserData.Instance.data.PassSpeicalLevelName);
			}

			if (UserData.Instance.data.PassKidsFreeLevel)
			{
				UserData.Instance.data.PassKidsFreeLevel = false;
				Show(CompletePackMessage(LevelProgress.PACK_KIDS_FREE));
			}

			if (UserData.Instance.data.PassSonicAdventureFreeLevel)
			{
				UserData.Instance.data.PassSonicAdventureFreeLevel = false;
				Show(CompletePackMessage(LevelProgress.PACK_ADVENTURE_FREE));
			}
		}

		public void Reset()
		{
			m_Shown.Clear();
			PlayerPrefs.DeleteKey(m_ShownKey);
		}

		// The message id of a completed pack, as LevelProgress names it for the special packs.
		private static string CompletePackMessage(string packName)
		{
			return m_CompletePackPrefix + packName.Replace(" ", "_").ToLower();
		}

		// Once per message, and only a message the language has.
		private void Show(string messageId)
		{
			if (string.IsNullOrEmpty(messageId) || m_Shown.Contains(messageId) || !Localization.ContainsString(messageId))
			{
				return;
			}

			m_Shown.Add(messageId);
			PlayerPrefs.SetString(m_ShownKey, string.Join(",", m_Shown.ToArray()));
			NotificationManager.Instance.QueueNotification(Localization.GetString(messageId));
		}
	}
}
