/*
 * Command input carrying one integer, HitCount, which starts at zero until the caller sets it.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class VAMPIRE_IPT : CommandInput
    {
        /// <summary>
        /// 英雄造成的伤害
        /// </summary>
        public int HitCount;

        public VAMPIRE_IPT(int commandID)
            : base(commandID)
        {

        }
    }
}
