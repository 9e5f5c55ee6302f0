/*
 * Command input carrying a combo total and the player's maximum HP, both assigned by the caller
 * after construction.
 */
using UnityEngine;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class AUTO_HEAL_IPT : CommandInput
    {
        public int totalcombo;
        
        public int playerMaxHp;

        public AUTO_HEAL_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }
}
