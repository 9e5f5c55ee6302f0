/*
 * Removes the shadow state from one monster: the picked one, or a random one when none is picked.
 * A comet flies from the casting character to the target. When the comet completes, the shadow
 * debuff icon is removed and the shadow state is destroyed, and a warning is logged if no shadow
 * entry exists. The return value only reports that the comet was started.
 */
using System;
using System.Linq;
using UnityEngine;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.MonsterFramework;
using GalriVo.CharacterFramework;
using GalriVo.GeneralComponents;
using GalriVo.GemFramework;
using GalriVo.Effects;

namespace GalriVo.SkillFrameWork.Skills
{
    /// <summary>
    /// 为怪物解除大暗状态
    /// </summary>
    [Skill("Illuminate")]
    public class Skill_Illuminate : BaseCharacterSkill<Skill_Illuminate>
    {
        /// <summary>
        /// 清除选中的怪物的大暗状态，未选中时随机选一个怪物
        /// </summary>
        [GmMethod("Illuminate")]
        public override bool Run(params string[] parameters)
        {
            MonsterObject targetobj = null;
            if (parameters.Length < 1)
            {
                DebugUtils.LogWarning("Not enough parameters. usage Illuminate <EID>");
                return false;
            }

            uint eid = GetEID(parameters[0]);

            if (DWMonsterManager.Instance.monsterObjects.Count == 0)
            {
                return false;
            }

            // A picked EID of 0 means no selection, and Random.Range with int bounds returns an
            // index in [0, count).
            if (levelscene.battleSys.pickedMonsterEID == 0)
            {
                int randomindex = UnityEngine.Random.Range(0, DWMonsterManager.Instance.monsterObjects.Count);
                targetobj = DWMonsterManager.Instance.monsterObjects[randomindex];
            }
            else
            {
                targetobj = DWMonsterManager.Instance.GetMonsterObjByEID(levelscene.battleSys.pickedMonsterEID);
            }

            //startpos
            CharacterObject co = DWCharacterManager.Instance.GetCharacterObjByEID(eid);
            PathParticleEffect Comet = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");
            Comet.EffectPosition = new Vector2(co.Position.x + SceneManager.instance.sceneOffsetX, co.Position.y + SceneManager.instance.sceneOffsetY - 30f);
            // The comet colour comes from gem type 1 on every cast.
            Comet.EffectColor = GemType.GetGemColorByType(1u);
            Comet.AddTargetPosition(new Vector2(targetobj.Position.x + SceneManager.instance.sceneOffsetX, targetobj.Position.y + SceneManager.instance.sceneOffsetY + targetobj._sprite.y));
            Comet.EffectDelay = 0.1f;
            Comet.PlayEffect();
            Comet.OnComplete += delegate
            {
                
                // The shadow entry is checked when the comet lands, not at cast time, so it may
                // have appeared or gone in between.
                if(ShadowState.entities.ContainsKey(targetobj.EID))
                {
                    int shadowIndex = ShadowState.entities[targetobj.EID].spriteIndex;
                    targetobj.RemoveDeBuffByIndex(shadowIndex);
                }
                else
                {
                    DebugUtils.LogWarning("Skill_Illuminate Run ContainsKey GalriVo.GeneralComponents.ShadowState.entities.Count = " + ShadowState.entities.Count + ", targetobj.EID = " + targetobj.EID);
                }
                
                // This runs in both branches, so the state is cleared even when no entry was
                // found.
                ShadowState.Destroy(targetobj.EID);
                return;
            };
            
            return true;
        }
    }
}
