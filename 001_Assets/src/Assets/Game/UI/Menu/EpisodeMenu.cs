using System.Collections.Generic;
using UnityEngine;
using GalriVo;
using GalriVo.UIFramework;
using GalriVo.UITutorial;
using GalriVo.Utility;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Tools;

// The levels of the selected season or level pack (Data.selectedSeason), the latest unlocked first: tapping one
// makes it the current level and goes on to the team selection, to play it. Also shows the one-turn buff (OTB) the
// next level gets, if any.
public class EpisodeMenu : ContentView
{
	// The level of the in-game tutorial: played before this menu is ever seen, never shown as new.
	const uint TUTORIAL_LEVEL_ID = 18;

	UIListView m_ListView;
	bool m_IsClickCancelled;

	// Set when a new one-turn buff was drawn: the next EpisodeMenu brings its notice in.
	public static bool initShowOTB { get; set; }

	public EpisodeMenu(MainFrameScene parent) : base(parent)
	{
		UIEventBinder.Register("EpisodeMenu", this);
	}

	public override bool Start()
	{
		if (LoadFromFile("UI/EpisodeMenu/EpisodeLayout", false))
		{
			base.Start();
			m_ListView = GetObjectByName("level_list") as UIListView;

			UIText title = GetObjectByPath("episode_title.title_text") as UIText;
			if (title != null)
			{
				title.Text = GetTitle();
			}

			MarkSeasonLooked();
			InitLevelList();
			ShowOTB();

			UIBackButtonManager.Register(OnBack);
			return true;
		}
		return false;
	}

	public override void UIModifyByResolution(SceneManager.ScreenType now_resolution)
	{
		if (now_resolution == SceneManager.ScreenType.TYPE_0_56)
		{
			float bottom = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10f);
			float top = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -49f);
			GetObjectByPath("episode_title").SetPosition(250f, top);
			GetObjectByPath("back_bar").SetPosition(0f, bottom);
		}
	}

	public override void End()
	{
		UIObject otb = GetObjectByName("otb");
		if (otb != null)
		{
			Go.killAllTweensWithTarget(otb);
		}
		UIBackButtonManager.UnRegister(OnBack);
		base.End();
	}

	// A monkey-played win comes back here: the monkey goes on by itself.
	public override void Update()
	{
		if (GalriVo.MonkeyFramework.MonkeyController.IsEnabled && !MainFrameScene.IsContentViewAnimating)
		{
			GalriVo.MonkeyFramework.MonkeyController.PlayNext(this);
		}
	}

	// The unlocked levels of the selected season or pack, in the order they are played.
	static List<LevelFlowContent.Level> GetUnlockedLevels()
	{
		string season = UserData.Instance.data.selectedSeason;
		LevelProgress progress = UserData.Instance.data.levelProgressData;
		string group = GetGroupName(season);

		if (group == LevelProgress.SPECIAL_LEVELS)
		{
			return progress.GetUnlockedLevelsWithSpecial(season);
		}
		if (group == LevelProgress.PREMIUM || group == LevelProgress.KIDS)
		{
			LevelPackConfigContent packConfig = ContentManager.instance.findContent(ContentType.LevelPackConfig) as LevelPackConfigContent;
			if (packConfig == null)
			{
				return null;
			}
			LevelPackConfigContent.LevelPackData packData = packConfig.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == group);
			return packData != null ? progress.GetUnlockedLevelsByData(season, packData.packArc) : null;
		}
		return progress.GetUnlockedLevels(season);
	}

	// A pack is named "group##pack"; a season has no group.
	static string GetGroupName(string season)
	{
		int index = season.IndexOf("##");
		return index == -1 ? string.Empty : season.Substring(0, index);
	}

	static bool IsPack(string season)
	{
		return GetGroupName(season).Length > 0;
	}

	static string GetTitle()
	{
		string season = UserData.Instance.data.selectedSeason;
		if (IsPack(season))
		{
			return UserData.Instance.data.selectedSpPack;
		}
		return UserData.Instance.data.levelProgressData.ReNameSaesonName(season);
	}

	// Opening a season shows its new levels: the season itself is no longer new (the fan area has no new levels).
	static void MarkSeasonLooked()
	{
		string season = UserData.Instance.data.selectedSeason;
		if (season == LevelProgress.FAN_LEVELS)
		{
			UserData.Instance.SetupFanAreaLevelLooked(season);
		}
		else
		{
			UserData.Instance.UpdateNewSeasonLevelLooked(season);
		}
	}

	public uint GetLatestUnlockedLevel()
	{
		List<LevelFlowContent.Level> levels = GetUnlockedLevels();
		if (levels == null || levels.Count == 0)
		{
			return UserData.Instance.data.currentLevel;
		}
		return levels[levels.Count - 1].id;
	}

	void InitLevelList()
	{
		if (m_ListView == null)
		{
			return;
		}

		m_ListView.SetOnRestoreEachItem(delegate(UIObject item)
		{
			item.MakeVisible(false);
		});
		m_ListView.SetOnDrawEachItem(DrawLevelItem);

		m_ListView.RemoveAllItemData();
		List<LevelFlowContent.Level> levels = GetUnlockedLevels();
		if (levels != null)
		{
			for (int i = levels.Count - 1; i >= 0; --i)
			{
				m_ListView.CreateNewItemData().ItemObject = levels[i];
			}
		}
		m_ListView.UpdatePage(0);
	}

	void DrawLevelItem(UIObject item)
	{
		UIListItemData data = item.CustomData as UIListItemData;
		LevelFlowContent.Level level = data != null ? data.ItemObject as LevelFlowContent.Level : null;
		if (level == null)
		{
			return;
		}

		item.MakeVisible(true);
		UIText text = item.GetObjectByName("text") as UIText;
		if (text != null)
		{
			text.Text = level.getDisplayName();
		}

		UIObject newMark = item.GetObjectByName("new");
		if (newMark != null)
		{
			NewLevelData newLevel = UserData.Instance.GetNewLevelByID(UserData.Instance.data.selectedSeason, level.id.ToString());
			newMark.isVisible = newLevel != null && !newLevel.looked && level.id != TUTORIAL_LEVEL_ID;
		}

		UIObject daily = item.GetObjectByName("daily");
		if (daily != null)
		{
			daily.isVisible = UserData.Instance.IsDailyLevelWithEnable((int)level.id);
		}
	}

	// The notice of the one-turn buff the next level gets, while the option is on and a buff was drawn.
	void ShowOTB()
	{
		UIObject otb = GetObjectByName("otb");
		if (otb == null)
		{
			return;
		}

		bool active = UserData.Instance.data.gameSettings.ActiveOTB && UserData.Instance.OTB.OTBIndex != OTBSystem.INVALID_VALUE;
		otb.isVisible = active;
		if (active)
		{
			UIText text = otb.GetObjectByName("text") as UIText;
			if (text != null)
			{
				text.Text = UserData.Instance.OTB.GetOTBDescription();
			}
			UserData.Instance.OTB.SetOTBImageName(otb.GetObjectByName("icon") as UISprite);

			if (initShowOTB)
			{
				otb.alpha = 0f;
				Factory.CreateGoTo(otb, 0.5f, Configs.Alpha2One);
			}
		}
		initShowOTB = false;
	}

	// Entering a level, the team selection edits the team for that level (the special team, which the level then
	// uses), starting from the team in use.
	public void SwitchToTeamSelectionMenu(bool enterGame)
	{
		if (m_Parent != null)
		{
			if (enterGame)
			{
				TeamData team = UserData.Instance.data.team_data;
				team.SpecialTeam = (uint[])team.GetSelectTeam().Clone();
				team.UseWhichTeam = TeamData.TeamType.SpecialTeam;
			}
			m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
			MainFrameSceneSwitchToView(new TeamSelectionMenu(m_Parent, enterGame));
			m_Parent.HideSlidingMenu();
			m_Parent.EnableSlidingMenu(true);
		}
	}

	[UIMethod("OnLevelDown")]
	public void OnLevelDown(UIObject receiver)
	{
		m_IsClickCancelled = false;
	}

	[UIMethod("OnLevelCancelled")]
	public void OnLevelCancelled(UIObject receiver)
	{
		m_IsClickCancelled = true;
	}

	[UIMethod("OnLevelClicked")]
	public void OnLevelClicked(UIObject receiver)
	{
		if (m_IsClickCancelled)
		{
			m_IsClickCancelled = false;
			return;
		}

		UIListItemData data = receiver.CustomData as UIListItemData;
		LevelFlowContent.Level level = data != null ? data.ItemObject as LevelFlowContent.Level : null;
		if (level != null)
		{
			UserData.Instance.data.currentLevel = level.id;
			SwitchToTeamSelectionMenu(true);
		}
	}

	[UIMethod("OnBack")]
	public void OnBack(UIObject receiver)
	{
		if (m_Parent == null || UserData.Instance.data.UITutorialState == (int)TutorialState.TeamSelect)
		{
			return;
		}

		if (!UserData.Instance.isSlidingMenuHidden)
		{
			m_Parent.HideSlidingMenu();
			return;
		}

		// The fan area is reached from the main menu, the seasons and packs from the episode list.
		m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.ALPHA_FADE;
		if (UserData.Instance.data.selectedSeason == LevelProgress.FAN_LEVELS)
		{
			MainFrameSceneSwitchToView(new NewsMenu(m_Parent));
		}
		else
		{
			MainFrameSceneSwitchToView(new EpisodeEntryMenu(m_Parent));
		}
		m_Parent.HideSlidingMenu();
		m_Parent.EnableSlidingMenu(true);
	}
}
