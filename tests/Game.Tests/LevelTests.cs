using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GalriVo.CharacterFramework;
using GalriVo.GameStateFramework;
using GalriVo.GemFramework;
using GalriVo.GeneralComponents;
using GalriVo.MonsterFramework;
using GalriVo.Utility.Tools;
using Xunit;

// A level played through the player: drags on the board (cell (col,row) centred at 70 + 100 col, 50 + 100 row), taps on
// the team and the boxes. The drags are aimed by reading the board the game dealt (from a seeded UnityEngine.Random).
public class LevelTests
{
	static LevelScene Scene
	{
		// Null once the scene is no longer a level, which ends Play's loop.
		get { return SceneManager.instance.currentScene as LevelScene; }
	}

	static int State
	{
		get { return Scene.lsFiniteStatMachine.CurrentStateID; }
	}

	// A first run into the tutorial battle (level 18), past its story, on its seeded board.
	static GameRun Tutorial()
	{
		return new TutorialBattle().Run;
	}

	// A player past the tutorials goes from the main frame into the level with the tutorial's team, as
	// TeamSelectionMenu.OnPlay starts it; choices made outside the level (perks) come with the save.
	static GameRun Level(uint level, int seed, System.Action<Data> choose = null)
	{
		GameRun run = MainFrameTests.MainFrame(7, choose);
		UserData.Instance.data.currentLevel = level;
		// Seeded before the level starts, so the board dealt is the same on every run.
		UnityEngine.Random.seed = seed;
		SceneManager.instance.setSceneAlign(SceneManager.SceneHorizonalAlign.Center, SceneManager.SceneVerticalAlign.Bottom);
		SceneManager.instance.goScene(new LevelScene());
		run.Do("wait 8");
		Assert.Equal(LSGameStateMachine.StateID.WaveInMoveTouch, State);
		// Its XML assets (testGemdata, DialogStoryData for a level whose content has no story) are there.
		Assert.DoesNotContain("no XML asset", run.Log.ToString());
		return run;
	}

	static int Color(int col, int row)
	{
		uint eid = DWGemManager.Instance.gemBoard.GetGemAtColRow((uint)col, (uint)row);
		GemType type;
		// -1 for a cell whose gem has no type.
		return DWGemManager.Instance.gemtypes.TryGetValue(eid, out type) ? (int)type.types[0] : -1;
	}

	static bool Free(int col, int row)
	{
		uint eid = DWGemManager.Instance.gemBoard.GetGemAtColRow((uint)col, (uint)row);
		return GemState.IsGemTouchable(eid) && GemState.IsGemMoveable(eid);
	}

	// Whether three of a colour (of colours, when given) line up.
	static bool LinesUpThree(int[,] g, int[] colours)
	{
		// A cell counts only with a colour above 0. c < 4 and r < 3 keep the two neighbours
		// checked on the 6 by 5 board.
		for (int c = 0; c < 6; c++)
			for (int r = 0; r < 5; r++)
				if (g[c, r] > 0 && (colours == null || colours.Contains(g[c, r]))
					&& ((c < 4 && g[c, r] == g[c + 1, r] && g[c, r] == g[c + 2, r]) || (r < 3 && g[c, r] == g[c, r + 1] && g[c, r] == g[c, r + 2])))
					return true;
		return false;
	}

	// A drag of a free gem along up to four free neighbours that lines up three of a colour (of colours, when given),
	// or (match false) none.
	static string Move(bool match, int[] colours = null)
	{
		// A copy of the colours: Search swaps in it and swaps back, the board is never touched.
		int[,] g = new int[6, 5];
		for (int c = 0; c < 6; c++)
			for (int r = 0; r < 5; r++)
				g[c, r] = Color(c, r);
		// Shortest drags first, up to four steps.
		for (int steps = 1; steps <= 4; steps++)
			for (int c = 0; c < 6; c++)
				for (int r = 0; r < 5; r++)
				{
					List<(int, int)> path = new List<(int, int)> { (c, r) };
					string drag = Free(c, r) ? Search(g, path, steps, match, colours) : null;
					if (drag != null)
						return drag;
				}
		return null;
	}

	static string Search(int[,] g, List<(int, int)> path, int steps, bool match, int[] colours)
	{
		(int c, int r) = path[path.Count - 1];
		foreach ((int dc, int dr) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
		{
			int c2 = c + dc, r2 = r + dr;
			// Never off the board, back onto the path, or onto a gem that is locked or not
			// touchable.
			if (c2 < 0 || c2 > 5 || r2 < 0 || r2 > 4 || path.Contains((c2, r2)) || !Free(c2, r2))
				continue;
			(g[c, r], g[c2, r2]) = (g[c2, r2], g[c, r]);
			path.Add((c2, r2));
			string drag = null;
			if (path.Count > steps)
				drag = LinesUpThree(g, match ? colours : null) == match ? "drag " + string.Join(" ", path.Select(p => (70 + 100 * p.Item1) + " " + (50 + 100 * p.Item2))) : null;
			else
				drag = Search(g, path, steps, match, colours);
			// Undone in reverse, so the grid is as it was when this returns.
			path.RemoveAt(path.Count - 1);
			(g[c, r], g[c2, r2]) = (g[c2, r2], g[c, r]);
			if (drag != null)
				return drag;
		}
		return null;
	}

	// One move, then the level plays it out until it waits for the next one (or leaves it).
	public static void Play(GameRun run, bool match, int[] colours = null)
	{
		// Given colours first, then any colour, then the opposite kind of move when no such drag
		// exists.
		run.Do(Move(match, colours) ?? Move(match) ?? Move(!match));
		// At most 600 waits of 0.034 s, about 20 s of play.
		for (int frames = 0; frames < 600 && Scene != null && State != LSGameStateMachine.StateID.WaveInMoveTouch && State != LSGameStateMachine.StateID.GameOver; frames++)
			run.Do("wait 0.034");
	}

	static int MonstersHp()
	{
		return DWMonsterManager.Instance.monsterObjects.Sum(m => DWMonsterManager.Instance.GetEnitybyEID<MonsterHealth>(m.EID).Hp);
	}

	static CharacterAbility.data Ability(int member)
	{
		// The first ability of that team member.
		return DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(DWCharacterManager.Instance.characterObjects[member].EID).datas[0];
	}

	static bool BoardIsFull()
	{
		for (uint c = 0; c < 6; c++)
			for (uint r = 0; r < 5; r++)
				if (DWGemManager.Instance.gemBoard.GetGemAtColRow(c, r) == GemBoard.EMPTY_CELL)
					return false;
		return true;
	}

	[Fact]
	public void AMoveThatMatchesHitsTheMonstersByColourAndOneThatDoesNotStillEndsTheTurn()
	{
		using TutorialBattle level = new TutorialBattle(guide: false);
		GameRun run = level.Run;
		Assert.Equal(30, Regex.Matches(run.Screen(), "GemSprite").Count);
		int monstersHp = MonstersHp();

		// The team is red (the doctor) and yellow: the guided first move lines up three red.
		level.Drag(TutorialBattle.Guided);
		Assert.True(MonstersHp() < monstersHp);
		Assert.True(Scene.inLevelTotalCombo >= 1);
		Assert.True(BoardIsFull());
		Assert.Equal(30, Regex.Matches(run.Screen(), "GemSprite").Count);
		Assert.Equal(1, Ability(0).NowRound);

		// The move without a match is a turn all the same: no combo, no hit, the abilities charge, the monsters count.
		int combos = Scene.inLevelTotalCombo;
		monstersHp = MonstersHp();
		// Until the monsters hurt the team, which must happen within the fourth move.
		for (int move = 2; Scene.playerHp == Scene.playMaxHp; move++)
		{
			Play(run, false);
			Assert.Equal(combos, Scene.inLevelTotalCombo);
			Assert.Equal(monstersHp, MonstersHp());
			// The charge counts one a move up to 4: move 2 gives 2, move 5 still 4.
			Assert.Equal(System.Math.Min(move, 4), Ability(1).NowRound);
			Assert.True(move < 5);
		}
		Assert.Contains("text=\"" + Scene.playerHp + "/" + Scene.playMaxHp + "\"", run.Screen());
	}

	[Fact]
	public void MonsterAbilitiesPoisonTheTeamAndLockGemsUntilTheirTurnsRunOut()
	{
		using GameRun run = Level(20, 1);
		uint doctor = DWCharacterManager.Instance.characterObjects[0].EID;
		Play(run, false);
		Play(run, false);
		Assert.True(PoisonState.IsPoison(doctor));
		Assert.Contains("element=T54N303/image.png", run.Screen());
		int hp = Scene.playerHp;
		Play(run, false);
		// Poison costs at least 9 hp on top of the monsters' hits.
		Assert.True(Scene.playerHp <= hp - 9);
		Play(run, false);
		Assert.False(PoisonState.IsPoison(doctor));

		List<GemState> locks = DWGemManager.Instance.gemStates.Values.Where(s => s.stateType == GemState.StateType.DoNotMove).ToList();
		Assert.Equal(3, locks.Count);
		Assert.Equal(3, Regex.Matches(run.Screen(), "element=gem_lock").Count);
		// A drag from a locked gem is no move.
		int cell = Enumerable.Range(0, 30).First(i => !Free(i % 6, i / 6));
		int x = 70 + 100 * (cell % 6), y = 50 + 100 * (cell / 6);
		// Rightwards unless the cell is in the last column.
		run.Do("drag " + x + " " + y + " " + (x < 500 ? x + 100 : x - 100) + " " + y, "wait 1");
		Assert.Equal(LSGameStateMachine.StateID.WaveInMoveTouch, State);
		Assert.Equal(3, locks.Count(s => s.stateType == GemState.StateType.DoNotMove));
		Play(run, false);
		Play(run, false);
		Assert.DoesNotContain(locks, s => s.stateType != GemState.StateType.Normal);
		Assert.DoesNotContain("element=gem_lock", run.Screen());
	}

	[Fact]
	public void ACharacterWhoseAbilityIsChargedOpensAbilityUseBoxWhoseUseRunsItsSkill()
	{
		using GameRun run = Tutorial();
		run.Do("tap 70 586");
		// Not yet charged: a tap on the portrait opens nothing.
		Assert.DoesNotContain("AbilityUseBox", run.Screen());
		for (int move = 0; move < 5; move++)
			Play(run, false);
		Assert.Contains("element=portrait_eff", run.Screen());

		run.Do("tap 70 586");
		string box = run.Screen();
		Assert.Contains("AbilityUseBox", box);
		Assert.Contains("text=\"Temporal Surge\"", box);
		// This answer closes the box and leaves the ability charged.
		run.Do("tap 450 340");
		Assert.DoesNotContain("AbilityUseBox", run.Screen());
		Assert.True(Ability(0).isReady);

		List<int> hps = DWMonsterManager.Instance.monsterObjects.Select(m => DWMonsterManager.Instance.GetEnitybyEID<MonsterHealth>(m.EID).Hp).ToList();
		run.Do("tap 70 586", "tap 190 340", "wait 3");
		List<int> after = DWMonsterManager.Instance.monsterObjects.Select(m => DWMonsterManager.Instance.GetEnitybyEID<MonsterHealth>(m.EID).Hp).ToList();
		Assert.Equal(hps.Count, after.Count);
		Assert.All(Enumerable.Range(0, hps.Count), i => Assert.True(after[i] < hps[i]));
		// Using it sets the charge back to 0.
		Assert.Equal(0, Ability(0).NowRound);
		Assert.Equal(LSGameStateMachine.StateID.WaveInMoveTouch, State);
		Assert.DoesNotContain("AbilityUseBox", run.Screen());
	}

	[Fact]
	public void AChosenPerkChangesTheBattleAsItsCommandSays()
	{
		// Perks / Fortune / Sturdy: AddBaseAttr hp 0.2 on the team's 120 + 60.
		using GameRun run = Level(19, 1, data => data.ChosePerk.ListData.Add(new ChosePerkList.SavePerkData(1, 1, 2)));
		// (120 + 60) × 1.2 = 216.
		Assert.Contains("text=\"216/216\"", run.Screen());
	}

	[Fact]
	public void ClearedWavesDropTheirGiftsAndBringTheNextTheLastWinsTheLevel()
	{
		using GameRun run = Level(19, 1);
		// The drone drops a red time fragment where it falls; it flies to the team when the wave is cleared.
		bool shown = false;
		for (int move = 0; Scene.CurrWaveIndex == 1; move++)
		{
			Play(run, true);
			if (Scene.CurrWaveIndex == 1 && UserData.Instance.data.giftdatalist.Count > 0)
				shown |= run.Screen().Contains("element=icon_gift");
			// Forty moves at most to clear the wave.
			Assert.True(move < 40);
		}
		Assert.True(shown);
		Assert.Equal(2u, Scene.CurrWaveIndex);
		Assert.Equal(105, MonstersHp());
		Assert.Equal(new uint[] { 37, 42 }, UserData.Instance.data.giftdatalist.Select(gift => gift.GiftInfo.id).OrderBy(id => id));

		for (int move = 0; Scene != null; move++)
		{
			Play(run, true);
			Assert.True(move < 60);
		}
		run.Do("wait 10");
		string result = run.Screen();
		Assert.Contains("ResultMenu", result);
		Assert.Contains("text=\"Static Corridors\"", result);
		Assert.Contains("text=\"Mira Holt\"", result);
		Assert.True(UserData.Instance.data.bag_data.GetItemByID(37).count >= 1);
		Assert.True(UserData.Instance.getUnitByID(29).exp > 0 || UserData.Instance.getUnitByID(29).level > 1);

		run.Do("tap 320 50", "wait 2");
		Assert.Contains("text=\"Time Fragments\"", run.Screen());
		run.Do("tap 320 50", "wait 2");
		Assert.Contains("EpisodeMenu", run.Screen());
	}

	[Fact]
	public void LosingOffersACrystalToGoOnOtherwiseTheLevelIsLeftForTheEpisodes()
	{
		using GameRun run = Level(19, 1);
		UserData.Instance.data.bag_data.AddItem(45u, 1);
		// With hp 1 the next hit ends the level.
		Scene.playerHp = 1;
		while (State != LSGameStateMachine.StateID.GameOver)
			Play(run, false);
		run.Do("wait 4");
		string box = run.Screen();
		Assert.Contains("UICrystalMessageBox", box);
		Assert.Contains("text=\"1\"", box);
		run.Do("tap 190 360", "wait 1");
		Assert.Equal(LSGameStateMachine.StateID.WaveInMoveTouch, State);
		Assert.Equal(Scene.playMaxHp, Scene.playerHp);
		// Going on spends the one item added above: its count goes from 1 to 0.
		Assert.Equal(0, UserData.Instance.data.bag_data.GetItemByID(45).count);

		// None left now, so the second loss gives the fallen message instead.
		Scene.playerHp = 1;
		while (State != LSGameStateMachine.StateID.GameOver)
			Play(run, false);
		run.Do("wait 4");
		Assert.Contains("text=\"Your team has fallen.\"", run.Screen());
		run.Do("tap 320 360", "wait 1");
		Assert.Contains("EpisodeMenu", run.Screen());
	}

	[Fact]
	public void PauseAsksBeforeLeavingAndYesLeavesForTheEpisodes()
	{
		using GameRun run = Level(19, 1);
		run.Do("tap 40 930");
		Assert.Contains("text=\"Leave the level at wave 1 of 2?\"", run.Screen());
		run.Do("tap 450 360", "wait 1");
		Assert.DoesNotContain("MessageBox", run.Screen());
		Play(run, true);

		// The back key asks as the pause button does.
		run.Do("back");
		Assert.Contains("text=\"Leave the level at wave 1 of 2?\"", run.Screen());
		run.Do("tap 190 360", "wait 1");
		Assert.Contains("EpisodeMenu", run.Screen());
	}
}
