/*
 * Command input with no fields; only its command ID reaches the base.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Input
{
    public class WAVE_STRONG_IPT : CommandInput
    {
        public WAVE_STRONG_IPT(int commandID) : base(commandID)
        { 

        }
    }
}
