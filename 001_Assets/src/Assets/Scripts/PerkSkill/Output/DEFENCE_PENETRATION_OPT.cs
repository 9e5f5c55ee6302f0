/*
 * Command output carrying one integer, addDefence, which is zero by default.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class DEFENCE_PENETRATION_OPT : CommandOutput
    {
        public int addDefence;
    }
}
