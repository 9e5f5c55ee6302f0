using System.Text.RegularExpressions;
using Xunit;

// The start, as the player sees it: logo, loading, sign-in (or, without network, the offline choice), then the
// tutorial battle or the main frame. The runs that must start as a new app does are the player's own process.
public class StartTests
{
	/// <summary>
	/// The number of separate matches of the pattern in the screen dump, e.g. one per GemSprite
	/// line.
	/// </summary>
	static int Count(string screen, string pattern)
	{
		return Regex.Matches(screen, pattern).Count;
	}

	[Fact]
	public void LogoFadesThenLoadingShowsProgressThenTheTitle()
	{
		using GameRun run = new GameRun();
		// Screens are taken after 0, 3, 5.3 and 7.3 seconds of waits. The checks read them from
		// index 1.
		string[] screens = PlayerProcess.Screens(run.DataPath, new[] { "screen", "wait 3", "screen", "wait 2.3", "screen", "wait 2", "screen" });
		Assert.Contains("LogoScene", screens[1]);
		Assert.Contains("UISprite \"evledex\"", screens[1]);
		Assert.DoesNotContain("UISprite \"seed\"", screens[1]);
		Assert.Contains("UISprite \"seed\"", screens[2]);
		Assert.Contains("LoadingScene", screens[3]);
		Assert.Contains("UIText \"progress\"", screens[3]);
		Assert.Contains("text=\"Tap to start\"", screens[4]);
		Assert.DoesNotContain("UIText \"progress\"", screens[4]);
	}

	[Fact]
	public void FirstRunSignsInOfflineAfterARetryAndStartsTheTutorialBattle()
	{
		using GameRun run = new GameRun(offline: true);
		// Without network the sign-in started from the title fails, and a message box offers
		// Retry.
		run.Do("wait 7", "tap 320 300", "wait 1");
		string box = run.Screen();
		Assert.Contains("UIMessageBox", box);
		Assert.Contains("text=\"Retry\"", box);
		// The retry fails as well, and the box then offers Play offline.
		run.Do("tap 190 360", "wait 1");
		Assert.Contains("text=\"Play offline\"", run.Screen());
		run.Do("tap 450 360", "wait 8");
		string level = run.Screen();
		Assert.Contains("LevelScene", level);
		Assert.Equal(30, Count(level, "GemSprite"));
		Assert.Equal(2, Count(level, "MonsterObject"));
		Assert.Equal(18u, UserData.Instance.data.currentLevel);
		Assert.Equal("Season 7", UserData.Instance.data.selectedSeason);

		// App pause and resume reach the level: on resume it signs in again (offline here), answered the next frame.
		LoginManager.Instance.IsGetBonusData = true;
		run.Do("pause", "resume", "wait 0.1");
		Assert.False(LoginManager.Instance.IsGetBonusData);
	}

	// A phone set to German, whose decimal point is a comma: the layouts' and contents' dot decimals read as written,
	// so the battle's labels keep their size and place.
	[Fact]
	public void PhoneSetToGermanLaysOutTheBattleAsWritten()
	{
		// CurrentCulture belongs to the thread. It is restored in finally so later tests on this
		// thread don't run in German.
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			using GameRun run = new GameRun();
			run.Do(GameRun.SignIn);
			run.Do("wait 8");
			string level = run.Screen();
			// With a comma decimal point, reading the layouts' dot decimals another way would
			// change these sizes and positions.
			Assert.Contains("FLabel text=\"Pause\" [-10,918 60x24]", level);
			Assert.Contains("FLabel text=\"180/180\" [278,508 84x24]", level);
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void SecondRunPastTheTutorialOpensTheMainFrameWhoseDrawerTheBackKeyCloses()
	{
		using GameRun run = new GameRun();
		run.Do(GameRun.SignIn);
		run.Do("wait 8");
		// Saved before the quit, because the second process reads only what is on the data path.
		UserData.Instance.data.UITutorialState = 7;
		UserData.Instance.data.dailyBonus.TakeBonus(1);
		UserData.Instance.Save(false);
		run.Do("quit");

		// The middle sign-in runs between the two arrays. "tap 15 480" is the drawer's nub, and
		// "back" should close the drawer again.
		string[] screens = PlayerProcess.Screens(run.DataPath, new[] { "wait 0" }, GameRun.SignIn, new[] { "wait 3", "screen", "tap 15 480", "wait 1", "screen", "back", "wait 1", "screen" });
		Assert.Contains("MainFrameScene", screens[1]);
		Assert.Contains("NewsMenu", screens[1]);
		Assert.DoesNotContain("SlidingMenu", screens[1]);
		Assert.Contains("SlidingMenu", screens[2]);
		Assert.DoesNotContain("SlidingMenu", screens[3]);
	}
}
