using System.Collections.Generic;

namespace GalriVo.GeneralComponents
{
	// A time bomb on a unit (a doctor of the team or a monster): it counts down a turn each turn and explodes
	// for damage on the turn it runs out (DeBuffTurn).
	public class TimeBombState : GalriVo.ComponentSys.Entity
	{
		public int spriteIndex = -1;
		public int turnsRemaining;
		public int damage;
		public bool isTimeBombLocked;
		public string imagename;

		public static Dictionary<uint, TimeBombState> entities = new Dictionary<uint, TimeBombState>();

		public TimeBombState(uint eid)
		{
			EID = eid;
		}

		public static TimeBombState Create(uint EID, int turnsRemaining, int damage, string imagename)
		{
			TimeBombState state;
			if (!entities.TryGetValue(EID, out state))
			{
				state = new TimeBombState(EID);
				entities.Add(EID, state);
			}
			state.turnsRemaining = turnsRemaining;
			state.isTimeBombLocked = turnsRemaining < 0;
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
			foreach (KeyValuePair<uint, TimeBombState> keyValuePair in entities)
			{
				if (keyValuePair.Value.isTimeBombLocked) continue;
				keyValuePair.Value.turnsRemaining--;
				StateIcon.UpdateLabel(keyValuePair.Key, keyValuePair.Value.spriteIndex, keyValuePair.Value.turnsRemaining);
			}
		}

		public static List<uint> Expired()
		{
			List<uint> expiredStates = new List<uint>();
			foreach (KeyValuePair<uint, TimeBombState> keyValuePair in entities)
			{
				if (!keyValuePair.Value.isTimeBombLocked && keyValuePair.Value.turnsRemaining <= 0)
					expiredStates.Add(keyValuePair.Key);
			}
			return expiredStates;
		}

		public static void RemoveExpired()
		{
			Expired().ForEach((eid) => entities.Remove(eid));
		}

		// It goes off on the turn that counts its last turn down.
		public static bool IsExploding(uint eid)
		{
			return IsTimeBomb(eid) && !entities[eid].isTimeBombLocked && entities[eid].turnsRemaining == 1;
		}

		public static bool IsTimeBomb(uint eid)
		{
			return entities.ContainsKey(eid) && (entities[eid].turnsRemaining > 0 || entities[eid].isTimeBombLocked);
		}
	}
}
