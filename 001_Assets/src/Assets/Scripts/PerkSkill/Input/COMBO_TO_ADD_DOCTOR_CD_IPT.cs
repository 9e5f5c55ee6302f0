/*
 * Command input with no fields of its own, identified only by its command ID.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class COMBO_TO_ADD_DOCTOR_CD_IPT : CommandInput
    {
        public COMBO_TO_ADD_DOCTOR_CD_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
