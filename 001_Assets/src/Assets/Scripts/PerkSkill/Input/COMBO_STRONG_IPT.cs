/*
 * Command input pairing a combo total with a damage value; the constructor sets neither of them.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class COMBO_STRONG_IPT : CommandInput
    {
        public int totalcombo;

        public int damage;

        public COMBO_STRONG_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
