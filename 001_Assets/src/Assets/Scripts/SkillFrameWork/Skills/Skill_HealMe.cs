/*
 * Heals the player by the integer in parameter 1 through HealPlayerHP. Parameter 0 is only
 * counted, never read.
 */
using UnityEngine;
using GalriVo.Utility;
using GalriVo.Utility.Tools;

namespace GalriVo.SkillFrameWork.Skills
{
    /// <summary>
    /// 增加生命值
    /// </summary>
    [Skill("HealMe")]
    public class Skill_HealMe : BaseCharacterSkill<Skill_HealMe>
    {
        [GmMethod("HealMe")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 2)
            {
                DebugUtils.LogWarning("Not enough parameters. usage HealMe <EID><value>");
                return false;
            }

            // int.Parse throws on a value that is not an integer.
            int hp = int.Parse(parameters[1]);

            levelscene.HealPlayerHP(hp);
            return true;
        }
    }
}
