/*
 * Holds combo-shield status per entity in a static dictionary keyed by entity id, with a turn
 * count, combo value, percentage and icon names. Create inserts or overwrites an entry, and a
 * negative count marks it locked, which Decrement skips and Expired leaves out. Decrement also
 * pushes the new count to a debuff label: the scene's icon list for a character, or the monster
 * object's label method for a monster. IsComboShield holds at a count of zero or more, so an entry
 * decremented to 0 still counts until RemoveExpired drops it.
 */
using System.Collections.Generic;
using GalriVo.ComponentSys;

namespace GalriVo.GeneralComponents
{
    public class ComboShieldState : GalriVo.ComponentSys.Entity
    {
        /// <summary>
        /// Icon slot that Decrement writes to; Create sets -1 for a new entry and leaves it
        /// unchanged when overwriting.
        /// </summary>
        public int spriteIndex = -1;
        public ComboShieldState(uint eid)
        {
            EID = eid;
        }

        public int turnsRemaining;
        public int combo;
        public float percentage;
        public bool isComboShieldLocked;
        public string imagename;
		public string imageNameDeBuff;

        public static Dictionary<uint, ComboShieldState> entities = new Dictionary<uint, ComboShieldState>();


        public static ComboShieldState Create(uint EID, int turnsRemaining, int combo, float percentage, string imagename)
        {
            if (entities.ContainsKey(EID))
            {
                entities[EID].turnsRemaining = turnsRemaining;
                entities[EID].combo = combo;
                entities[EID].percentage = percentage;
                entities[EID].isComboShieldLocked = turnsRemaining < 0 ? true : false;
                entities[EID].imagename = imagename;
				// Overwriting clears the debuff image name but keeps spriteIndex, so the entry's
				// icon slot survives re-creation.
				entities[EID].imageNameDeBuff = string.Empty;
                return entities[EID];
            }
            else
            {
                ComboShieldState newState = new ComboShieldState(EID);
                newState.turnsRemaining = turnsRemaining;
                newState.combo = combo;
                newState.percentage = percentage;
                newState.isComboShieldLocked = turnsRemaining < 0 ? true : false;
                newState.imagename = imagename;
                newState.spriteIndex = -1;
				newState.imageNameDeBuff = string.Empty;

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

        /// <summary>
        /// Unknown ids get the fixed fallback name rather than null.
        /// </summary>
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
            foreach(KeyValuePair<uint, ComboShieldState> keyValuePair in entities)
            {
                if (keyValuePair.Value.isComboShieldLocked) continue;
                keyValuePair.Value.turnsRemaining--;


                {//------UI logic
                    // The character lookup comes first; only an id that is not a character is
                    // tried as a monster, and an id found in neither updates no label.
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
                }//--------End
            }
        }

        public static List<uint> Expired()
        {
            List<uint> expiredStates = new List<uint>();
            foreach(KeyValuePair<uint, ComboShieldState> keyValuePair in entities)
            {
                if (keyValuePair.Value.isComboShieldLocked == false && keyValuePair.Value.turnsRemaining <= 0)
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

        public static bool IsComboShield(uint eid)
        {
            // Uses >= 0, unlike DoubleState's > 0: with turnsRemaining 1, one Decrement leaves 0
            // and the shield still applies until RemoveExpired.
            return entities.ContainsKey(eid) && (entities[eid].turnsRemaining >= 0 || entities[eid].isComboShieldLocked);
        }
    }
}
