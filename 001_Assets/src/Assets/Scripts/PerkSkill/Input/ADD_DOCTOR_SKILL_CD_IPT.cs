/*
 * Command input carrying one integer SkillCD, which stays zero unless it is set after
 * construction.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class ADD_DOCTOR_SKILL_CD_IPT : CommandInput
    {
        public int SkillCD;

        public ADD_DOCTOR_SKILL_CD_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
