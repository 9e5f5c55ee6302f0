using System.Collections.Generic;
using System.Linq;
using GalriVo.ComboSys;
using GalriVo.GemFramework;
using UnityEngine;
using Xunit;

// The gem board's rules through a real LevelScene of level 19, started as LoadingScene.StartTutorial starts a level.
// The level's start stops at SetupUI (no UIdata, GamePlayLayout nor effect TextComboJumping yet) and its waves need
// UIdata's monster HP bars, so the player can't drag on it: the test ends the start as the scene does
// (CreateGamePlaySys, Update on SignalUpdate), fills the board as FirstInGame does (FillEmptySpaces(6)), and moves a
// gem with the scene's own touch handlers, from which the level's state machine runs the move (13 GemMove,
// 6 CheckPath, 7 DestoryPath, 20 fill, ... 19).
public class GemBoardTests
{
	static readonly uint Cols = DWGemManager.BOARD_COLUMNS, Rows = DWGemManager.BOARD_ROWS;

	[Fact]
	public void MoveMakingRunDestroysAndRefills_MoveMakingNoneChangesNothingElse()
	{
		using var run = new GameRun();
		DWGemManager.Instance.Release();
		GemComboManager.Instance.Release();
		ContentManager.instance.release();
		UserData.Instance.data = new Data();
		foreach (ContentType type in new[] { ContentType.LevelFlow, ContentType.Config, ContentType.GemsConfig })
			ContentManager.instance.addLoadFile(type, true);
		ContentManager.instance.load(false, true);
		run.Do("wait 1");
		// The font comes from the title's layout (LoadingMenu's UIFont list).
		Futile.atlasManager.LoadFont("FontDroid32", "Fonts/FontDroid32", "Fonts/FontDroid32", 0, 0);

		Data data = UserData.Instance.data;
		data.selectedSeason = "Season 7";
		data.currentLevel = 19;
		data.bag_data.AddNewUnit(BagData.DefaultDoctorID, false, false);
		data.bag_data.AddNewUnit(BagData.DefaultCompanionID, false, false);
		LevelScene scene = new LevelScene();
		SceneManager.instance.goScene(scene);
		run.Do("wait 5");
		Assert.Single(scene.levelBuilder.Levels);
		Assert.True(scene.lsFiniteStatMachine == null, "the level now starts: drag through run.Do(\"drag ...\") instead");
		scene.CreateGamePlaySys();
		Futile.instance.SignalUpdate += scene.Update;
		try
		{
			Play(run, scene);
		}
		finally
		{
			// Leaving the level (goScene) releases what it made: the board, combos, skills, ...
			scene.End();
			scene.RemoveFromContainer();
		}
	}

	static void Play(GameRun run, LevelScene scene)
	{
		scene.lsFiniteStatMachine.JumpToState(GalriVo.GameStateFramework.LSGameStateMachine.StateID.WaveNoWork);

		Random.seed = 3;
		Assert.True(scene.FillEmptySpaces(6));
		scene.MoveGems();
		run.Do("wait 2");
		uint[,] before = Board();
		Assert.Empty(Runs(Types(before)));

		// A move that makes no run: the two gems trade places, nothing is destroyed, the move ends at 19.
		(uint c, uint r) = FindSwap(before, false);
		Assert.Equal(new[] { 13, 6, 19 }, Move(run, scene, c, r));
		uint[,] after = Board();
		(before[c, r], before[c + 1, r]) = (before[c + 1, r], before[c, r]);
		Assert.Equal(before, after);
		Assert.Equal(30, DWGemManager.Instance.gemSprites.Count);

		// A move that makes a run of three: its gems are destroyed, the gems above fall, new ones fill the top.
		before = after;
		(c, r) = FindSwap(before, true);
		(before[c, r], before[c + 1, r]) = (before[c + 1, r], before[c, r]);
		List<(uint col, uint row)> runCells = Runs(Types(before)).Single();
		Assert.Equal(new[] { 13, 6, 7, 20, 6, 19 }, Move(run, scene, c, r));
		after = Board();
		Assert.Equal(30, DWGemManager.Instance.gemSprites.Count);
		foreach ((uint col, uint row) in runCells)
			Assert.False(DWGemManager.Instance.gems.ContainsKey(before[col, row]));
		for (uint col = 0; col < Cols; col++)
		{
			List<uint> kept = new List<uint>();
			for (uint row = 0; row < Rows; row++)
				if (!runCells.Contains((col, row)))
					kept.Add(before[col, row]);
			for (uint row = 0; row < Rows; row++)
			{
				if (row < kept.Count)
					Assert.Equal(kept[(int)row], after[col, row]);
				else
					Assert.DoesNotContain(after[col, row], before.Cast<uint>());
			}
		}
	}

	// Drags the gem at (c, r) onto its right neighbour through LevelScene's touch handlers, a frame a step as the
	// player does, and runs the level until the move ends (19); returns the states the move went through.
	static int[] Move(GameRun run, LevelScene scene, uint c, uint r)
	{
		var machine = scene.lsFiniteStatMachine;
		Vector2 from = scene.PositionGem((int)c, (int)r);
		Assert.True(scene.onTouchBegan(new FTouch { position = from }));
		for (int step = 1; step <= 5; step++)
		{
			scene.onTouchMoved(new FTouch { position = from + new Vector2(20f * step, 0f) });
			UnityEngine.PlayerLoop.Frame();
		}
		scene.onTouchEnded(new FTouch { position = from + new Vector2(100f, 0f) });
		List<int> states = new List<int> { machine.CurrentStateID };
		for (int frame = 0; frame < 300 && machine.CurrentStateID != 19; frame++)
		{
			UnityEngine.PlayerLoop.Frame();
			if (machine.CurrentStateID != states[states.Count - 1])
				states.Add(machine.CurrentStateID);
		}
		machine.JumpToState(GalriVo.GameStateFramework.LSGameStateMachine.StateID.WaveNoWork);
		run.Do("wait 1");
		return states.ToArray();
	}

	static uint[,] Board()
	{
		uint[,] board = new uint[Cols, Rows];
		for (uint c = 0; c < Cols; c++)
			for (uint r = 0; r < Rows; r++)
			{
				board[c, r] = DWGemManager.Instance.gemBoard.GetGemAtColRow(c, r);
				Assert.NotNull(DWGemManager.Instance.FindGemWithEID(board[c, r]));
			}
		return board;
	}

	static uint[,] Types(uint[,] board)
	{
		uint[,] types = new uint[Cols, Rows];
		for (uint c = 0; c < Cols; c++)
			for (uint r = 0; r < Rows; r++)
				types[c, r] = DWGemManager.Instance.gemtypes[board[c, r]].types.Single();
		return types;
	}

	// The runs of three or more of one colour in a row or a column.
	static List<List<(uint, uint)>> Runs(uint[,] t)
	{
		var runs = new List<List<(uint, uint)>>();
		for (uint c = 0; c < Cols; c++)
			for (uint r = 0; r < Rows; r++)
			{
				if (c == 0 || t[c - 1, r] != t[c, r])
					AddRun(runs, Enumerable.Range((int)c, (int)(Cols - c)).Select(i => ((uint)i, r))
						.TakeWhile(p => t[p.Item1, r] == t[c, r]));
				if (r == 0 || t[c, r - 1] != t[c, r])
					AddRun(runs, Enumerable.Range((int)r, (int)(Rows - r)).Select(i => (c, (uint)i))
						.TakeWhile(p => t[c, p.Item2] == t[c, r]));
			}
		return runs;
	}

	static void AddRun(List<List<(uint, uint)>> runs, IEnumerable<(uint, uint)> cells)
	{
		if (cells.Count() >= 3)
			runs.Add(cells.ToList());
	}

	// The first swap of a gem with its right neighbour that makes exactly one run of three (or none).
	static (uint, uint) FindSwap(uint[,] board, bool makesRun)
	{
		uint[,] t = Types(board);
		for (uint r = 0; r < Rows; r++)
			for (uint c = 0; c + 1 < Cols; c++)
			{
				(t[c, r], t[c + 1, r]) = (t[c + 1, r], t[c, r]);
				var runs = Runs(t);
				(t[c, r], t[c + 1, r]) = (t[c + 1, r], t[c, r]);
				if (makesRun ? runs.Count == 1 && runs[0].Count == 3 : runs.Count == 0)
					return (c, r);
			}
		throw new Xunit.Sdk.XunitException("no such swap on this board");
	}
}
