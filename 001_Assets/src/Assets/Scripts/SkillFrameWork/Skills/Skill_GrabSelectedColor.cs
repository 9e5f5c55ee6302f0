/*
 * Switches the level scene to GrabSelectedColor mode and grabs the held gem by its EID and first
 * type. The EID parameter is only checked for presence, because the gem comes from
 * levelscene.grabGem. Without a scene or a grab gem the skill does nothing.
 */
using UnityEngine;
using GalriVo.GemFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;

namespace GalriVo.SkillFrameWork.Skills
{
    /// <summary>
    /// 获取一个技能
    /// </summary>
    [Skill("GrabSelectedColor")]
    public class Skill_GrabSelectedColor : BaseCharacterSkill<Skill_GrabSelectedColor>
    {
        [GmMethod("GrabSelectedColor")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 1)
            {
                DebugUtils.LogWarning("Not enough parameters. usage GrabSelectedColor <EID>");
                return false;
            }
            if (null == levelscene || null == levelscene.grabGem)
            {
                return false;
            }
            levelscene.InGameGrabGemMode = LevelScene.GrabGemMode.GrabSelectedColor;
            uint eid = levelscene.grabGem.eID;
            // Only the first listed type is passed, so a gem with several types is grabbed as that
            // type.
            uint colorID = DWGemManager.Instance.gemtypes[eid].types[0];
            levelscene.GMGrabSelectedGem(new string[]{ eid.ToString(), 
                                                        colorID.ToString()});
            return true;
        }


    }
}
