/*
 * Command output carrying one integer, addhp, which is zero until assigned.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
    public class AUTO_HEAL_OPT : CommandOutput
    {
        public int addhp;
    }
}
