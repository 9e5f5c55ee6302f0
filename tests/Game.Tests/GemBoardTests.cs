using System.Collections.Generic;
using System.Linq;
using GalriVo.GemFramework;
using Xunit;

// The gem board's rules in the tutorial battle, through the player's drags: the level's state machine runs the move
// (13 GemMove, 6 CheckPath, 7 DestoryPath, 20 fill, 6 again) and then the battle round (19, 5, 22) until the player
// may move again (3).
public class GemBoardTests
{
	static readonly uint Cols = TutorialBattle.Cols, Rows = TutorialBattle.Rows;

	[Fact]
	public void MoveMakingRunDestroysAndRefills_MoveMakingNoneChangesNothingElse()
	{
		using var level = new TutorialBattle();

		// A move that makes no run: the gems trade places along the drag, nothing is destroyed.
		var move = TutorialBattle.FindMove();
		// The expected board: the move's gems traded along the drag, as if nothing were destroyed.
		uint[,] before = TutorialBattle.Moved(TutorialBattle.Board(), move);
		Assert.Equal(new[] { 13, 6, 19, 5, 22, 3 }, level.Drag(move));
		Assert.Equal(before, TutorialBattle.Board());
		Assert.Equal(30, DWGemManager.Instance.gemSprites.Count);

		// A move that makes a run of three: its gems are destroyed, the gems above fall, new ones fill the top.
		move = TutorialBattle.FindMove(1, 2, 3, 4, 5, 6);
		before = TutorialBattle.Moved(TutorialBattle.Board(), move);
		// Exactly one run, or Single throws.
		List<(uint col, uint row)> runCells = TutorialBattle.Runs(TutorialBattle.Colours(before)).Single();
		Assert.Equal(new[] { 13, 6, 7, 20, 6, 19, 5, 22, 3 }, level.Drag(move));
		uint[,] after = TutorialBattle.Board();
		Assert.Equal(30, DWGemManager.Instance.gemSprites.Count);
		foreach ((uint col, uint row) in runCells)
			Assert.False(DWGemManager.Instance.gems.ContainsKey(before[col, row]));
		// In each column the kept gems keep their order from row 0 up, and every other row holds
		// an id not on the board before: with one run cell in a column, its 4 kept gems fill rows
		// 0 to 3 and row 4 is new.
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
}
