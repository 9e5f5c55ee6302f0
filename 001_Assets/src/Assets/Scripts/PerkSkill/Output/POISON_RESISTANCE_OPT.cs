/*
 * Command output carrying one float, percentage, which is zero until assigned.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class POISON_RESISTANCE_OPT : CommandOutput
    {
        public float percentage;
    }
}
