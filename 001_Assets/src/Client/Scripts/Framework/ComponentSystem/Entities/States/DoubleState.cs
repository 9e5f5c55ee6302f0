/*
 * Keeps per-entity double status, a turn count and a percentage, in a static dictionary keyed by
 * entity id. Create inserts or overwrites, marking a negative count as locked so Decrement and
 * Expired skip it. A caller counts down with Decrement and drops finished entries with
 * RemoveExpired. IsDouble is true only while the count is above zero or the entry is locked.
 */
using System.Collections.Generic;
using GalriVo.ComponentSys;

namespace GalriVo.GeneralComponents
{
    public class DoubleState : GalriVo.ComponentSys.Entity
    {
        public DoubleState(uint eid)
        {
            EID = eid;
        }

        public int turnsRemaining;
        public bool isDoubleLocked;
        public float percentage;

        public static Dictionary<uint, DoubleState> entities = new Dictionary<uint, DoubleState>();


        public static DoubleState Create(uint EID, int turnsRemaining, float percentage)
        {
            if (entities.ContainsKey(EID))
            {
                entities[EID].turnsRemaining = turnsRemaining;
                entities[EID].isDoubleLocked = turnsRemaining < 0 ? true : false;
                // An overwrite replaces count and percentage outright; nothing stacks.
                entities[EID].percentage = percentage;
                return entities[EID];
            }
            else
            {
                DoubleState newState = new DoubleState(EID);
                newState.turnsRemaining = turnsRemaining;
                newState.isDoubleLocked = turnsRemaining < 0 ? true : false;
                newState.percentage = percentage;

                entities.Add(newState.EID, newState);
                return newState;
            }
        }
        
        public static void Destroy(uint EID)
        {
            if (entities.ContainsKey(EID))
            {
                entities.Remove(EID);
            }
        }

        public static void Decrement()
        {
            // Mutates stored objects only, so the foreach over the dictionary stays valid.
            foreach(KeyValuePair<uint, DoubleState> keyValuePair in entities)
            {
                if (keyValuePair.Value.isDoubleLocked) continue;
                keyValuePair.Value.turnsRemaining--;
            }
        }

        public static List<uint> Expired()
        {
            List<uint> expiredStates = new List<uint>();
            foreach(KeyValuePair<uint, DoubleState> keyValuePair in entities)
            {
                if (keyValuePair.Value.isDoubleLocked == false && keyValuePair.Value.turnsRemaining <= 0)
                    expiredStates.Add(keyValuePair.Key);
            }
            return expiredStates;
        }

        public static void RemoveExpired()
        {
            Expired().ForEach((eid) =>
            {
                entities.Remove(eid);
            });
        }

        public static bool IsDouble(uint eid)
        {
            // Example: a count of 1 becomes 0 after one Decrement, so IsDouble is already false
            // before RemoveExpired runs.
            return entities.ContainsKey(eid) && (entities[eid].turnsRemaining > 0 || entities[eid].isDoubleLocked);
        }
    }
}
