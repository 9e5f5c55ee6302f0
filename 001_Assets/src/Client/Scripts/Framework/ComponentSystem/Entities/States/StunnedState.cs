/*
 * Tracks stun per entity in a static dictionary keyed by entity id, with a turn count, icon name
 * and icon slot. Create inserts or overwrites, and a negative count locks the entry so Decrement
 * and Expired pass over it. Decrement refreshes only a monster's debuff label, never a character
 * display, and RemoveExpired drops unlocked entries at zero or below. IsStunned holds at a count
 * of zero or more or while locked.
 */
using System.Collections.Generic;

namespace GalriVo.GeneralComponents
{
    public class StunnedState : GalriVo.ComponentSys.Entity
    {
        public int spriteIndex = -1;
        public StunnedState(uint eid)
        {
            EID = eid;
        }

        public int turnsRemaining;
        public bool isStunLocked;
        public string imagename;

        public static Dictionary<uint, StunnedState> entities = new Dictionary<uint, StunnedState>();


        public static StunnedState Create(uint EID, int turnsRemaining, string imagename)
        {
            if (entities.ContainsKey(EID))
            {
                // An overwrite replaces the count outright and keeps spriteIndex, so re-stunning
                // with 1 cuts a remaining 3 down to 1.
                entities[EID].turnsRemaining = turnsRemaining;
                entities[EID].isStunLocked = turnsRemaining < 0 ? true : false;
                entities[EID].imagename = imagename;
                return entities[EID];
            }
            else
            {
                StunnedState newState = new StunnedState(EID);
                newState.turnsRemaining = turnsRemaining;
                newState.isStunLocked = turnsRemaining < 0 ? true : false;
                newState.imagename = imagename;
                newState.spriteIndex = -1;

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

        public static string GetImageName(uint EID)
        {
            if (entities.ContainsKey(EID))
            {
                return entities[EID].imagename; 
            }
            else return "skill_temp_attack";
        }

        public static void Decrement()
        {
            foreach(KeyValuePair<uint, StunnedState> keyValuePair in entities)
            {
                if (keyValuePair.Value.isStunLocked) continue;
                keyValuePair.Value.turnsRemaining--;

                
                {//-----------UI logic
                    // Only the monster manager is asked; an id with no monster object changes no
                    // label.
                    var UI = GalriVo.MonsterFramework.DWMonsterManager.Instance.GetMonsterObjByEID(keyValuePair.Key);
                    if (UI != null)
                        UI.UpdateDebBuffLabel(keyValuePair.Value.spriteIndex, keyValuePair.Value.turnsRemaining);
                }//---------End

            }
        }

        public static List<uint> Expired()
        {
            List<uint> expiredStates = new List<uint>();
            foreach(KeyValuePair<uint, StunnedState> keyValuePair in entities)
            {
                if (keyValuePair.Value.isStunLocked == false && keyValuePair.Value.turnsRemaining <= 0)
                    expiredStates.Add(keyValuePair.Key);
            }
            return expiredStates;
        }

        public static void RemoveExpired()
        {
            // Expired builds the key list first, so entries are removed outside the dictionary's
            // enumeration.
            Expired().ForEach((eid) =>
            {
                entities.Remove(eid);
            });
        }

        public static bool IsStunned(uint eid)
        {
            // Example: created with 1, one Decrement gives 0, and IsStunned stays true until
            // RemoveExpired.
            return entities.ContainsKey(eid) && (entities[eid].turnsRemaining >= 0 || entities[eid].isStunLocked);
        }
    }
}
