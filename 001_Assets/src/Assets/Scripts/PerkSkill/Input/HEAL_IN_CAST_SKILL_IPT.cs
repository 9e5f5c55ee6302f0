/*
 * Command input carrying the player's maximum HP, which stays zero unless the caller assigns it.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    /// <summary>
    /// 圣光，恢复效果增加
    /// </summary>
    public class HEAL_IN_CAST_SKILL_IPT : CommandInput
    {
        public int playerMaxHp;

        public HEAL_IN_CAST_SKILL_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
