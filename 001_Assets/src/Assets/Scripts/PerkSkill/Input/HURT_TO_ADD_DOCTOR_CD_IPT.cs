/*
 * Command input with no fields beyond the command ID it passes to the base.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class HURT_TO_ADD_DOCTOR_CD_IPT : CommandInput
    {
        public HURT_TO_ADD_DOCTOR_CD_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
