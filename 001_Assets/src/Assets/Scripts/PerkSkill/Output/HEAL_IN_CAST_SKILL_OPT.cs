/*
 * Command output carrying one integer, addhp, which is zero by default.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
    public class HEAL_IN_CAST_SKILL_OPT : CommandOutput
    {
        public int addhp;
    }
}
