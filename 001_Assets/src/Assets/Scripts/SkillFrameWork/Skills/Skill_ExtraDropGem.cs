/*
 * Arms an extra gem drop by storing a gem type and a maximum count in public fields and resetting
 * the drop counter. No gems are dropped here; the fields only record the request.
 */
using UnityEngine;
using GalriVo.GemFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.GeneralComponents;
using GalriVo.Effects;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("ExtraDropGem")]
    public class Skill_ExtraDropGem : BaseCharacterSkill<Skill_ExtraDropGem>
    {
        public bool isDropGemType;
        public uint DropGemType;
        public int DropGemCount;
        public int DropGemMaxCount;
        [GmMethod("ExtraDropGem")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 3)
            {
                DebugUtils.LogWarning("Not enough parameters. usage ExtraDropGem <EID><color><number>");
                return false;
            }
            uint type = uint.Parse(parameters[1]);
            int maxcount = int.Parse(parameters[2]);


            // The counter restarts at 0 on every run, so a new cast replaces the previous request.
            isDropGemType = true;
            DropGemType = type;
            DropGemCount = 0;
            DropGemMaxCount = maxcount;
            return true;
        }
    }
}
