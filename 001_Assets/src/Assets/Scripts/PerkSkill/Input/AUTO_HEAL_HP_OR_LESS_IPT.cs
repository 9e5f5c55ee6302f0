/*
 * Command input pairing an HP percentage threshold with a maximum HP; the constructor only
 * forwards the command ID, so callers must set both fields afterwards.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class AUTO_HEAL_HP_OR_LESS_IPT : CommandInput
    {
        ///<summary>
        /// 血量万分比时应该恢复治疗
        ///</summary>
        public float HpPercentage;

        /// <summary>
        /// 最大HP
        /// </summary>
        public int MaxHp;

        public AUTO_HEAL_HP_OR_LESS_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
