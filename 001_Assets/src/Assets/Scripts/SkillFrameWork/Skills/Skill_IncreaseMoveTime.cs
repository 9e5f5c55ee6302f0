/*
 * Extends the touch time by forwarding the seconds and turn count to GMChangeTouchTime and
 * returning its result.
 */
using UnityEngine;
using GalriVo.Utility;
using GalriVo.Utility.Tools;

namespace GalriVo.SkillFrameWork.Skills
{
    /// <summary>
    /// 增加游戏时间
    /// </summary>
    [Skill("IncreaseMoveTime")]
    public class Skill_IncreaseMoveTime : BaseCharacterSkill<Skill_IncreaseMoveTime>
    {
        [GmMethod("IncreaseMoveTime")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 3)
            {
                DebugUtils.LogWarning("Not enough parameters. usage IncreaseMoveTime <EID><time><turn>");
                return false;
            }

            // Parameter 0 is dropped, and seconds and turns are passed on in that order.
            return levelscene.GMChangeTouchTime(new string[]{
                                                        parameters[1],     //seconds
                                                                parameters[2]      //turn
                                                            });
        }
    }
}
