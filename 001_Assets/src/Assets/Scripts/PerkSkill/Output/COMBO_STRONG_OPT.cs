/*
 * Command output holding integer damage, a float total percentage, an integer combo limit and the
 * isShowFlabel flag.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
    public class COMBO_STRONG_OPT : CommandOutput
    {
        public int damage;

        public float totalpercentage;

        public int combolimit;

        public bool isShowFlabel;
    }
}
