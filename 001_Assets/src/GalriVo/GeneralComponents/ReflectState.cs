/*
 * Holds one reflect state per monster EID in a static map, refreshed in place by Create. Create
 * reads the percentage and colour from the skill's raw parameter strings. Decrement counts
 * unlocked entries down and updates their icon labels. RemoveExpired removes the unlocked ones at
 * zero or below, and a negative turn count keeps a reflect until Destroy.
 */
using System.Collections.Generic;

namespace GalriVo.GeneralComponents
{
	// A monster that reflects the team's hits: of each hit of its colour (color 0: any colour) it sends percentage
	// back to the team (BattleFormula.CalulateReflectTotalDamage). Made by the MonsterReflect skill, whose
	// parameters are <MonsterEID><percentage><color><turn>...
	public class ReflectState : GalriVo.ComponentSys.Entity
	{
		/// <summary>
		/// -1 means no icon, so UpdateLabel does nothing for this entry.
		/// </summary>
		public int spriteIndex = -1;
		public int turnsRemaining;
		public float percentage;
		public int color;
		public bool isReflectLocked;
		public string imagename;

		public static Dictionary<uint, ReflectState> entities = new Dictionary<uint, ReflectState>();

		public ReflectState(uint eid)
		{
			EID = eid;
		}

		public static ReflectState Create(uint EID, int turnsRemaining, string[] parameters, string imagename)
		{
			ReflectState state;
			if (!entities.TryGetValue(EID, out state))
			{
				state = new ReflectState(EID);
				entities.Add(EID, state);
			}
			// The entry is already in the map before parsing. If parameters has fewer than three
			// items or holds unparsable text, the exception leaves it with the new turns but its
			// earlier percentage and colour.
			state.turnsRemaining = turnsRemaining;
			state.isReflectLocked = turnsRemaining < 0;
			// Index 0, the monster EID, is skipped; the EID comes from the argument. With
			// parameters {"7","30","2","3"}, percentage is 30 and color is 2.
			state.percentage = float.Parse(parameters[1]);
			state.color = int.Parse(parameters[2]);
			state.imagename = imagename;
			return state;
		}

		public static void Destroy(uint EID)
		{
			entities.Remove(EID);
		}

		public static void Decrement()
		{
			foreach (KeyValuePair<uint, ReflectState> keyValuePair in entities)
			{
				if (keyValuePair.Value.isReflectLocked) continue;
				keyValuePair.Value.turnsRemaining--;
				StateIcon.UpdateLabel(keyValuePair.Key, keyValuePair.Value.spriteIndex, keyValuePair.Value.turnsRemaining);
			}
		}

		public static List<uint> Expired()
		{
			List<uint> expiredStates = new List<uint>();
			foreach (KeyValuePair<uint, ReflectState> keyValuePair in entities)
			{
				if (!keyValuePair.Value.isReflectLocked && keyValuePair.Value.turnsRemaining <= 0)
					expiredStates.Add(keyValuePair.Key);
			}
			return expiredStates;
		}

		public static void RemoveExpired()
		{
			// The expired keys come from a separate list, so the map is not altered while being
			// enumerated.
			Expired().ForEach((eid) => entities.Remove(eid));
		}

		public static bool IsReflect(uint eid)
		{
			// True for a locked entry, or for an unlocked one with turns still above zero.
			return entities.ContainsKey(eid) && (entities[eid].turnsRemaining > 0 || entities[eid].isReflectLocked);
		}
	}
}
