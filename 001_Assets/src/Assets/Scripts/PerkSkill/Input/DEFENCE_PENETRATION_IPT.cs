/*
 * Command input carrying an integer enemy defence value and an integer enemy color; the caller
 * fills both in after construction, or they stay zero.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class DEFENCE_PENETRATION_IPT : CommandInput
    {
        public int EnemyDefence;

        /// <summary>
        /// 敌人颜色
        /// </summary>
        public int EnemyColor;

        public DEFENCE_PENETRATION_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
