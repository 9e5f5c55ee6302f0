/*
 * A skill registered as "Example" whose Run does no work and always returns true.
 */
using Utility.Tools;
using UnityEngine;
using GalriVo.Utility.Tools;
using GalriVo.Effects;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("Example")]
    public class Skill_Example : BaseMonsterSkill<Skill_Example>
    {
        public override bool Run(string[] parameters)
        {
            return true;
        }
    }
}
