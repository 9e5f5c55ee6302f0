/*
 * Command input holding a float HP percentage and an integer damage value; the constructor only
 * forwards the command ID, so both fields stay zero until the caller sets them.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class ADD_DAMAGE_HP_OR_LESS_IPT : CommandInput
    {
        public float HpPercentage;

        public int Dmage;

        public ADD_DAMAGE_HP_OR_LESS_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
