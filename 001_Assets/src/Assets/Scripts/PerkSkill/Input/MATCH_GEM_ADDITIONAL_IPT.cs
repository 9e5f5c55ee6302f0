/*
 * Command input carrying a gem color and a gem count, both integers assigned after construction.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class MATCH_GEM_ADDITIONAL_IPT : CommandInput
    {

        public int color;

        public int gemcount;

        public MATCH_GEM_ADDITIONAL_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
