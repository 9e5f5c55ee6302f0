/*
 * Stores lowered gem power per gem EID in a static map, one entry each. Create adds or refreshes
 * an entry, and a negative turn count locks it for good. With no icon to update, Decrement just
 * lowers the unlocked counts. RemoveExpired then discards those at zero or below.
 */
using System.Collections.Generic;

namespace GalriVo.GeneralComponents
{
	// A gem whose power is lowered: matched, it counts percentage less (heal gems heal less).
	public class SubState : GalriVo.ComponentSys.Entity
	{
		public int turnsRemaining;
		public float percentage;
		public bool isSubLocked;

		public static Dictionary<uint, SubState> entities = new Dictionary<uint, SubState>();

		public SubState(uint eid)
		{
			EID = eid;
		}

		public static SubState Create(uint EID, int turnsRemaining, float percentage)
		{
			SubState state;
			if (!entities.TryGetValue(EID, out state))
			{
				state = new SubState(EID);
				entities.Add(EID, state);
			}
			state.turnsRemaining = turnsRemaining;
			// For example, turns 1 becomes 0 after one Decrement and then expires, while turns -1
			// never expires.
			state.isSubLocked = turnsRemaining < 0;
			// Stored as given; Create does no range check.
			state.percentage = percentage;
			return state;
		}

		public static void Destroy(uint EID)
		{
			entities.Remove(EID);
		}

		public static void Decrement()
		{
			foreach (KeyValuePair<uint, SubState> keyValuePair in entities)
			{
				if (keyValuePair.Value.isSubLocked) continue;
				keyValuePair.Value.turnsRemaining--;
			}
		}

		public static List<uint> Expired()
		{
			List<uint> expiredStates = new List<uint>();
			foreach (KeyValuePair<uint, SubState> keyValuePair in entities)
			{
				if (!keyValuePair.Value.isSubLocked && keyValuePair.Value.turnsRemaining <= 0)
					expiredStates.Add(keyValuePair.Key);
			}
			return expiredStates;
		}

		public static void RemoveExpired()
		{
			// The removal runs over the key list from Expired, so the map is not changed while it
			// is being enumerated.
			Expired().ForEach((eid) => entities.Remove(eid));
		}

		public static bool IsSub(uint eid)
		{
			// An unlocked entry at zero or below reports false even before RemoveExpired deletes
			// it.
			return entities.ContainsKey(eid) && (entities[eid].turnsRemaining > 0 || entities[eid].isSubLocked);
		}
	}
}
