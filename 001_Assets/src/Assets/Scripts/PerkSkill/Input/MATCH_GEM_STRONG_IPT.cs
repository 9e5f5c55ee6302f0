/*
 * Command input carrying damage, a matched gem count and a color, all integers that the caller
 * sets.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class MATCH_GEM_STRONG_IPT : CommandInput
    {
        public int damage;

        public int matchgemcount;

        public int color;

        public MATCH_GEM_STRONG_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
