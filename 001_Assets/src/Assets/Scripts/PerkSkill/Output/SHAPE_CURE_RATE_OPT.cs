/*
 * Command output pairing an integer addhp with a float total percentage.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class SHAPE_CURE_RATE_OPT : CommandOutput
    {
        public int addhp;

        public float totalpercentage;
    }
}
