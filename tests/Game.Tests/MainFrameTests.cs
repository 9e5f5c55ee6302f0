using System;
using System.Text.RegularExpressions;
using GalriVo.UIFramework;
using Xunit;

// The main frame: the drawer, news, the daily bonus, episodes and levels, the team for a level and the team hub.
public class MainFrameTests
{
	// The drawer's nub and entries, the OK of a message box and of the daily bonus box.
	const string Nub = "tap 15 480", News = "tap 120 880", Episodes = "tap 120 780", Team = "tap 120 680", Kids = "tap 120 580",
		FanArea = "tap 120 280", MessageOK = "tap 320 360", BonusOK = "tap 320 340";

	// A player past the tutorials: the first run, signed in (offline: without network) into the tutorial battle (which
	// sets up the player's team and level), then the save says the tutorial is done and the day's bonus taken, setup
	// changes it, and the app quits.
	public static GameRun SavedPlayer(int tutorialState, Action<Data> setup = null, bool offline = false)
	{
		// No data path: this is the player's first run, and its DataPath is what MainFrame starts
		// again on.
		GameRun run = new GameRun(null, offline);
		run.Do(offline ? GameRun.PlayOffline : GameRun.SignIn);
		run.Do("wait 8");
		// These are set only after the tutorial battle has written its own save, so the battle's
		// setup can't overwrite them.
		UserData.Instance.data.UITutorialState = tutorialState;
		// The day's bonus is taken so the bonus box doesn't cover the main frame at the next
		// start. A test that wants the box replaces dailyBonus in setup, which runs after this.
		UserData.Instance.data.dailyBonus.TakeBonus(1);
		if (setup != null)
			setup(UserData.Instance.data);
		// Saved before the quit, because the next start reads only what is on disk under DataPath.
		UserData.Instance.Save(false);
		run.Do("quit");
		return run;
	}

	// That player coming back: the run ends on the main frame.
	public static GameRun MainFrame(int tutorialState, Action<Data> setup = null, bool offline = false)
	{
		// A second GameRun on the first one's data folder is the player's next start of the game.
		GameRun run = new GameRun(SavedPlayer(tutorialState, setup, offline).DataPath, offline);
		run.Do(offline ? GameRun.PlayOffline : GameRun.SignIn);
		run.Do("wait 3");
		return run;
	}

	static Type Page()
	{
		// This throws InvalidCastException if the current scene isn't the main frame.
		return ((MainFrameScene)SceneManager.instance.currentScene).GetContentViewType();
	}

	[Fact]
	public void DrawerEntriesSwitchThePageAndATapBesideTheOpenDrawerClosesIt()
	{
		using GameRun run = MainFrame(7);
		Assert.Equal(typeof(NewsMenu), Page());
		Assert.Contains("text=\"Welcome aboard\"", run.Screen());

		// The wait after the nub lets the drawer slide open before its entry is tapped. Picking an
		// entry also closes the drawer.
		run.Do(Nub, "wait 1", Episodes, "wait 2");
		Assert.Equal(typeof(EpisodeEntryMenu), Page());
		Assert.DoesNotContain("SlidingMenu", run.Screen());
		run.Do(Nub, "wait 1", Team, "wait 2");
		Assert.Equal(typeof(TeamEnterSelectManu), Page());
		run.Do(Nub, "wait 1", Kids, "wait 2");
		// Kids opens the same EpisodeEntryMenu as Episodes, on the kids pack.
		Assert.Equal(typeof(EpisodeEntryMenu), Page());
		Assert.Contains("text=\"Kids 01 Free\"", run.Screen());
		run.Do(Nub, "wait 1", News, "wait 2");
		Assert.Equal(typeof(NewsMenu), Page());

		// The fan area stays locked until the code unlocks it: it says so and the page stays.
		run.Do(Nub, "wait 1", FanArea, "wait 1");
		Assert.Contains("text=\"Buy any crystals", run.Screen());
		run.Do(MessageOK, "wait 1");
		Assert.Equal(typeof(NewsMenu), Page());

		// The drawer lies over the page: a tap on the page beside it closes it.
		Assert.Contains("SlidingMenu", run.Screen());
		// x 500 lies beside the drawer's entries, which are all at x 120.
		run.Do("tap 500 500", "wait 1");
		Assert.DoesNotContain("SlidingMenu", run.Screen());
		// No dialog is left open and the player loop threw nothing.
		Assert.Empty(UIDialog.DialogStack);
		Assert.Empty(UnityEngine.PlayerLoop.exceptions);
	}

	[Fact]
	public void TheDailyBonusBoxComesWhenOneIsDueAndEachDayOfTheTableGoesToTheBag()
	{
		using GameRun run = MainFrame(7, data => data.dailyBonus = new DailyBonusBox.DailyBonusData());
		BagData bag = UserData.Instance.data.bag_data;
		// Item 45 may not be in the bag yet, so a missing item counts as 0.
		int crystals = bag.GetItemByID(45) != null ? bag.GetItemByID(45).count : 0;
		string box = run.Screen();
		Assert.Contains("text=\"Day 1\"", box);
		Assert.Contains("text=\"1 x Time Crystal\"", box);
		run.Do(BonusOK, "wait 1");
		Assert.DoesNotContain("DailyBonusBox", run.Screen());
		// Day 1 of the table gives one Time Crystal, item 45.
		Assert.Equal(crystals + 1, bag.GetItemByID(45).count);

		// Taken today, none is due; the day after, the next day of the table is, through the news page's button.
		run.Do("wait 1");
		Assert.DoesNotContain("Daily Bonus", run.Screen());
		// Moving the last bonus day back by one makes the next day of the table due without
		// waiting a day.
		UserData.Instance.data.dailyBonus.LastBonusDay -= 1;
		// 320 55 is the daily bonus button on the news page.
		run.Do("wait 1", "tap 320 55", "wait 1");
		Assert.Contains("text=\"2 x Red Time Fragment\"", run.Screen());
		run.Do(BonusOK, "wait 1");
		// Day 2 gives item 37. The bag had none before, so the count is exactly 2.
		Assert.Equal(2, bag.GetItemByID(37).count);
		Assert.Equal(2, UserData.Instance.data.dailyBonus.Days);
		Assert.Empty(UIDialog.DialogStack);
	}

	[Fact]
	public void EpisodesListTheSeasonsAndPacksAndOpenTheLevelsUpToTheProgress()
	{
		using GameRun run = MainFrame(7, data => data.levelProgressData.progress["Season 7"] = new[] { 0, 1 });
		run.Do(Nub, "wait 1", Episodes, "wait 2");
		string seasons = run.Screen();
		Assert.Contains("text=\"Season 7\"", seasons);
		Assert.Contains("text=\"Season 6\"", seasons);
		// Exactly one season is locked.
		Assert.Single(Regex.Matches(seasons, "text=\"Locked\""));

		// A season not reached says which chapter opens it.
		run.Do("tap 320 570", "wait 1");
		Assert.Contains("text=\"Finish Chapter one", run.Screen());
		run.Do(MessageOK, "wait 1");

		// The row at y 840 switches lists: 320 shows the packs (Echoes), 500 shows Dark Moons, 140
		// goes back to the seasons.
		run.Do("tap 320 840", "wait 1");
		Assert.Contains("text=\"Echoes\"", run.Screen());

		// A paid pack is locked; tapping it asks the store, which is not paid: it stays locked.
		run.Do("tap 500 840", "wait 1");
		Assert.Contains("text=\"Dark Moons\"", run.Screen());
		Assert.Contains("text=\"Locked\"", run.Screen());
		run.Do("tap 320 710", "wait 2");
		Assert.Contains("UIMessageBox", run.Screen());
		run.Do(MessageOK, "wait 1");
		// The unlock key is still unset after the store's answer.
		Assert.False(IAPLevelKeyData.IsUnlock("Dark Moons"));
		Assert.Equal(typeof(EpisodeEntryMenu), Page());

		// Season 7 opens its levels, the latest unlocked first, none past the progress.
		run.Do("tap 140 840", "wait 1", "tap 320 710", "wait 2");
		Assert.Equal(typeof(EpisodeMenu), Page());
		string levels = run.Screen();
		Assert.Contains("text=\"Chapter one\"", levels);
		// The newest unlocked level is listed before the first one.
		Assert.True(levels.IndexOf("text=\"Static Corridors\"") < levels.IndexOf("text=\"Arrival\""));
		Assert.DoesNotContain("The Clock Heart", levels);
		Assert.Empty(UIDialog.DialogStack);
		Assert.Empty(UnityEngine.PlayerLoop.exceptions);
	}

	// A season whose last level is won, its progress past its last chapter (the next season's opening is told first),
	// opens every level of that chapter.
	[Fact]
	public void AFinishedSeasonOpensAllItsLevels()
	{
		using GameRun run = MainFrame(7, data => data.levelProgressData.progress["Season 7"] = new[] { 1, 0 });
		// The first OK closes the box telling of the next season's opening, which comes at the
		// start.
		run.Do(MessageOK, "wait 1", Nub, "wait 1", Episodes, "wait 2", "tap 320 710", "wait 2");
		string levels = run.Screen();
		Assert.Contains("text=\"Static Corridors\"", levels);
		Assert.Contains("text=\"The Clock Heart\"", levels);
	}

	[Fact]
	public void TheFanAreaOnceUnlockedOpensItsLevels()
	{
		using GameRun run = MainFrame(7, data => data.IsFanAreaLocked = false);
		run.Do(Nub, "wait 1", FanArea, "wait 2");
		Assert.Equal(typeof(EpisodeMenu), Page());
		Assert.Contains("text=\"Fan Favourite\"", run.Screen());
	}

	// A level starts in a fresh process: the in-process runs before may have left a level's statics behind.
	[Fact]
	public void ALevelPickedOpensItsTeamAndPlayStartsTheLevelWithThatTeam()
	{
		using GameRun saved = SavedPlayer(7, data =>
		{
			data.levelProgressData.progress["Season 7"] = new[] { 0, 1 };
			// Unit 30 joins the bag so that the companion list has a second entry to pick.
			data.bag_data.AddNewUnit(30, false, true);
		});
		// Static Corridors, its team: the third slot, then the second companion of the list; a sort by the next key.
		string[] screens = PlayerProcess.Screens(saved.DataPath, GameRun.SignIn, new[] { "wait 3", Nub, "wait 1", Episodes, "wait 2",
			"tap 320 710", "wait 2", "tap 320 710", "wait 2", "screen", "tap 267 850", "wait 1", "tap 380 550", "wait 1",
			"tap 264 40", "wait 1", "screen", "tap 550 40", "wait 8", "screen" });
		Assert.Contains("TeamSelectionMenu", screens[1]);
		Assert.Contains("text=\"Play\"", screens[1]);
		// Two level images while the third slot is empty, three once it is filled.
		Assert.Equal(2, Regex.Matches(screens[1], "UISprite \"img_level\"").Count);
		Assert.Equal(3, Regex.Matches(screens[2], "UISprite \"img_level\"").Count);
		Assert.Contains("text=\"ATK\"", screens[2]);

		// The level's own scene, and the three of the team.
		Assert.Contains("LevelScene", screens[3]);
		// The level's scene holds three characters, one for each member of the team.
		Assert.Contains("T52N502/image.png", screens[3]);
		Assert.Equal(3, Regex.Matches(screens[3], "CharacterObject").Count);
		Assert.Contains("T25N104", screens[3]);
	}

	[Fact]
	public void TheTeamHubChangesTheTeamInUseEditsItAndDoneSavesIt()
	{
		using GameRun run = MainFrame(7, data => data.team_data.ExpandSlots(1, false));
		run.Do(Nub, "wait 1", Team, "wait 2", "tap 320 850", "wait 2");
		Assert.Equal(typeof(TeamSelectionMenu), Page());
		// There is no Play button, because the team was opened from the hub rather than for a
		// level.
		Assert.DoesNotContain("text=\"Play\"", run.Screen());

		// The second team's tab, then its second slot gets the companion.
		run.Do("tap 600 705", "wait 1", "tap 160 705", "wait 1", "tap 160 850", "wait 1", "tap 270 550", "wait 1");
		// 137 40 is Done, which saves the team and returns to the hub.
		run.Do("tap 137 40", "wait 2");
		Assert.Equal(typeof(TeamEnterSelectManu), Page());
		// Read from the prefs, so this checks what Done saved rather than what is in memory.
		TeamData saved = TeamData.LoadFromPrefs();
		Assert.Equal(1, saved.Index);
		// Six slots, with 0 in each empty one. Unit 29 went into the second team's second slot.
		Assert.Equal(new uint[] { 15, 29, 0, 0, 0, 0 }, saved.TeamUnit[1]);
	}
}
