/*
 * Maps a gem colour number to its display Color and its hit-effect name, and tallies the colours
 * on the current board. Both board queries share one pass, CountTypesInGemBoard, which walks
 * DWGemManager.Instance.gemBoard and looks each gem up in the manager's gemtypes map. They
 * therefore read the live board at the moment of the call. A gem whose types list holds several
 * colours counts once toward each of them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalriVo.GemFramework
{
	// A gem's colours (type numbers 1-6; 999 marks a crack in time).
	public class GemType : GalriVo.ComponentSys.Entity
	{
		public List<uint> types = new List<uint>();

		public GemType(int eid)
		{
			EID = (uint)eid;
		}

		public static Color GetGemColorByType(int type)
		{
			// Any number that matches none of the six cases, such as 999, falls through to white.
			switch ((GemColorType)type)
			{
				case GemColorType.RED:
					return new Color(0.58f, 0.19f, 0.0f);
				case GemColorType.BLUE:
					return new Color(0.0f, 0.66f, 1.0f);
				case GemColorType.YELLOW:
					return new Color(1.0f, 0.78f, 0.21f);
				case GemColorType.GREEN:
					return new Color(0.0f, 0.58f, 0.33f);
				case GemColorType.BLACK:
					return new Color(0.57f, 0.57f, 0.57f);
				case GemColorType.PINK:
					return new Color(0.78f, 0.39f, 0.9f);
				default:
					return Color.white;
			}
		}

		public static Color GetGemColorByType(uint type)
		{
			return GetGemColorByType((int)type);
		}

		// The hit effect a colour's attack plays on its target.
		public static string GetEffectNameByType(uint type)
		{
			switch ((GemColorType)type)
			{
				case GemColorType.RED:
					return "GemHitRed";
				case GemColorType.BLUE:
					return "GemHitBlue";
				case GemColorType.YELLOW:
					return "GemHitYellow";
				case GemColorType.GREEN:
					return "GemHitGreen";
				case GemColorType.BLACK:
					return "GemHitBlack";
				case GemColorType.PINK:
					return "GemHitPink";
				default:
					return "Gems";
			}
		}

		// The colours of the gems on the board, each once, cracks in time left out.
		public static List<uint> GetAllTypesInGemBoard()
		{
			return CountTypesInGemBoard().Keys.ToList();
		}

		// The colour most gems on the board have (0 on an empty board).
		public static uint GetMostTypeInGemBoard()
		{
			// Because mostCount starts at 0, an empty board returns 0. The strict > keeps the
			// first colour reached on a tie, so with red 3 and blue 3, whichever the dictionary
			// enumerates first wins.
			uint most = 0;
			int mostCount = 0;
			foreach (KeyValuePair<uint, int> pair in CountTypesInGemBoard())
			{
				if (pair.Value > mostCount)
				{
					most = pair.Key;
					mostCount = pair.Value;
				}
			}
			return most;
		}

		private static Dictionary<uint, int> CountTypesInGemBoard()
		{
			Dictionary<uint, int> counts = new Dictionary<uint, int>();
			DWGemManager manager = DWGemManager.Instance;
			foreach (uint eid in manager.gemBoard.Gems())
			{
				GemType gemType;
				// The empty-cell test runs first, so the short-circuit keeps empty cells out of
				// the crack test and the map lookup. A gem with no GemType entry is skipped rather
				// than throwing.
				if (eid == GemBoard.EMPTY_CELL || GemState.IsCrackInTimeGem(eid) || !manager.gemtypes.TryGetValue(eid, out gemType))
				{
					continue;
				}
				foreach (uint type in gemType.types)
				{
					int count;
					// For a colour not yet seen, TryGetValue leaves count at 0, so its first gem
					// stores 1.
					counts.TryGetValue(type, out count);
					counts[type] = count + 1;
				}
			}
			return counts;
		}
	}
}
