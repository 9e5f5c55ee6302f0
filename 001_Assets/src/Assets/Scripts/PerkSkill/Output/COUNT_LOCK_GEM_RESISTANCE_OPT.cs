/*
 * Command output holding a total gem count, an original lock count, a current lock count and the
 * isShowResistance flag.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class COUNT_LOCK_GEM_RESISTANCE_OPT : CommandOutput
    {
        public int TotalGemCount;

        public int originallyLockCount;

        public int LockCount;

        public bool isShowResistance;
    }
}
