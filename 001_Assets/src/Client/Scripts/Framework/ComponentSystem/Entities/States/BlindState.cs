/*
 * Tracks blind entities and their remaining turns in one static dictionary keyed by entity id.
 * Create inserts or overwrites the entry for an id, and a negative turn count marks it locked,
 * which Decrement skips and Expired leaves out. Decrement followed by RemoveExpired counts active
 * entries down and drops those reaching zero. IsBlind holds while the count is above zero or the
 * entry is locked.
 */
using System.Collections.Generic;

namespace GalriVo.GeneralComponents
{
    public class BlindState : GalriVo.ComponentSys.Entity
    {
        public BlindState(uint eid)
        {
            EID = eid;
        }

        public int turnsRemaining;
        public bool isBlindLocked;

        public static Dictionary<uint, BlindState> entities = new Dictionary<uint, BlindState>();


        public static BlindState Create(uint EID, int turnsRemaining)
        {
            if (entities.ContainsKey(EID))
            {
                entities[EID].turnsRemaining = turnsRemaining;
                // Re-creating for an existing id replaces the count outright, so a shorter new
                // count shortens the blindness.
                entities[EID].isBlindLocked = turnsRemaining < 0 ? true : false;
                return entities[EID];
            }
            else
            {
                BlindState newState = new BlindState(EID);
                newState.turnsRemaining = turnsRemaining;
                newState.isBlindLocked = turnsRemaining < 0 ? true : false;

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
            // Only fields of the stored objects change, not the dictionary itself, so decrementing
            // inside the foreach is valid.
            foreach(KeyValuePair<uint, BlindState> keyValuePair in entities)
            {
                if (keyValuePair.Value.isBlindLocked) continue;
                keyValuePair.Value.turnsRemaining--;
            }
        }

        public static List<uint> Expired()
        {
            List<uint> expiredStates = new List<uint>();
            foreach(KeyValuePair<uint, BlindState> keyValuePair in entities)
            {
                if (keyValuePair.Value.isBlindLocked == false && keyValuePair.Value.turnsRemaining <= 0)
                    expiredStates.Add(keyValuePair.Key);
            }
            return expiredStates;
        }

        public static void RemoveExpired()
        {
            // Expired gathers the keys first, so removal does not alter the dictionary during its
            // own enumeration.
            Expired().ForEach((eid) =>
            {
                entities.Remove(eid);
            });
        }

        public static bool isExpired(uint eid)
        {
            // Checks the count but not the lock, so an entry created with -1 reports expired here
            // while Expired() leaves it out.
            return entities.ContainsKey(eid) && entities[eid].turnsRemaining <= 0;
        }

        public static bool IsBlind(uint eid)
        {
            return entities.ContainsKey(eid) && (entities[eid].turnsRemaining > 0 || entities[eid].isBlindLocked);
        }
    }
}
