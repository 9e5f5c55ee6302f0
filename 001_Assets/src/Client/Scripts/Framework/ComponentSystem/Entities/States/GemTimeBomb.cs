/*
 * Tracks timed bombs per entity in a static dictionary keyed by entity id, each with a turn count,
 * damage, percentage, reset flag and an optional countdown label. Unlike the status classes there
 * is no lock: Decrement lowers every count and refreshes its label, and Expired reports each entry
 * at zero or below. IsTimeBomb holds at zero or more, so a bomb that has just reached 0 still
 * reports as a bomb until RemoveExpired drops it.
 */
using System.Collections.Generic;
using System;

namespace GalriVo.GeneralComponents
{
    public class GemTimeBomb : GalriVo.ComponentSys.Entity
    {
        public GemTimeBomb(uint eid)
        {
            EID = eid;
        }

        public int turnsRemaining;
        public int damage;
        public float percentage;
        public bool isReset;
        public string imagename;
        /// <summary>
        /// Held weakly so this record does not keep the label alive; UpdateRemainingCounter checks
        /// both liveness and the cast before writing.
        /// </summary>
        public WeakReference countDownLabel;
        
        public static Dictionary<uint, GemTimeBomb> entities = new Dictionary<uint, GemTimeBomb>();

        public void UpdateRemainingCounter()
        {
            // Clamped so the label shows 0 instead of a negative count; for example, -2 displays
            // as 0.
            int remainingCounter = turnsRemaining <= 0 ? 0 : turnsRemaining;

            if (countDownLabel != null && countDownLabel.IsAlive)
            {
                FLabel label = countDownLabel.Target as FLabel;
                if (label != null)
                {
                    label.text = remainingCounter.ToString();
                }
            }        
        }

        public static GemTimeBomb Create(uint EID, int turnsRemaining, int damage, float percentage, bool reset, FLabel label)
        {
            if (entities.ContainsKey(EID))
            {
                entities[EID].turnsRemaining = turnsRemaining;
                entities[EID].damage = damage;
                entities[EID].percentage = percentage;
                entities[EID].isReset = reset;
                // A null label on overwrite keeps the previous reference rather than clearing it.
                if (label != null) entities[EID].countDownLabel = new WeakReference(label);

                return entities[EID];
            }
            else
            {
                GemTimeBomb newState = new GemTimeBomb(EID);
                newState.turnsRemaining = turnsRemaining;
                newState.damage = damage;
                newState.percentage = percentage;
                newState.isReset = reset;

                entities.Add(newState.EID, newState);

                if (label != null) newState.countDownLabel = new WeakReference(label);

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
            foreach(KeyValuePair<uint, GemTimeBomb> keyValuePair in entities)
            {
                // Every entry counts down, since there is no locked case to skip.
                keyValuePair.Value.turnsRemaining--;
                keyValuePair.Value.UpdateRemainingCounter();
            }
        }

        public static List<uint> Expired()
        {
            List<uint> expiredStates = new List<uint>();
            foreach(KeyValuePair<uint, GemTimeBomb> keyValuePair in entities)
            {
                if (keyValuePair.Value.turnsRemaining <= 0)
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

        public static bool IsTimeBomb(uint eid)
        {
            return entities.ContainsKey(eid) && entities[eid].turnsRemaining >= 0;
        }
    }
}
