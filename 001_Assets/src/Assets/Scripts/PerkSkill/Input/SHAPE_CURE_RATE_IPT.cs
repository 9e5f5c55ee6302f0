/*
 * Command input that maps string keys to integer values and also holds the player's maximum HP.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalriVo.PerkSkillFrameWork.Input
{
    public class SHAPE_CURE_RATE_IPT : CommandInput
    {
    
        /// <summary>
        /// This is not initialized here, so it stays null until the caller assigns a dictionary.
        /// </summary>
        public Dictionary<string, int> shapename;

        public int PlayerMaxHp;

        public SHAPE_CURE_RATE_IPT(int commandID)
            : base(commandID)
        {
            
        }
    }

}
