/*
 * Tracks pierced defence per monster EID in a static map, one entry per EID. Create adds or
 * refreshes an entry; a negative turn count marks it locked and permanent. Unlike the iconed
 * states it keeps no sprite or image, so Decrement only lowers the counts. Expired and
 * RemoveExpired then clear the unlocked entries whose count is zero or below.
 */
using System.Collections.Generic;

namespace GalriVo.GeneralComponents
{
	// A monster whose defence is pierced: the team's hits ignore its defence while it lasts.
	public class PierceState : GalriVo.ComponentSys.Entity
	{
		public int turnsRemaining;
		public bool isPierceLocked;

		public static Dictionary<uint, PierceState> entities = new Dictionary<uint, PierceState>();

		public PierceState(uint eid)
		{
			EID = eid;
		}

		public static PierceState Create(uint EID, int turnsRemaining)
		{
			PierceState state;
			if (!entities.TryGetValue(EID, out state))
			{
				state = new PierceState(EID);
				entities.Add(EID, state);
			}
			state.turnsRemaining = turnsRemaining;
			// Examples: turns 2 is active for two Decrement calls and then expires, while turns -5
			// never expires until Destroy.
			state.isPierceLocked = turnsRemaining < 0;
			return state;
		}

		public static void Destroy(uint EID)
		{
			entities.Remove(EID);
		}

		public static void Decrement()
		{
			foreach (KeyValuePair<uint, PierceState> keyValuePair in entities)
			{
				if (keyValuePair.Value.isPierceLocked) continue;
				keyValuePair.Value.turnsRemaining--;
			}
		}

		public static List<uint> Expired()
		{
			List<uint> expiredStates = new List<uint>();
			foreach (KeyValuePair<uint, PierceState> keyValuePair in entities)
			{
				if (!keyValuePair.Value.isPierceLocked && keyValuePair.Value.turnsRemaining <= 0)
					expiredStates.Add(keyValuePair.Key);
			}
			return expiredStates;
		}

		public static void RemoveExpired()
		{
			// The expired keys are copied to a list before removal so the dictionary is not
			// changed mid-enumeration.
			Expired().ForEach((eid) => entities.Remove(eid));
		}

		public static bool IsPierce(uint eid)
		{
			// Locked entries count as pierced whatever their stored count is.
			return entities.ContainsKey(eid) && (entities[eid].turnsRemaining > 0 || entities[eid].isPierceLocked);
		}
	}
}
