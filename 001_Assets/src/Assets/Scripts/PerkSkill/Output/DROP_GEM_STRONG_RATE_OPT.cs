/*
 * Command output carrying one float, addreate, which is zero until it is set.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class DROP_GEM_STRONG_RATE_OPT : CommandOutput
    {
        public float addreate;
    }
}
