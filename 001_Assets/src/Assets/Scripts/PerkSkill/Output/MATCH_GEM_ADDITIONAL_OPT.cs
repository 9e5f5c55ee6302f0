/*
 * Command output carrying one float, addpercentage, which is zero by default.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
    public class MATCH_GEM_ADDITIONAL_OPT : CommandOutput
    {
        public float addpercentage;
    }
}
