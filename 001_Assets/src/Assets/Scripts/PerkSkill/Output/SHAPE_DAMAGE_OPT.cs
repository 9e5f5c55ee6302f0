/*
 * Command output with integer damage, the isShowLabel flag and a float total percentage.
 */
using UnityEngine;


namespace GalriVo.PerkSkillFrameWork.Output
{
    public class SHAPE_DAMAGE_OPT : CommandOutput
    {
        public int damage;

        public bool isShowLabel;

        public float totalpercentage;
    }
}
