/*
 * Command output carrying one integer, ADD_SkillCD, which defaults to zero.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class ADD_DOCTOR_SKILL_CD_OPT : CommandOutput
    {
        public int ADD_SkillCD;
    }
}
