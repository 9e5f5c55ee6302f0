using System;
using System.Collections.Generic;
using System.Linq;
using GalriVo.CharacterFramework;
using GalriVo.GameStateFramework;
using GalriVo.GemFramework;
using GalriVo.GeneralComponents;
using GalriVo.MonsterFramework;
using GalriVo.Utility.Tools;
using Xunit;

// The tutorial battle as the player's first run starts it (title, sign-in, LoadingScene.StartTutorial): level
// 18, the Wanderer (red, attack 11) and Mira Holt (yellow, 7), 180 HP, against a red Clockwork Drone (40 HP, attack 5
// every 3 turns) and a blue Static Wisp (30 HP, attack 4 every 2 turns). The story deals the board of testGemdata and
// opens the guided first move, which the player makes (unless guide is false); Random is seeded once the board is
// dealt, so the gems that fill it after a move are the same each run (the moves the tests need are found on it).
// Moves are the player's drags.
public sealed class TutorialBattle : IDisposable
{
	public static readonly uint Cols = DWGemManager.BOARD_COLUMNS, Rows = DWGemManager.BOARD_ROWS;
	/// <summary>
	/// FindMove's moves and the HP numbers below are worked out on the gems this seed deals.
	/// Another seed can give other moves, or none.
	/// </summary>
	const int Seed = 2;
	// The tutorial level's story: a tap on its dialog for each of its three lines. Guided: the first move it then shows,
	// the red gem at (0,1) dragged along its arrow to (2,1).
	public static readonly string[] ThroughStory = { "tap 320 150", "wait 0.5", "tap 320 150", "wait 0.5", "tap 320 150", "wait 1" };
	public static readonly (uint col, uint row)[] Guided = { (0, 1), (1, 1), (2, 1) };

	public readonly GameRun Run;
	public readonly LevelScene Scene;
	public readonly MonsterObject Drone, Wisp;

	// beforeStart: what the player's data folder and save hold before the game loads its content.
	public TutorialBattle(Action<string> beforeStart = null, bool guide = true)
	{
		Run = new GameRun();
		beforeStart?.Invoke(Run.DataPath);
		Run.Do(GameRun.SignIn);
		Run.Do("wait 5");
		Scene = (LevelScene)SceneManager.instance.currentScene;
		// Seeded once the story has dealt its board (whose fall seeds Random with the time): what ran before then leaves
		// no trace on the gems that fill it.
		UnityEngine.Random.seed = Seed;
		// The level's story (its three lines) holds the board until the player has tapped through it.
		Run.Do(ThroughStory);
		Assert.False(GalriVo.Utility.Tools.Singleton<GalriVo.DialogStoryFramework.DialogStorySys>.Instance.isLockGamePlayTouch);
		Assert.Equal(LSGameStateMachine.StateID.WaveInMoveTouch, Scene.lsFiniteStatMachine.CurrentStateID);
		// Each monster is found by its starting HP. Single fails the test unless exactly one
		// monster has that HP.
		Drone = DWMonsterManager.Instance.monsterObjects.Single(m => Hp(m) == 40);
		Wisp = DWMonsterManager.Instance.monsterObjects.Single(m => Hp(m) == 30);
		if (guide)
			Drag(Guided);
	}

	public static int Hp(MonsterObject monster)
	{
		return DWMonsterManager.Instance.GetEnitybyEID<MonsterHealth>(monster.EID).Hp;
	}

	// The player taps the monster to aim at it (in its sprite's stage rectangle, drone 340-500 x 748-908, wisp 460-620,
	// where the other's does not reach).
	public void Pick(MonsterObject monster)
	{
		// 828 is the middle of both sprites' heights, (748 + 908) / 2. Any monster that is not the
		// drone is tapped at 580.
		Run.Do($"tap {(monster == Drone ? 380 : 580)} 828");
		Assert.Equal(monster.EID, Scene.battleSys.pickedMonsterEID);
	}

	// The player drags a gem through these cells (centres at 70 + 100 col, 50 + 100 row); the level runs the move
	// and its battle round until the player may move again (3) or the team is down (8). Returns the level's states
	// from the move on.
	public int[] Drag((uint col, uint row)[] cells)
	{
		var machine = Scene.lsFiniteStatMachine;
		Run.Do(DragAlong(cells));
		List<int> states = new List<int> { machine.CurrentStateID };
		// 900 frames is the cap, so a move that never ends fails the test instead of hanging it.
		for (int frame = 0; states.Last() != LSGameStateMachine.StateID.WaveInMoveTouch && states.Last() != LSGameStateMachine.StateID.GameOver; frame++)
		{
			Assert.True(frame < 900, "the move does not end: " + string.Join(",", states));
			UnityEngine.PlayerLoop.Frame();
			// A state is recorded only when it changes, so the array lists transitions rather than
			// frames.
			if (machine.CurrentStateID != states.Last())
				states.Add(machine.CurrentStateID);
		}
		return states.ToArray();
	}

	// Matching moves, played out, until the level is won.
	public void Win()
	{
		for (int move = 0; SceneManager.instance.currentScene is LevelScene; move++)
		{
			LevelTests.Play(Run, true);
			// The loop ends when the level scene is left. Forty moves is the cap.
			Assert.True(move < 40);
		}
	}

	public static string DragAlong((uint col, uint row)[] cells)
	{
		// For example, Guided gives "drag 70 150 170 150 270 150".
		return "drag" + string.Concat(cells.Select(cell => $" {70 + 100 * cell.col} {50 + 100 * cell.row}"));
	}

	// The gems on the board (col, row) by EID, and by colour.
	public static uint[,] Board()
	{
		uint[,] board = new uint[Cols, Rows];
		for (uint c = 0; c < Cols; c++)
			for (uint r = 0; r < Rows; r++)
				board[c, r] = DWGemManager.Instance.gemBoard.GetGemAtColRow(c, r);
		return board;
	}

	public static uint[,] Colours(uint[,] board)
	{
		uint[,] colours = new uint[Cols, Rows];
		for (uint c = 0; c < Cols; c++)
			for (uint r = 0; r < Rows; r++)
				colours[c, r] = DWGemManager.Instance.gemtypes[board[c, r]].types.Single();
		return colours;
	}

	// The runs of three or more of one colour (0: no gem known) in a row or a column.
	public static List<List<(uint col, uint row)>> Runs(uint[,] t)
	{
		var runs = new List<List<(uint, uint)>>();
		for (uint c = 0; c < Cols; c++)
			for (uint r = 0; r < Rows; r++)
			{
				if (t[c, r] == 0)
					continue;
				// A run starts only where the cell to the left differs. Each row run is then
				// listed once, whole: four in a row is one run of four, not two of three.
				if (c == 0 || t[c - 1, r] != t[c, r])
					AddRun(runs, Enumerable.Range((int)c, (int)(Cols - c)).Select(i => ((uint)i, r)).TakeWhile(p => t[p.Item1, r] == t[c, r]));
				// The same holds for columns, with the cell below.
				if (r == 0 || t[c, r - 1] != t[c, r])
					AddRun(runs, Enumerable.Range((int)r, (int)(Rows - r)).Select(i => (c, (uint)i)).TakeWhile(p => t[c, p.Item2] == t[c, r]));
			}
		return runs;
	}

	static void AddRun(List<List<(uint, uint)>> runs, IEnumerable<(uint, uint)> cells)
	{
		if (cells.Count() >= 3)
			runs.Add(cells.ToList());
	}

	// A drag on the board now, through at most 4 neighbouring cells (the dragged gem trades places with each), that
	// makes no run (no colour given), or exactly one run of three, of one of these colours, and no run among the gems
	// that then fall.
	public static (uint col, uint row)[] FindMove(params uint[] colours)
	{
		uint[,] t = Colours(Board());
		// Length counts trades, so a path has length + 1 cells. Shorter drags are tried first, row
		// by row, so the same board always gives the same move.
		for (int length = 1; length <= 4; length++)
			for (uint r = 0; r < Rows; r++)
				for (uint c = 0; c < Cols; c++)
				{
					var path = FindPath(t, colours, new List<(uint, uint)> { (c, r) }, length);
					if (path != null)
						return path.ToArray();
				}
		throw new Xunit.Sdk.XunitException("no such move on this board");
	}

	// The board after the drag through these cells.
	public static uint[,] Moved(uint[,] board, (uint col, uint row)[] path)
	{
		// The drag works on a copy. The caller's board is left as it was.
		board = (uint[,])board.Clone();
		// Each trade carries the first gem one cell on. For (0,1),(1,1),(2,1), the gem from (0,1)
		// ends at (2,1), and the other two each move back one cell.
		for (int i = 1; i < path.Length; i++)
			(board[path[i - 1].col, path[i - 1].row], board[path[i].col, path[i].row]) = (board[path[i].col, path[i].row], board[path[i - 1].col, path[i - 1].row]);
		return board;
	}

	static List<(uint col, uint row)> FindPath(uint[,] t, uint[] colours, List<(uint col, uint row)> path, int length)
	{
		// The path is complete, and t already shows the drag.
		if (path.Count == length + 1)
		{
			var runs = Runs(t);
			if (colours.Length == 0)
				return runs.Count == 0 ? path : null;
			if (runs.Count != 1 || runs[0].Count != 3 || !colours.Contains(t[runs[0][0].col, runs[0][0].row]))
				return null;
			// The run is cleared and each column's gems drop toward row 0. The top cells are left
			// at 0, which Runs skips, so only gems already on the board are checked.
			uint[,] fallen = new uint[Cols, Rows];
			for (uint c = 0; c < Cols; c++)
			{
				uint row = 0;
				for (uint r = 0; r < Rows; r++)
					if (!runs[0].Contains((c, r)))
						fallen[c, row++] = t[c, r];
			}
			return Runs(fallen).Count == 0 ? path : null;
		}
		(uint col, uint row) at = path[path.Count - 1];
		foreach ((int dc, int dr) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
		{
			(uint col, uint row) next = ((uint)(at.col + dc), (uint)(at.row + dr));
			// At column 0, a step of -1 wraps to uint.MaxValue, which is at least Cols and is
			// skipped. Going straight back to the previous cell is skipped as well.
			if (next.col >= Cols || next.row >= Rows || path.Count > 1 && next == path[path.Count - 2])
				continue;
			(t[at.col, at.row], t[next.col, next.row]) = (t[next.col, next.row], t[at.col, at.row]);
			path.Add(next);
			var found = FindPath(t, colours, path, length);
			(t[at.col, at.row], t[next.col, next.row]) = (t[next.col, next.row], t[at.col, at.row]);
			// t was swapped back above, so it is as the caller passed it, even when a path is
			// returned.
			if (found != null)
				return found;
			path.RemoveAt(path.Count - 1);
		}
		return null;
	}

	public void Dispose()
	{
		Run.Dispose();
	}
}

public class BattleTests
{
	const uint Red = 1;
	/// <summary>
	/// These are the states of a move that clears one run. A move that clears nothing has the same
	/// states without the 7, 20 pair.
	/// </summary>
	static readonly int[] OneRunRound = { 13, 6, 7, 20, 6, 19, 5, 22, 3 };

	[Fact]
	public void TeamHitCountsColourRelationOfTarget()
	{
		// The guided move is made below, after the drone is picked, so the test chooses which
		// monster it hits.
		using var level = new TutorialBattle(guide: false);
		// A run of three red (the guided first move): the Wanderer's 11 on the red drone; on the blue wisp, half.
		level.Pick(level.Drone);
		Assert.Equal(OneRunRound, level.Drag(TutorialBattle.Guided));
		// 40 - 11 = 29. The wisp, which was not picked, keeps its 30.
		Assert.Equal(29, TutorialBattle.Hp(level.Drone));
		Assert.Equal(30, TutorialBattle.Hp(level.Wisp));
		level.Pick(level.Wisp);
		Assert.Equal(OneRunRound, level.Drag(TutorialBattle.FindMove(Red)));
		// 30 - 5 = 25. Half of 11 is 5.5, and the hit is 5.
		Assert.Equal(25, TutorialBattle.Hp(level.Wisp));
		// Red on a green monster (the tutorial has none: the drone is made green): twice.
		DWMonsterManager.Instance.GetEnitybyEID<MonsterVulnerability>(level.Drone.EID).type = 4;
		level.Pick(level.Drone);
		Assert.Equal(OneRunRound, level.Drag(TutorialBattle.FindMove(Red)));
		// Twice 11 is 22, so 29 - 22 = 7.
		Assert.Equal(29 - 22, TutorialBattle.Hp(level.Drone));
	}

	[Fact]
	public void MonstersAttackOnTheirTurnAndTheTeamFallsAtZeroHp()
	{
		using var level = new TutorialBattle();
		Assert.Equal(180, level.Scene.playerHp);
		// After the guided first move, moves that match nothing: the wisp attacks (4) every 2nd round, the drone (5)
		// every 3rd.
		foreach (int hp in new[] { 176, 171 })
		{
			// The guided move was round 1. Round 2 is the wisp's turn: 180 - 4 = 176. Round 3 is
			// the drone's: 176 - 5 = 171.
			Assert.Equal(new[] { 13, 6, 19, 5, 22, 3 }, level.Drag(TutorialBattle.FindMove()));
			Assert.Equal(hp, level.Scene.playerHp);
		}
		// Round 4 is the wisp's turn again, and its 4 is more than the 3 HP left.
		level.Scene.playerHp = 3;
		Assert.Equal(LSGameStateMachine.StateID.GameOver, level.Drag(TutorialBattle.FindMove()).Last());
		// 3 - 4 would be -1. HP stops at 0.
		Assert.Equal(0, level.Scene.playerHp);
		level.Run.Do("wait 1");
		// The level stays in GameOver once it is there.
		Assert.Equal(LSGameStateMachine.StateID.GameOver, level.Scene.lsFiniteStatMachine.CurrentStateID);
	}

	[Fact]
	public void PoisonStrikesEachRoundUntilItsTurnsRunOut()
	{
		using var level = new TutorialBattle();
		uint doctor = DWCharacterManager.Instance.characterObjects[0].EID;
		level.Pick(level.Drone);
		// PoisonEnemy as a doctor's ability runs it (doctor, turns, share of HP, ability index): the picked monster, 2 turns.
		Assert.True(GMTool.HandleSingleCommandAndReturnResult("PoisonEnemy", doctor.ToString(), "2", "0.25", "0"));
		Assert.DoesNotContain("no effect named", level.Run.Log.ToString());
		// Moves that match nothing: the poison takes a quarter of the drone's HP in each of its 2 rounds, then ends.
		foreach ((int hp, bool poisoned) in new[] { (30, true), (23, false), (23, false) })
		{
			level.Drag(TutorialBattle.FindMove());
			// The poison takes a quarter of the HP the drone has at that moment. First 40 - 10 =
			// 30, then 30 - 7 = 23 (7.5 rounded down). After its second round the poison is gone,
			// and HP stays at 23.
			Assert.Equal(hp, TutorialBattle.Hp(level.Drone));
			Assert.Equal(poisoned, PoisonState.entities.ContainsKey(level.Drone.EID));
		}
	}
}
