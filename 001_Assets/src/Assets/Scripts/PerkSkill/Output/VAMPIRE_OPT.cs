/*
 * Command output carrying one integer, addHeal, which is zero by default.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
    public class VAMPIRE_OPT : CommandOutput
    {
        public int addHeal;
    }
}
