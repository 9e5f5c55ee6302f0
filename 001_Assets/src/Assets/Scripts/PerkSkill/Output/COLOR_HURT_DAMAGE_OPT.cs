/*
 * Command output carrying one integer, hutrdamage, which is zero by default.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
    public class COLOR_HURT_DAMAGE_OPT : CommandOutput
    {
        public int hutrdamage;
    }
}
