/*
 * Keeps the level's gem registry: a 6×5 GemBoard, plus a Gem, GemType and GemState for each EID in
 * three dictionaries that CreateGem fills together and DestroyGem empties together. Board sprites
 * sit in gemSprites. Release removes each gem's sprite overlays and components before the
 * singleton releases.
 */
using System.Collections.Generic;
using System.Linq;
using GalriVo.ComponentSys;
using GalriVo.GeneralComponents;
using GalriVo.Utility.Tools;

namespace GalriVo.GemFramework
{
	// The gem entities of the level: the board of EIDs, each gem's components and the gem sprites on the board.
	public class DWGemManager : Singleton<DWGemManager>
	{
		/// <summary>
		/// The board has 30 cells; GemPathUtility's default search width is 30 × 8 = 240.
		/// </summary>
		public const uint BOARD_COLUMNS = 6;
		public const uint BOARD_ROWS = 5;

		public GemBoard gemBoard { get; private set; }
		public Dictionary<uint, Gem> gems { get; private set; }
		public Dictionary<uint, GemType> gemtypes { get; private set; }
		public Dictionary<uint, GemState> gemStates { get; private set; }
		public List<GemSprite> gemSprites { get; private set; }

		public DWGemManager()
		{
			gemBoard = new GemBoard(BOARD_COLUMNS, BOARD_ROWS);
			gems = new Dictionary<uint, Gem>();
			gemtypes = new Dictionary<uint, GemType>();
			gemStates = new Dictionary<uint, GemState>();
			gemSprites = new List<GemSprite>();
		}

		public Gem CreateGem()
		{
			// The dictionaries use Add, so an EID that is already present throws.
			uint eid = EIDManager.Create();
			Gem gem = new Gem(eid);
			gems.Add(eid, gem);
			gemtypes.Add(eid, new GemType((int)eid));
			gemStates.Add(eid, new GemState(eid));
			return gem;
		}

		// Drops the gem's components, its own and the status states kept on it.
		public void DestroyGem(uint eid)
		{
			// Removing an absent key does nothing, so an unknown EID leaves these dictionaries
			// unchanged.
			gems.Remove(eid);
			gemtypes.Remove(eid);
			gemStates.Remove(eid);

			DoubleState.Destroy(eid);
			SubState.Destroy(eid);
			BlindState.Destroy(eid);
			GemTimeBomb.Destroy(eid);
		}

		/// <summary>
		/// Linear scan that skips null entries; returns null when no sprite has the EID.
		/// </summary>
		public GemSprite FindGemWithEID(uint eid)
		{
			for (int i = 0; i < gemSprites.Count; i++)
			{
				if (gemSprites[i] != null && gemSprites[i].eID == eid)
				{
					return gemSprites[i];
				}
			}
			return null;
		}

		public uint[] GetAllEID()
		{
			return gems.Keys.ToArray();
		}

		public override void Release()
		{
			// The keys are copied first because DestroyGem removes entries from gems during the
			// loop.
			foreach (uint eid in gems.Keys.ToList())
			{
				// The sprite is destroyed first because DestroyGemObject finds the GemSprite in
				// gemSprites, which is cleared only after the loop.
				GemSprite.DestroyGemObject(eid);
				DestroyGem(eid);
			}
			gemSprites.Clear();
			base.Release();
		}
	}
}
