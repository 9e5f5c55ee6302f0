/*
 * Command output holding integer damage, a float total percentage and AccomplishNumber, all zero
 * until they are assigned.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class MATCH_GEM_STRONG_OPT : CommandOutput
    {
        public int damage;

        public float totalpercentage;

        /// <summary>
        /// 完成的数量
        /// </summary>
        public int AccomplishNumber;
    }
}
