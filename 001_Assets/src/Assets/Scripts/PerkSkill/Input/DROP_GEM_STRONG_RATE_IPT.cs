/*
 * Command input carrying a single integer color, which stays zero until it is assigned.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class DROP_GEM_STRONG_RATE_IPT : CommandInput
    {
        public int color;

        public DROP_GEM_STRONG_RATE_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
