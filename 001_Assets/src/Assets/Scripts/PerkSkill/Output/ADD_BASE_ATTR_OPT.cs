/*
 * Command output that picks hp, heal or atk through an enum and carries integer and float amount
 * fields.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
    public class ADD_BASE_ATTR_OPT : CommandOutput
    {
        public enum AttrType
        {
            hp, heal, atk
        }

        /// <summary>
        /// This defaults to hp, the enum's first value, when it is never set.
        /// </summary>
        public AttrType type;

        public int value;

        public float percentage;

        public int playeraddhp;

        public int playeraddheal;

        public float atkpercentage;
    }
}
