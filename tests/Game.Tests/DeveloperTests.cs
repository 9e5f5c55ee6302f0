using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GalriVo.MonkeyFramework;
using Newtonsoft.Json.Linq;
using Xunit;

// The developer and QA tools, reached as the code reaches them: the debug menu from the drawer's Tardis held
// 3 s (the Debug build is the maker's development build), the level picker, the patch and promotion-code scenes, GM
// commands run by a content's match events and the monkey bot.
public class DeveloperTests
{
	// The drawer open, the Tardis at its foot held (the game times the 3 s with the wall clock).
	static string ToDebugMenu(GameRun run)
	{
		// A 4.5 s hold passes the 3 s that the game times.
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
		// Opening the debug menu switches special mode over.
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
		// The IMGUI button's rectangle. The tap at 260,935 lies inside 200..320 across and
		// 910..960 down.
		Assert.Contains("GUI Button \"check update\" [200,910 120x50]", picker);

		// The IMGUI button: the patch, then back to the picker.
		run.Do("tap 260 935");
		Assert.Contains("PatchScene", run.Screen());
		run.Do("wait 3");
		Assert.Contains("text=\"        20 : The Clock Heart\"", run.Screen());

		UserData.Instance.data.currentLevel = 20;
		// The level picked in the list overrides the 20 set above; the team menu opens for 18.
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
		// "+" at 470 and "-" at 170 step the thread count by one: 4 to 5, then to 3.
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
		// A file in Data, so Delete must remove the whole folder, not only an empty one.
		File.WriteAllText(Path.Combine(data, "T21N16.json"), "{}");
		run.Do("tap 170 650");
		Assert.False(Directory.Exists(data));
		// The start had downloaded the patch: deleted, the next Patch fetches it again.
		run.Do("tap 470 650", "wait 2");
		Assert.Contains("text=\"File downloaded: 2\"", run.Screen());
		run.Do("tap 320 200", "wait 1");
		Assert.Contains("MainFrameScene", run.Screen());
	}

	[Fact]
	public void PromotionCodeTestSendsTheTypedCodeToTheServiceServerOnceOnline()
	{
		using GameRun run = MainFrameTests.MainFrame(7);
		ToDebugMenu(run);
		run.Do("tap 475 680", "wait 1", "tap 320 480", "type ABCD-EFGH-IJKL-MNOP", "tap 320 360", "wait 1");

		// Signed in at the start, with an id the game's server gave, the code goes to the service server, which knows
		// no such code.
		string screen = run.Screen();
		Assert.Contains("text=\"ABCD-EFGH-IJKL-MNOP\"", screen);
		Assert.Contains("text=\"This code is not valid.\"", screen);
		run.Do("tap 320 360", "wait 1", "tap 320 120", "wait 1");
		Assert.Contains("MainFrameScene", run.Screen());
	}

	// A downloaded GemsConfig whose runs of three (across and up, any colour) run these GM commands as match events.
	static void MatchEvents(GameRun run, params string[] commands)
	{
		// Starts from the shipped GemsConfig and replaces only its match data and events. The file
		// goes to the documents path, so the next content load reads it instead of the shipped
		// one.
		JObject config = JObject.Parse(File.ReadAllText(ContentHelper.getSystemPathWithJson(1, (uint)ContentType.GemsConfig)));
		JArray events = new JArray();
		JArray ids = new JArray();
		for (int i = 0; i < commands.Length; i++)
		{
			string[] words = commands[i].Split(' ');
			// The first word is the command and the rest are its arguments. "KillAllEnemy" gets an
			// empty list.
			events.Add(new JObject { ["id"] = "gm" + i, ["command"] = words[0], ["arguments"] = new JArray(words[1..]) });
			ids.Add("gm" + i);
		}
		JArray across = new JArray(), up = new JArray();
		for (int i = 0; i < 3; i++)
		{
			across.Add(new JObject { ["col"] = i, ["row"] = 0, ["attribute"] = 0 });
			up.Add(new JObject { ["col"] = 0, ["row"] = i, ["attribute"] = 0 });
		}
		// Both shapes fire the same event ids. The second shape gets its own copy of the id list.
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
		// Up to 20 s for the level to wait for the first move.
		for (int i = 0; i < 20 && (SceneManager.instance.currentScene as LevelScene)?.lsFiniteStatMachine?.CurrentStateID != GalriVo.GameStateFramework.LSGameStateMachine.StateID.WaveInMoveTouch; i++)
			run.Do("wait 1");
	}

	// Reads the board off the screen and drags one gem onto a neighbour so that three of a colour line up.
	static string Move(string screen)
	{
		Dictionary<(int, int), int> board = new Dictionary<(int, int), int>();
		// A sprite's left top gives its cell: 138,218 is (1,2). That cell is dragged at 70 + 100c,
		// 50 + 100r = 170,250, the sprite's centre.
		foreach (Match m in Regex.Matches(screen, @"GemSprite \[(\d+),(\d+) 64x64\]\n\s*FSprite element=T3N1/gem(\d)"))
			board[((int.Parse(m.Groups[1].Value) - 38) / 100, (int.Parse(m.Groups[2].Value) - 18) / 100)] = int.Parse(m.Groups[3].Value);
		foreach ((int c, int r) cell in board.Keys)
		{
			// Only the right and lower neighbours, so each pair is tried once.
			foreach ((int c, int r) other in new[] { (cell.c + 1, cell.r), (cell.c, cell.r + 1) })
			{
				if (!board.ContainsKey(other))
					continue;
				// Swaps on a copy, so the board stays as it is for the next pair.
				Dictionary<(int, int), int> swapped = new Dictionary<(int, int), int>(board);
				swapped[cell] = board[other];
				swapped[other] = board[cell];
				foreach (KeyValuePair<(int, int), int> gem in swapped)
				{
					(int c, int r) = gem.Key;
					int g;
					// A swap is taken when any gem of the swapped board starts three of a kind, to
					// the right or down.
					if ((swapped.TryGetValue((c + 1, r), out g) && g == gem.Value && swapped.TryGetValue((c + 2, r), out g) && g == gem.Value) ||
						(swapped.TryGetValue((c, r + 1), out g) && g == gem.Value && swapped.TryGetValue((c, r + 2), out g) && g == gem.Value))
						return string.Format("drag {0} {1} {2} {3}", 70 + 100 * cell.c, 50 + 100 * cell.r, 70 + 100 * other.c, 50 + 100 * other.r);
				}
			}
		}
		// With no such move, a command that does nothing, so the caller still has one to run.
		return "wait 0";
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
			// Setting the monkey's data does not turn the monkey on.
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
			// The monkey data is static. Restoring its speed keeps later tests on the default.
			MonkeyController.monkeydata.Touch_Move_Speed = MONKEY_CONFIG.TOUCH_MOVE_SPEED;
		}
	}

	// The player's move turns the monkey on; with no more input it plays on, wins, the result goes on by itself to the
	// episodes, and the monkey from there into a level again.
	static void MonkeyWinsAndPlaysOn(GameRun run, string move)
	{
		run.Do(move, "wait 2");
		Assert.True(MonkeyController.IsEnabled);
		bool result = false;
		// At most 40 waits of 3 s, until the result was seen and a level has started again.
		for (int i = 0; i < 40 && !(result && SceneManager.instance.currentScene is LevelScene); i++)
		{
			run.Do("wait 3");
			if (!result && run.Screen().Contains("ResultMenu"))
			{
				// The draws from the result on (the monkey's picks of a team) follow one seed, whatever the level drew.
				UnityEngine.Random.seed = 2;
				result = true;
			}
		}
		Assert.True(result);
		Assert.IsType<LevelScene>(SceneManager.instance.currentScene);
		// A frame more, so that the level has started before the run ends it.
		run.Do("wait 1");
	}

	[Fact]
	public void MonkeyTurnedOnByItsGmCommandPlaysTheLevelAndGoesOnToTheNextOpenLevel()
	{
		using GameRun run = MainFrameTests.MainFrame(7);
		MatchEvents(run, "enablemonkey 1");
		ToLevel(run);
		try
		{
			// The guided move turns the monkey on; it goes on from the episodes to the next open level with the team in use.
			MonkeyWinsAndPlaysOn(run, TutorialBattle.DragAlong(TutorialBattle.Guided));
			Assert.Equal(19u, UserData.Instance.data.currentLevel);
			// The monkey plays with the team in use.
			Assert.Equal(UserData.Instance.data.team_data.GetSelectTeam(), UserData.Instance.data.team_data.SpecialTeam);
		}
		finally
		{
			MonkeyController.IsEnabled = false;
		}
	}

	[Fact]
	public void MonkeyOptionsReplayTheSameLevelWithATeamPickedAtRandomFromTheBag()
	{
		// The player comes back to a GemsConfig whose matches turn the monkey on.
		GameRun saved = MainFrameTests.SavedPlayer(7, data => data.levelProgressData.progress["Season 7"] = new[] { 0, 2 });
		MatchEvents(saved, "enablemonkey 1");
		using GameRun run = new GameRun(saved.DataPath);
		// The sign-in and 3 s more, repeated after each reload below.
		string[] toMainFrame = GameRun.SignIn.Append("wait 3").ToArray();
		run.Do(toMainFrame);
		// All companions, then all doctors, each with its reload to the main frame.
		ToDebugMenu(run);
		run.Do("tap 320 850", "wait 1", "tap 475 520", "wait 1", "tap 320 360");
		run.Do(toMainFrame);
		ToDebugMenu(run);
		run.Do("tap 320 850", "wait 1", "tap 165 520", "wait 1", "tap 320 360");
		run.Do(toMainFrame);
		// Monkey doctors, companions, same level: Yes to each.
		ToDebugMenu(run);
		run.Do("tap 320 850", "wait 1", "tap 165 760", "wait 1", "tap 190 360", "wait 1", "tap 475 760", "wait 1", "tap 190 360",
			"wait 1", "tap 165 680", "wait 1", "tap 190 360", "wait 1", "tap 110 850", "wait 1", "tap 165 600", "wait 3");
		BagData bag = UserData.Instance.data.bag_data;
		Assert.Equal(3, bag.DoctorUnit.Count);
		Assert.Equal(3, bag.CompanionUnit.Count);

		// Static Corridors with the team in use (the Wanderer, Mira Holt), a move, then the monkey plays on.
		run.Do("tap 15 480", "wait 1", "tap 120 780", "wait 2", "tap 320 710", "wait 2", "tap 320 600", "wait 2", "tap 550 40", "wait 8");
		try
		{
			MonkeyWinsAndPlaysOn(run, Move(run.Screen()));
			Assert.Equal(19u, UserData.Instance.data.currentLevel);
			uint[] team = UserData.Instance.data.team_data.SpecialTeam;
			// The player's team in use stays as it was; only the monkey's team is drawn.
			Assert.Equal(new uint[] { 15, 29, 0, 0, 0, 0 }, UserData.Instance.data.team_data.GetSelectTeam());
			// Another doctor and another companion of the bag (as this seed draws them); the empty slots stay empty.
			Assert.NotEqual(15u, team[0]);
			Assert.Contains(bag.DoctorUnit, unit => unit.id == team[0]);
			Assert.NotEqual(29u, team[1]);
			Assert.Contains(bag.CompanionUnit, unit => unit.id == team[1]);
			Assert.Equal(new uint[] { 0, 0, 0, 0 }, team[2..]);
		}
		finally
		{
			MonkeyController.IsEnabled = false;
			// These flags are static. They are cleared even when the test fails.
			MonkeyController.RandomizeDoctors = MonkeyController.RandomizeCompanions = MonkeyController.PlaySameLevel = false;
		}
	}

}
