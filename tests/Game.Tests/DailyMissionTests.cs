using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

// The daily missions: the levels of the day (DailyMissionConfig's schedule, day one from its start date, days turning
// at midnight UTC+8) by the time server's clock, fetched at each sign-in. The shipped schedule: day one Static
// Corridors, day two Static Corridors and The Clock Heart; the stand-in's clock is on day one.
public class DailyMissionTests
{
	/// <summary>
	/// The tap points of the drawer, level list and level buttons used below.
	/// </summary>
	const string Nub = "tap 15 480", Episodes = "tap 120 780", Season7 = "tap 320 710", StaticCorridors = "tap 320 600",
		Play = "tap 550 40", Pause = "tap 320 930", Yes = "tap 190 360", Back = "tap 100 50";

	// The levels the level list marks as missions of the day.
	static List<string> DailyLevels(string screen)
	{
		List<string> levels = new List<string>();
		// One chunk per level row. A row with the "daily" sprite gives its first label's text.
		foreach (string row in screen.Split("UIObject \"row_"))
			if (row.Contains("UISprite \"daily\""))
				levels.Add(Regex.Match(row, "FColoredLabel text=\"([^\"]*)\"").Groups[1].Value);
		return levels;
	}

	static bool Counted(string level)
	{
		// Levels are looked up by the season's name and the level's id as text.
		return UserData.Instance.GetDailyMissionLevelByID("Season 7", level).dailylooked;
	}

	[Fact]
	public void TheDaysMissionLevelsComeFromTheConfigPlayingOneCountsItAndANewDayResetsThem()
	{
		using GameRun run = MainFrameTests.MainFrame(7, data => data.levelProgressData.progress["Season 7"] = new[] { 0, 2 });
		run.Do(Nub, "wait 1", Episodes, "wait 2", Season7, "wait 2");
		Assert.Equal(new[] { "Static Corridors" }, DailyLevels(run.Screen()));
		Assert.False(Counted("19"));

		// Played (the level started, then left): the day's only mission is done, in its season too.
		run.Do(StaticCorridors, "wait 2", Play, "wait 8");
		Assert.Equal(19u, UserData.Instance.data.currentLevel);
		Assert.True(Counted("19"));
		// Static Corridors was the day's only level, so Season 7 has none left.
		Assert.False(UserData.Instance.HasDailyMissionSeasonLevel("Season 7"));
		run.Do(Pause, "wait 1", Yes, "wait 4", Back, "wait 2");
		// Every season (Season 6 too, locked) has none left: the Season tab's "new daily" marker is gone.
		Assert.DoesNotContain("tab_season_new_daily", run.Screen());

		// A day later by the time server, the app comes back (and signs in again): the new day's missions are open.
		TimeServer.Now = TimeServer.Now.AddDays(1);
		// Pause and resume bring the sign-in that fetches the time server's clock again.
		run.Do("pause", "resume", "wait 1", Season7, "wait 2");
		Assert.Equal(new[] { "The Clock Heart", "Static Corridors" }, DailyLevels(run.Screen()));
		Assert.False(Counted("19"));
		Assert.True(UserData.Instance.HasDailyMissionSeasonLevel("Season 7"));
	}
}
