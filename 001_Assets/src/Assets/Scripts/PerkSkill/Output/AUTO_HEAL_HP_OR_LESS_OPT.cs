/*
 * Command output carrying one integer, addHP, which is zero unless it is set.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
    public class AUTO_HEAL_HP_OR_LESS_OPT : CommandOutput
    {
        public int addHP;
    }
}
