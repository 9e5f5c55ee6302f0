/*
 * Command output carrying one float, magnification, which defaults to zero.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
    public class COLOR_2_COLOR_DAMAGE_OPT : CommandOutput
    {
        public float magnification;
    }
}
