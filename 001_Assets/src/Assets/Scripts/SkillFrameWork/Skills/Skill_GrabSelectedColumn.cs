/*
 * Puts the level scene in GrabSelectedColumn mode and grabs the held gem with its EID and first
 * type. Returns false and changes nothing when the scene or its grab gem is missing.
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
    [Skill("GrabSelectedColumn")]
    public class Skill_GrabSelectedColumn : BaseCharacterSkill<Skill_GrabSelectedColumn>
    {
        [GmMethod("GrabSelectedColumn")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 1)
            {
                DebugUtils.LogWarning("Not enough parameters. usage GrabSelectedColumn <EID>");
                return false;
            }
            if (null == levelscene || null == levelscene.grabGem)
            {
                return false;
            }
            levelscene.InGameGrabGemMode = LevelScene.GrabGemMode.GrabSelectedColumn;
            uint eid = levelscene.grabGem.eID;
            // The first entry of the gem's types list is used as the colour; a gem with no types
            // would fail here.
            uint colorID = DWGemManager.Instance.gemtypes[eid].types[0];
            levelscene.GMGrabSelectedGem(new string[]{ eid.ToString(), 
                                                        colorID.ToString()});
            return true;
        }


    }
}
