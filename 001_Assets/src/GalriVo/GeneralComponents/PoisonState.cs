/*
 * Keeps one poison per unit EID in a static map. Create refreshes an existing entry in place, so
 * its spriteIndex survives. Decrement lowers each unlocked count and shows the new number on the
 * unit's icon. Expired and RemoveExpired clear unlocked entries that have reached zero or below. A
 * negative count locks the poison so that it persists until Destroy.
 */
using System.Collections.Generic;

namespace GalriVo.GeneralComponents
{
	// Poison on a unit (a doctor of the team or a monster): each turn it loses percentage of its HP
	// (DeBuffTurn), until its turns run out.
	public class PoisonState : GalriVo.ComponentSys.Entity
	{
		/// <summary>
		/// Stays -1, meaning no icon, until set elsewhere; StateIcon ignores negative indexes.
		/// </summary>
		public int spriteIndex = -1;
		public int turnsRemaining;
		/// <summary>
		/// Stored exactly as given; nothing here clamps it to a range.
		/// </summary>
		public float percentage;
		public bool isPoisonLocked;
		public string imagename;

		public static Dictionary<uint, PoisonState> entities = new Dictionary<uint, PoisonState>();

		public PoisonState(uint eid)
		{
			EID = eid;
		}

		public static PoisonState Create(uint EID, int turnsRemaining, float percentage, string imagename)
		{
			PoisonState state;
			if (!entities.TryGetValue(EID, out state))
			{
				state = new PoisonState(EID);
				entities.Add(EID, state);
			}
			state.turnsRemaining = turnsRemaining;
			state.percentage = percentage;
			// The lock follows the newest Create call: turns -1 locks it, and a later Create with
			// turns 4 clears the lock and starts a 4-turn countdown.
			state.isPoisonLocked = turnsRemaining < 0;
			state.imagename = imagename;
			return state;
		}

		public static void Destroy(uint EID)
		{
			entities.Remove(EID);
		}

		public static void Decrement()
		{
			foreach (KeyValuePair<uint, PoisonState> keyValuePair in entities)
			{
				if (keyValuePair.Value.isPoisonLocked) continue;
				keyValuePair.Value.turnsRemaining--;
				StateIcon.UpdateLabel(keyValuePair.Key, keyValuePair.Value.spriteIndex, keyValuePair.Value.turnsRemaining);
			}
		}

		public static List<uint> Expired()
		{
			List<uint> expiredStates = new List<uint>();
			foreach (KeyValuePair<uint, PoisonState> keyValuePair in entities)
			{
				if (!keyValuePair.Value.isPoisonLocked && keyValuePair.Value.turnsRemaining <= 0)
					expiredStates.Add(keyValuePair.Key);
			}
			return expiredStates;
		}

		public static void RemoveExpired()
		{
			// Removal uses the separate key list from Expired, which keeps the dictionary from
			// being modified during its own enumeration.
			Expired().ForEach((eid) => entities.Remove(eid));
		}

		public static bool IsPoison(uint eid)
		{
			// The ContainsKey check comes first so the indexer never sees a missing key.
			return entities.ContainsKey(eid) && (entities[eid].turnsRemaining > 0 || entities[eid].isPoisonLocked);
		}
	}
}
