/*
 * Keeps at most one life tap per unit in a static map keyed by EID. Create adds or overwrites the
 * entry. Decrement counts every unlocked entry down one turn and refreshes its icon label, and
 * RemoveExpired then drops those at zero or below. A negative turn count locks the state: it never
 * counts down or expires and lasts until Destroy.
 */
using System.Collections.Generic;

namespace GalriVo.GeneralComponents
{
	// Life tap on a unit: each turn it loses damage HP (DeBuffTurn); tapped from a monster, the team gains it.
	public class LifeTapState : GalriVo.ComponentSys.Entity
	{
		/// <summary>
		/// -1 means no icon; StateIcon.UpdateLabel returns at once for any negative index.
		/// </summary>
		public int spriteIndex = -1;
		public int turnsRemaining;
		public int damage;
		public bool isLifeTapLocked;
		public string imagename;

		public static Dictionary<uint, LifeTapState> entities = new Dictionary<uint, LifeTapState>();

		public LifeTapState(uint eid)
		{
			EID = eid;
		}

		public static LifeTapState Create(uint EID, int turnsRemaining, int damage, string imagename)
		{
			LifeTapState state;
			if (!entities.TryGetValue(EID, out state))
			{
				state = new LifeTapState(EID);
				entities.Add(EID, state);
			}
			// Reapplying to the same EID overwrites every field except spriteIndex, so the
			// existing icon is kept.
			state.turnsRemaining = turnsRemaining;
			// For example, turns -1 locks the state, and turns 3 runs 3, 2, 1, 0 and then expires;
			// turns 0 expires at the next removal without ever counting down.
			state.isLifeTapLocked = turnsRemaining < 0;
			state.damage = damage;
			state.imagename = imagename;
			return state;
		}

		public static void Destroy(uint EID)
		{
			entities.Remove(EID);
		}

		public static void Decrement()
		{
			foreach (KeyValuePair<uint, LifeTapState> keyValuePair in entities)
			{
				if (keyValuePair.Value.isLifeTapLocked) continue;
				keyValuePair.Value.turnsRemaining--;
				StateIcon.UpdateLabel(keyValuePair.Key, keyValuePair.Value.spriteIndex, keyValuePair.Value.turnsRemaining);
			}
		}

		public static List<uint> Expired()
		{
			List<uint> expiredStates = new List<uint>();
			foreach (KeyValuePair<uint, LifeTapState> keyValuePair in entities)
			{
				if (!keyValuePair.Value.isLifeTapLocked && keyValuePair.Value.turnsRemaining <= 0)
					expiredStates.Add(keyValuePair.Key);
			}
			return expiredStates;
		}

		public static void RemoveExpired()
		{
			// Keys are gathered first because removing entries while enumerating the dictionary
			// would throw.
			Expired().ForEach((eid) => entities.Remove(eid));
		}

		public static bool IsLifeTap(uint eid)
		{
			return entities.ContainsKey(eid) && (entities[eid].turnsRemaining > 0 || entities[eid].isLifeTapLocked);
		}
	}
}
