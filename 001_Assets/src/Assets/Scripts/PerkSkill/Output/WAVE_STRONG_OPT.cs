/*
 * Command output holding one color and percentage pair and a dictionary from integer keys to float
 * percentages.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalriVo.PerkSkillFrameWork.Output
{
    public class WAVE_STRONG_OPT : CommandOutput
    {
        /// <summary>
        /// This is created together with the object, so it is not null unless it is reassigned; its
        /// color and percentage start at zero.
        /// </summary>
        public ColorToDamage colortodamage = new ColorToDamage();

        /// <summary>
        /// The dictionary starts empty.
        /// </summary>
        public Dictionary<int, float> totalPercentage = new Dictionary<int , float>();
        
        public class ColorToDamage
        {
            public int color;
            public float percentage;
        }
    }
}
