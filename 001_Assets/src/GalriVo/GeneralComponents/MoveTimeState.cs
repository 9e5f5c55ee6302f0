/*
 * Holds the move-time penalty per unit in a static EID-keyed map, one entry each, with Create
 * reusing an existing entry. Each Decrement lowers every unlocked count by one and updates its
 * icon label. Expired lists the unlocked entries at zero or below, and RemoveExpired deletes them.
 * Any negative turn count sets the lock, which exempts the entry from both steps.
 */
using System.Collections.Generic;

namespace GalriVo.GeneralComponents
{
	// Less time to move the gems: while it lasts the team's move time is seconds shorter.
	public class MoveTimeState : GalriVo.ComponentSys.Entity
	{
		/// <summary>
		/// A negative index keeps StateIcon from touching any label.
		/// </summary>
		public int spriteIndex = -1;
		public int turnsRemaining;
		public int seconds;
		public bool isMoveTimeLocked;
		public string imagename;

		public static Dictionary<uint, MoveTimeState> entities = new Dictionary<uint, MoveTimeState>();

		public MoveTimeState(uint eid)
		{
			EID = eid;
		}

		public static MoveTimeState Create(uint EID, int turnsRemaining, int seconds, string imagename)
		{
			MoveTimeState state;
			if (!entities.TryGetValue(EID, out state))
			{
				state = new MoveTimeState(EID);
				entities.Add(EID, state);
			}
			state.turnsRemaining = turnsRemaining;
			// The lock is recomputed on every Create, so reapplying with a positive count unlocks
			// a previously locked state.
			state.isMoveTimeLocked = turnsRemaining < 0;
			state.seconds = seconds;
			state.imagename = imagename;
			return state;
		}

		public static void Destroy(uint EID)
		{
			entities.Remove(EID);
		}

		public static void Decrement()
		{
			foreach (KeyValuePair<uint, MoveTimeState> keyValuePair in entities)
			{
				if (keyValuePair.Value.isMoveTimeLocked) continue;
				keyValuePair.Value.turnsRemaining--;
				StateIcon.UpdateLabel(keyValuePair.Key, keyValuePair.Value.spriteIndex, keyValuePair.Value.turnsRemaining);
			}
		}

		public static List<uint> Expired()
		{
			List<uint> expiredStates = new List<uint>();
			foreach (KeyValuePair<uint, MoveTimeState> keyValuePair in entities)
			{
				if (!keyValuePair.Value.isMoveTimeLocked && keyValuePair.Value.turnsRemaining <= 0)
					expiredStates.Add(keyValuePair.Key);
			}
			return expiredStates;
		}

		public static void RemoveExpired()
		{
			// This removes the keys from a separate list, because removing while iterating the map
			// throws.
			Expired().ForEach((eid) => entities.Remove(eid));
		}

		public static bool IsMoveTime(uint eid)
		{
			// ContainsKey guards the indexer. An unlocked entry already at 0 but not yet removed
			// reports false.
			return entities.ContainsKey(eid) && (entities[eid].turnsRemaining > 0 || entities[eid].isMoveTimeLocked);
		}
	}
}
