/*
 * Heals the player by a fraction of maximum HP given in parameter 1.
 */
using UnityEngine;
using GalriVo.Utility;
using GalriVo.Utility.Tools;

namespace GalriVo.SkillFrameWork.Skills
{
    /// <summary>
    /// 增加生命值比例
    /// </summary>
    [Skill("HealMePer")]
    public class Skill_HealMePer : BaseCharacterSkill<Skill_HealMePer>
    {
        [GmMethod("HealMePer")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 2)
            {
                DebugUtils.LogWarning("Not enough parameters. usage HealMePer <EID><value>");
                return false;
            }

            float percentage = float.Parse(parameters[1]);
            // The result is truncated, so 0.25 of 1000 gives 250 and 0.001 of 500 gives 0.
            int hp = (int)(levelscene.playMaxHp * percentage);
            levelscene.HealPlayerHP(hp);
            return true;
        }
    }
}
