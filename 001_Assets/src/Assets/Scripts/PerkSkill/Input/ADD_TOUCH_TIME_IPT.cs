/*
 * Command input with no fields of its own, only the command ID passed to the base.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class ADD_TOUCH_TIME_IPT : CommandInput
    {
        public ADD_TOUCH_TIME_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
