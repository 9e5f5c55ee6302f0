using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using GalriVo.MonkeyFramework;
using Newtonsoft.Json.Linq;
using Xunit;

// Issue 17: the developer and QA tools, reached as the code reaches them: the debug menu from the drawer's Tardis held
// 3 s (the Debug build is the maker's development build), the level picker, the patch and promotion-code scenes, GM
// commands run by a content's match events and the monkey bot.
public class DeveloperTests
{
	// The drawer open, the Tardis at its foot held (the game times the 3 s with the wall clock).
	static string ToDebugMenu(GameRun run)
	{
		run.Do("tap 15 480", "wait 1", "hold 120 150 4.5", "wait 1");
		return run.Screen();
	}

	static int Crystals()
	{
		ItemData crystal = UserData.Instance.data.bag_data.GetItemByID(45u);
		return crystal == null ? 0 : (int)crystal.count;
	}

	[Fact]
	public void TardisHeldInTheDrawerOpensTheDebugMenuWhichGivesCrystalsAndSwitchesGroups()
	{
		using GameRun run = MainFrameTests.MainFrame(7);
		// A tap on the Tardis is not enough.
		run.Do("tap 15 480", "wait 1", "tap 120 150", "wait 1");
		Assert.Contains("SlidingMenu", run.Screen());

		bool specialMode = UserData.Instance.EnableSpecialMode;
		run.Do("hold 120 150 4.5", "wait 1");
		string menu = run.Screen();
		Assert.Contains("RootDebugScene", menu);
		Assert.Contains("text=\"" + UserData.Instance.data.loginData.PlayerId + "\"", menu);
		Assert.Contains("text=\"Level select\"", menu);
		Assert.DoesNotContain("text=\"All doctors\"", menu);
		Assert.NotEqual(specialMode, UserData.Instance.EnableSpecialMode);

		int crystals = Crystals();
		run.Do("tap 165 680", "wait 1");
		Assert.Contains("text=\"Crystals Given!\"", run.Screen());
		Assert.Equal(crystals + 50, Crystals());

		run.Do("tap 320 360", "wait 1", "tap 320 850", "wait 1");
		string group2 = run.Screen();
		Assert.Contains("text=\"All doctors\"", group2);
		Assert.DoesNotContain("text=\"Level select\"", group2);
	}

	[Fact]
	public void LevelPickerChecksForUpdatesThenGoesThroughTheTeamIntoTheLevel()
	{
		using GameRun run = MainFrameTests.MainFrame(7);
		ToDebugMenu(run);
		run.Do("tap 165 760", "wait 2");
		string picker = run.Screen();
		Assert.Contains("SelectLevelScene", picker);
		Assert.Contains("text=\"        18 : Arrival\"", picker);
		Assert.Contains("GUI Button \"check update\" [200,910 120x50]", picker);

		// The IMGUI button: the patch, then back to the picker.
		run.Do("tap 260 935");
		Assert.Contains("PatchScene", run.Screen());
		run.Do("wait 3");
		Assert.Contains("text=\"        20 : The Clock Heart\"", run.Screen());

		UserData.Instance.data.currentLevel = 20;
		run.Do("tap 200 660", "wait 3");
		string team = run.Screen();
		Assert.Contains("SelectTeamMenu", team);
		Assert.Equal(18u, UserData.Instance.data.currentLevel);
		run.Do("tap 470 80", "wait 8");
		Assert.Equal(2, Regex.Matches(run.Screen(), "MonsterObject").Count);
		Assert.IsType<LevelScene>(SceneManager.instance.currentScene);
	}

	[Fact]
	public void PatchConfigSetsThreadsPatchesDeletesThePatchAndGoesOn()
	{
		using GameRun run = MainFrameTests.MainFrame(7);
		ToDebugMenu(run);
		run.Do("tap 475 760", "wait 1");
		Assert.Contains("text=\"4\" [312,784", run.Screen());
		Assert.DoesNotContain("text=\"Next\"", run.Screen());
		run.Do("tap 470 800");
		Assert.Equal(5, DownloadWorker.maxNumberOfWorkerPerDownload);
		run.Do("tap 170 800", "tap 170 800");
		Assert.Equal(3, DownloadWorker.maxNumberOfWorkerPerDownload);
		run.Do("tap 470 800");

		run.Do("tap 470 650", "wait 2");
		string patched = run.Screen();
		Assert.Contains("text=\"File downloaded: 0\"", patched);
		Assert.Contains("text=\"Next\"", patched);
		string data = Path.Combine(run.DataPath, "Data");
		Directory.CreateDirectory(data);
		File.WriteAllText(Path.Combine(data, "T21N16.json"), "{}");
		run.Do("tap 170 650");
		Assert.False(Directory.Exists(data));
		run.Do("tap 320 200", "wait 1");
		Assert.Contains("MainFrameScene", run.Screen());
	}

	[Fact]
	public void PromotionCodeTestSendsTheTypedCodeToTheServiceServerOnceOnline()
	{
		using GameRun run = MainFrameTests.MainFrame(7);
		ToDebugMenu(run);
		run.Do("tap 475 680", "wait 1", "tap 320 480", "type ABCD-EFGH-IJKL-MNOP", "tap 320 360", "wait 1");
		string offline = run.Screen();
		Assert.Contains("text=\"ABCD-EFGH-IJKL-MNOP\"", offline);
		Assert.Contains("text=\"Go online now?\\n\"", offline);

		// With an id the game's server gave, the code goes to the service server, which knows no code.
		run.Do("tap 450 360", "wait 1");
		UserData.Instance.data.loginData.PlayerId = "100042";
		run.Do("tap 320 360", "wait 1");
		Assert.Contains("text=\"This code is not valid.\"", run.Screen());
		run.Do("tap 320 360", "wait 1", "tap 320 120", "wait 1");
		Assert.Contains("MainFrameScene", run.Screen());
	}

	// A downloaded GemsConfig whose runs of three (across and up, any colour) run these GM commands as match events.
	static void MatchEvents(GameRun run, params string[] commands)
	{
		JObject config = JObject.Parse(File.ReadAllText(ContentHelper.getSystemPathWithJson(1, (uint)ContentType.GemsConfig)));
		JArray events = new JArray();
		JArray ids = new JArray();
		for (int i = 0; i < commands.Length; i++)
		{
			string[] words = commands[i].Split(' ');
			events.Add(new JObject { ["id"] = "gm" + i, ["command"] = words[0], ["arguments"] = new JArray(words[1..]) });
			ids.Add("gm" + i);
		}
		JArray across = new JArray(), up = new JArray();
		for (int i = 0; i < 3; i++)
		{
			across.Add(new JObject { ["col"] = i, ["row"] = 0, ["attribute"] = 0 });
			up.Add(new JObject { ["col"] = 0, ["row"] = i, ["attribute"] = 0 });
		}
		config["matchdata"] = new JArray(new JObject { ["name"] = "gm_across", ["data"] = across, ["events"] = ids },
			new JObject { ["name"] = "gm_up", ["data"] = up, ["events"] = ids.DeepClone() });
		config["events"] = events;
		string path = ContentHelper.getDocumentPathWithJson(1, (uint)ContentType.GemsConfig);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, ContentHelper.encodeText(config.ToString(), "T3N1"));
	}

	// Through the level picker, whose check for updates reloads the contents, into level 18 (the tutorial level), past
	// its story, until it waits for the guided first move (a run of three).
	static void ToLevel(GameRun run)
	{
		ToDebugMenu(run);
		run.Do("tap 165 760", "wait 2", "tap 260 935", "wait 3", "tap 200 660", "wait 3", "tap 470 80", "wait 5");
		run.Do(TutorialBattle.ThroughStory);
		for (int i = 0; i < 20 && (SceneManager.instance.currentScene as LevelScene)?.lsFiniteStatMachine?.CurrentStateID != GalriVo.GameStateFramework.LSGameStateMachine.StateID.WaveInMoveTouch; i++)
			run.Do("wait 1");
	}

	[Fact]
	public void GmCommandsOfAMatchEventOpenTheMonkeyPanelAndKillEveryEnemy()
	{
		using GameRun run = MainFrameTests.MainFrame(7);
		MatchEvents(run, "SetMonkeyData 1", "KillAllEnemy");
		ToLevel(run);
		try
		{
			run.Do(TutorialBattle.DragAlong(TutorialBattle.Guided), "wait 2");
			string panel = run.Screen();
			Assert.Contains("GUI Box \"Moneky Data\"", panel);
			Assert.Contains("GUI TextField \"0.05\" [190,540 50x20]", panel);

			run.Do("tap 215 550", "type 0.3", "tap 110 345");
			Assert.Equal(0.3f, MonkeyController.monkeydata.Touch_Move_Speed);
			Assert.True(MonkeyController.monkeydata.isDirty);
			Assert.False(MonkeyController.IsEnabled);

			// Each run of three the falling gems make opens the panel again; its ENTER goes on.
			for (int i = 0; i < 10 && run.Screen().Contains("GUI Button \"ENTER\""); i++)
				run.Do("tap 110 345", "wait 1");
			run.Do("wait 5");
			string won = run.Screen();
			Assert.Contains("text=\"VICTORY\"", won);
			Assert.DoesNotContain("MonsterObject", won);
		}
		finally
		{
			MonkeyController.monkeydata.Touch_Move_Speed = MONKEY_CONFIG.TOUCH_MOVE_SPEED;
		}
	}

	[Fact]
	public void MonkeyTurnedOnByItsGmCommandPlaysTheLevelAndTheResultGoesOnByItself()
	{
		using GameRun run = MainFrameTests.MainFrame(7);
		MatchEvents(run, "enablemonkey 1");
		ToLevel(run);
		try
		{
			run.Do(TutorialBattle.DragAlong(TutorialBattle.Guided), "wait 2");
			Assert.True(MonkeyController.IsEnabled);

			// No more input: the monkey plays on, wins, and the result goes on to the episodes.
			bool result = false;
			for (int i = 0; i < 40 && !(SceneManager.instance.currentScene is MainFrameScene && run.Screen().Contains("EpisodeMenu")); i++)
			{
				run.Do("wait 3");
				result |= run.Screen().Contains("ResultMenu");
			}
			Assert.True(result);
			Assert.Contains("EpisodeMenu", run.Screen());
		}
		finally
		{
			MonkeyController.IsEnabled = false;
		}
	}

}
