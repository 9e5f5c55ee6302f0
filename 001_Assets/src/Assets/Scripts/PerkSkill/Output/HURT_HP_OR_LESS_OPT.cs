/*
 * Command output carrying one integer, hurtValue, which is zero until assigned.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
    public class HURT_HP_OR_LESS_OPT : CommandOutput
    {
        public int hurtValue;
    }
}
