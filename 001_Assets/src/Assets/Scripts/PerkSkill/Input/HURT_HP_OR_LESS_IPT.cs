/*
 * Command input carrying a float HP percentage and an integer hurt value, both set by the caller.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class HURT_HP_OR_LESS_IPT : CommandInput
    {
        public float HpPercentage;

        public int hurtValue;
        
        public HURT_HP_OR_LESS_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
