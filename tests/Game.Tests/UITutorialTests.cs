using System.Text.RegularExpressions;
using GalriVo.UITutorial;
using Xunit;

// The guided UI tutorial after the first battle: each step shows over the control it names and goes on when that is
// used; the step reached is saved.
public class UITutorialTests
{
	/// <summary>
	/// Throws InvalidCastException when the current scene is not the main frame.
	/// </summary>
	static System.Type Page()
	{
		return ((MainFrameScene)SceneManager.instance.currentScene).GetContentViewType();
	}

	static State Step()
	{
		return ((MainFrameScene)SceneManager.instance.currentScene).UITutorialContext.State;
	}

	// A new player from the title: the tutorial battle (the guided first move, then any moves) is won; the Static Wisp
	// has dropped Jonah Reyes, the third character the team step asks for.
	[Fact]
	public void TheGuideLeadsANewPlayerFromTheFirstVictoryThroughEpisodesTheTeamAndTheTardisToTheNews()
	{
		using TutorialBattle level = new TutorialBattle();
		GameRun run = level.Run;
		level.Win();
		Assert.Equal((int)TutorialStateType.WELCOME, UserData.Instance.data.UITutorialState);
		// Unit 30 is the dropped Jonah Reyes. Without him, the team step has no third character.
		Assert.NotNull(UserData.Instance.data.bag_data.GetUnitByID(30));
		run.Do("wait 10");
		Assert.Contains("text=\"Arrival\"", run.Screen());
		// Each tap dismisses one result page.
		run.Do("tap 320 50", "wait 2");
		Assert.Contains("text=\"Characters\"", run.Screen());
		Assert.Contains("element=T25N104/square_icon.png", run.Screen());
		run.Do("tap 320 50", "wait 2");
		Assert.IsType<WelcomeTutorial>(Step());
		Assert.Contains("text=\"Welcome aboard, traveller!\\n\"", run.Screen());

		// Yes, then the drawer opened from its nub.
		run.Do("tap 210 520", "wait 1", "tap 15 480", "wait 2");
		Assert.IsType<EpisodeSelectTutorial>(Step());
		Assert.Contains("text=\"Tap to play.\\n\"", run.Screen());

		// Episodes, the season, the episode: its team; OK, then the drawer again.
		run.Do("tap 120 780", "wait 2");
		Assert.Equal(typeof(EpisodeEntryMenu), Page());
		Assert.Contains("text=\"Choose a season.\\n\"", run.Screen());
		run.Do("tap 320 710", "wait 2");
		Assert.Equal(typeof(EpisodeMenu), Page());
		run.Do("tap 320 710", "wait 2");
		Assert.Equal(typeof(TeamSelectionMenu), Page());
		run.Do("tap 320 380", "wait 2", "tap 15 480", "wait 2");
		Assert.IsType<TeamSelectTutorial>(Step());
		Assert.Equal((int)TutorialStateType.TEAM_SELECT, UserData.Instance.data.UITutorialState);

		// The drawer's Team, then the team hub's: only the control shown takes a tap.
		run.Do("tap 120 680", "wait 2");
		Assert.Equal(typeof(TeamEnterSelectManu), Page());
		Assert.Contains("text=\"Open your team.\\n\"", run.Screen());
		// A tap away from the shown control leaves the page unchanged.
		run.Do("tap 320 620", "wait 2");
		Assert.Equal(typeof(TeamEnterSelectManu), Page());
		run.Do("tap 320 850", "wait 2");
		Assert.Equal(typeof(TeamSelectionMenu), Page());

		// OK, a slot, a companion, Done.
		run.Do("tap 320 290", "wait 1", "tap 267 850", "wait 1");
		Assert.Contains("text=\"Tap a character.\\n\"", run.Screen());
		run.Do("tap 380 550", "wait 1");
		Assert.Contains("text=\"Your team is ready!\\n\"", run.Screen());
		run.Do("tap 137 40", "wait 2");
		Assert.IsType<TardisTutorial>(Step());
		Assert.Equal(typeof(TeamEnterSelectManu), Page());
		// Six slots: the two starting characters, then the dropped 30, with the rest 0.
		Assert.Equal(new uint[] { 15, 29, 30, 0, 0, 0 }, UserData.Instance.data.team_data.GetSelectTeam());
		Assert.Equal((int)TutorialStateType.TARDIS, UserData.Instance.data.UITutorialState);
		Assert.Contains("UISprite \"left\" [0,287 109x200]", run.Screen());
		Assert.Empty(UnityEngine.PlayerLoop.exceptions);

		// Started again, the guide goes on at the TARDIS: the TARDIS, its companions, one of them, its profile, OK.
		run.Do("quit");
		using GameRun again = new GameRun(run.DataPath);
		again.Do(GameRun.SignIn);
		again.Do("wait 5");
		Assert.Equal(typeof(TeamEnterSelectManu), Page());
		Assert.Contains("text=\"Now visit the TARDIS.\\n\"", again.Screen());
		again.Do("tap 320 387", "wait 2");
		Assert.Equal(typeof(BagDoctorMenu), Page());
		again.Do("tap 320 865", "wait 2");
		Assert.Contains("text=\"Tap a companion.\\n\"", again.Screen());
		again.Do("tap 246 370", "wait 1", "tap 246 370", "wait 2");
		Assert.Equal(typeof(BagUnitBackgroundLayout), Page());
		again.Do("tap 320 860", "wait 2");
		Assert.Contains("text=\"That's all! Enjoy your\\ntravels.\\n\"", again.Screen());
		again.Do("tap 320 145", "wait 2");
		Assert.Equal(typeof(NewsMenu), Page());
		Assert.Equal((int)TutorialStateType.COMPLETE, UserData.Instance.data.UITutorialState);
		// No tutorial node is left in the screen dump.
		Assert.DoesNotContain("Tutorial", again.Screen());
		Assert.Empty(UnityEngine.PlayerLoop.exceptions);

		// And not again at the next start.
		again.Do("quit");
		string[] screens = PlayerProcess.Screens(run.DataPath, GameRun.SignIn, new[] { "wait 5", "screen" });
		Assert.Contains("NewsMenu", screens[1]);
		Assert.DoesNotContain("Tutorial", screens[1]);
	}

	[Fact]
	public void SkippingTheWelcomeEndsTheGuideForGood()
	{
		using GameRun run = MainFrameTests.MainFrame((int)TutorialStateType.WELCOME);
		// The welcome's other button. Yes is at 210 520.
		run.Do("tap 430 520", "wait 2");
		Assert.Equal((int)TutorialStateType.COMPLETE, UserData.Instance.data.UITutorialState);
		Assert.Equal(typeof(NewsMenu), Page());
		Assert.DoesNotContain("Tutorial", run.Screen());

		run.Do("quit");
		// A fresh process, so COMPLETE must come back from the save.
		string[] screens = PlayerProcess.Screens(run.DataPath, GameRun.SignIn, new[] { "wait 3", "screen" });
		Assert.Contains("NewsMenu", screens[1]);
		Assert.DoesNotContain("Tutorial", screens[1]);
	}
}
