/*
 * Tracks immunity per entity in a static dictionary keyed by entity id, with a turn count, icon
 * name and icon slot. Unlike the other status records, Create on an existing id merges rather than
 * replaces: the count only grows, and a lock set by a negative count stays. Decrement counts
 * unlocked entries down and updates the debuff label on the character or monster display.
 * RemoveExpired drops unlocked entries at zero or below, and IsImmune holds at a count of zero or
 * more or while locked.
 */
using System.Collections.Generic;
using GalriVo.ComponentSys;

namespace GalriVo.GeneralComponents
{
    public class ImmuneState : GalriVo.ComponentSys.Entity
    {
        public int spriteIndex = -1;
        public ImmuneState(uint eid)
        {
            EID = eid;
        }

        public int turnsRemaining;
        public bool isImmuneked;
        public string imagename;

        public static Dictionary<uint, ImmuneState> entities = new Dictionary<uint, ImmuneState>();


        public static ImmuneState Create(uint EID, int turnsRemaining, string imagename)
        {
            // Example: existing count 2 with new 5 ends at 5; existing 5 with new 2 stays 5; a new
            // -1 leaves 5 and sets the lock.
            if (entities.ContainsKey(EID))
            {
                // Switch to the largest value.
                entities[EID].turnsRemaining = entities[EID].turnsRemaining < turnsRemaining ? turnsRemaining : entities[EID].turnsRemaining;
                // The lock is sticky: a negative new count sets it and a positive one never clears
                // it.
                entities[EID].isImmuneked = entities[EID].isImmuneked || turnsRemaining < 0;
                entities[EID].imagename = imagename;
                return entities[EID];
            }
            else
            {
                ImmuneState newState = new ImmuneState(EID);
                newState.turnsRemaining = turnsRemaining;
                newState.isImmuneked = turnsRemaining < 0 ? true : false;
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
            foreach(KeyValuePair<uint, ImmuneState> keyValuePair in entities)
            {
                if (keyValuePair.Value.isImmuneked) continue;
                keyValuePair.Value.turnsRemaining--;

                {//---------UI logic
                    // As in ComboShieldState, a character id writes the scene's icon label, and
                    // any other id goes to the monster's label method if that monster is found.
                    if (GalriVo.CharacterFramework.DWCharacterManager.Instance.GetCharacterObjByEID(keyValuePair.Key) != null)
                    {
                        var flowT = global::SceneManager.instance.currentScene as global::LevelScene;
                        flowT.DeBuffIcon[keyValuePair.Value.spriteIndex].label.text = keyValuePair.Value.turnsRemaining.ToString();
                    }
                    else
                    {
                        var UI = GalriVo.MonsterFramework.DWMonsterManager.Instance.GetMonsterObjByEID(keyValuePair.Key);
                        if (UI != null)
                            UI.UpdateDebBuffLabel(keyValuePair.Value.spriteIndex, keyValuePair.Value.turnsRemaining);
                    }
                }//---------End
            }
        }

        public static List<uint> Expired()
        {
            List<uint> expiredStates = new List<uint>();
            foreach(KeyValuePair<uint, ImmuneState> keyValuePair in entities)
            {
                if (keyValuePair.Value.isImmuneked == false && keyValuePair.Value.turnsRemaining <= 0)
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

        public static bool IsImmune(uint eid)
        {
            // Zero still counts as immune, so an entry decremented from 1 to 0 applies until
            // RemoveExpired runs.
            return entities.ContainsKey(eid) && (entities[eid].turnsRemaining >= 0 || entities[eid].isImmuneked);
        }
    }
}
