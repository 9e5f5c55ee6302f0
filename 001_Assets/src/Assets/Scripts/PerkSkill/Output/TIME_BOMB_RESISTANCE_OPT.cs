/*
 * Command output pairing a float total percentage with an integer TimeBombDamage.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
    public class TIME_BOMB_RESISTANCE_OPT : CommandOutput
    {
        public float totalpercentage;

        public int TimeBombDamage;
    }
}
