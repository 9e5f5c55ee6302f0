/*
 * Command input with no fields beyond the command ID forwarded to the base.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class ENMEY_DIE_TO_ADD_DOCTOR_CD_IPT : CommandInput
    {
        public ENMEY_DIE_TO_ADD_DOCTOR_CD_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
