/*
 * Adds the given number of seconds to the level's wave time.
 */
using UnityEngine;
using GalriVo.Utility;
using GalriVo.Utility.Tools;

namespace GalriVo.SkillFrameWork.Skills
{
    /// <summary>
    /// 增加游戏时间
    /// </summary>
    [Skill("IncreaseTimeLimit")]
    public class Skill_IncreaseTimeLimit : BaseCharacterSkill<Skill_IncreaseTimeLimit>
    {
        [GmMethod("IncreaseTimeLimit")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 2)
            {
                DebugUtils.LogWarning("Not enough parameters. usage IncreaseTimeLimit <EID><second>");
                return false;
            }

            float seconds = float.Parse(parameters[1]);
            // The seconds add to the current value, so repeated casts stack and a negative value
            // shortens the limit.
            levelscene.WaveTime += seconds;
            return true;
        }
    }
}
