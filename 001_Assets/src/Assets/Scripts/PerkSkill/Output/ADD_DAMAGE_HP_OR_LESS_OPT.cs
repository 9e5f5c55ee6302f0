/*
 * Command output carrying a single integer field, addDAmage, which is zero by default.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class ADD_DAMAGE_HP_OR_LESS_OPT : CommandOutput
    {
        public int addDAmage;
    }
}
