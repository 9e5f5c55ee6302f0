/*
 * Command output keeping an original and a current lock turn, plus the isShowResistance flag.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class TURN_LOCK_GEM_RESISTANCE_OPT : CommandOutput
    {
        public int originallyLockTurn;

        public int LockTurn;

        public bool isShowResistance;


    }
}
