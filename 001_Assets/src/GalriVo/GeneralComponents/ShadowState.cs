/*
 * Records shadowed units in a static map keyed by EID, with at most one entry each. Create inserts
 * or refreshes an entry, locking it when the turn count is negative. Each Decrement lowers the
 * unlocked counts and refreshes their icon labels. RemoveExpired removes the unlocked entries that
 * Decrement has brought to zero or below.
 */
using System.Collections.Generic;

namespace GalriVo.GeneralComponents
{
	// A monster hidden in shadow: the team's skills can't pick it while it lasts.
	public class ShadowState : GalriVo.ComponentSys.Entity
	{
		/// <summary>
		/// UpdateLabel skips any entry whose index is still -1.
		/// </summary>
		public int spriteIndex = -1;
		public int turnsRemaining;
		public bool isShadowLocked;
		public string imagename;

		public static Dictionary<uint, ShadowState> entities = new Dictionary<uint, ShadowState>();

		public ShadowState(uint eid)
		{
			EID = eid;
		}

		public static ShadowState Create(uint EID, int turnsRemaining, string imagename)
		{
			ShadowState state;
			if (!entities.TryGetValue(EID, out state))
			{
				state = new ShadowState(EID);
				entities.Add(EID, state);
			}
			// Reapplying shadow resets the count outright instead of adding to it: turns 2 on an
			// entry with 5 left leaves 2.
			state.turnsRemaining = turnsRemaining;
			// With a negative count, Decrement and Expired both pass the entry over.
			state.isShadowLocked = turnsRemaining < 0;
			state.imagename = imagename;
			return state;
		}

		public static void Destroy(uint EID)
		{
			entities.Remove(EID);
		}

		public static void Decrement()
		{
			foreach (KeyValuePair<uint, ShadowState> keyValuePair in entities)
			{
				if (keyValuePair.Value.isShadowLocked) continue;
				keyValuePair.Value.turnsRemaining--;
				StateIcon.UpdateLabel(keyValuePair.Key, keyValuePair.Value.spriteIndex, keyValuePair.Value.turnsRemaining);
			}
		}

		public static List<uint> Expired()
		{
			List<uint> expiredStates = new List<uint>();
			foreach (KeyValuePair<uint, ShadowState> keyValuePair in entities)
			{
				if (!keyValuePair.Value.isShadowLocked && keyValuePair.Value.turnsRemaining <= 0)
					expiredStates.Add(keyValuePair.Key);
			}
			return expiredStates;
		}

		public static void RemoveExpired()
		{
			// Keys are collected first, because removing them inside the enumeration would throw.
			Expired().ForEach((eid) => entities.Remove(eid));
		}

		public static bool IsShadow(uint eid)
		{
			// A state created with 0 turns is never reported as shadowed.
			return entities.ContainsKey(eid) && (entities[eid].turnsRemaining > 0 || entities[eid].isShadowLocked);
		}
	}
}
