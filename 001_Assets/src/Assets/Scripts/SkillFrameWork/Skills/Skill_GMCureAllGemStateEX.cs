/*
 * Resets every gem state to Normal except Stable and CrackInTime states. The Gems effect plays on
 * each reset gem that still has a sprite. Always returns true.
 */
using UnityEngine;
using GalriVo.GemFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.Effects;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("GMCureAllGemStateEX")]
    public class Skill_GMCureAllGemStateEX : BaseCharacterSkill<Skill_GMCureAllGemStateEX>
    {
        /// <summary>
        /// GM 净化状态(宝石) 用于全净化技能
        /// </summary>
        [GmMethod("GMCureAllGemStateEX")]
        public override bool Run(params string[] parameters)
        {
            // Only the stateType field of each value changes; no entries are added or removed
            // while the dictionary is enumerated.
            foreach (var pair in DWGemManager.Instance.gemStates)
            {
                //no micro curing effect
                if (pair.Value.stateType == GemState.StateType.Stable) continue;
                if (pair.Value.stateType == GemState.StateType.CrackInTime)
                {
                    continue;
                }
                    
                pair.Value.stateType = GemState.StateType.Normal;
                // A state whose gem has no sprite is still reset, just without the effect.
                GemSprite gem = DWGemManager.Instance.FindGemWithEID(pair.Value.EID);
                if (gem != null)
                {
                    EffectManager.Instance.PlayEffect("Gems", gem.GetPosition());
                }
            }
            return true;
        }
    }
}
