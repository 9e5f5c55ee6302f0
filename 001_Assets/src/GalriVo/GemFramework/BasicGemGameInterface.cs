using System.Collections.Generic;

namespace GalriVo.GemFramework
{
	// The game that owns the board (LevelScene): GemComboManager has it destroy a combo's gems.
	public interface BasicGemGameInterface
	{
		// Marks the gems of a match (board index -> EID) for deletion.
		void RemoveMatches(Dictionary<uint, uint> matches);

		// Destroys the marked gems and empties their cells.
		void DestroyMarkedGems();
	}
}
