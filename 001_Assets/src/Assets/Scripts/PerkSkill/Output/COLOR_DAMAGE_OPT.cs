/*
 * Command output carrying one integer damage value, which is zero by default.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class COLOR_DAMAGE_OPT : CommandOutput
    {
        public int damage;
    }
}
