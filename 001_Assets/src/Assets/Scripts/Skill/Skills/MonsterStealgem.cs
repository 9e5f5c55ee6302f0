/*
 * Runs a monster skill that sends a comet from the triggering monster to a fixed point and then
 * removes gems of one type from the gem board through a GM command. The gem type is either the
 * most common one on the board or a random type present on it, chosen when the comet lands so it
 * reflects the board at that moment. The monster is held in UseAbility from launch until a 1.9
 * second tween after the steal returns it to ReRoll.
 */
using GalriVo.CharacterFramework;
using GalriVo.Effects;
using GalriVo.GemFramework;
using GalriVo.GeneralComponents;
using GalriVo.MonsterFramework;
using GalriVo.SkillFrameWork;
using GalriVo.Utility;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace GalriVo.SkillFrameWork.Skills
{
    [SkillAttribute("MonsterStealgem")]
    public class Skill_MonsterStealgem : BaseMonsterSkill<Skill_MonsterStealgem>
    {
        [GmMethod("MonsterStealgem")]
        public override bool Run(string[] parameters)
        {
            if (parameters.Length < 1)
            {
                DebugUtils.LogWarning("Not enough parameters. usage MonsterStealgem <MonsterEID><Most>");
                return false;
            }

            uint TriggerEID = GetEID(parameters[0]);
            MonsterObject monsterObject = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);
            if (monsterObject == null)
            {
                DebugUtils.LogWarning("Invalid EID");
                return false;
            }

            PathParticleEffect effect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");
            effect.EffectPosition = monsterObject.Position;
            effect.EffectColor = GemType.GetGemColorByType(1);
            Vector2 slotCenter = new Vector2();
            // The comet's end point is a fixed screen position, not taken from the board layout.
            slotCenter.x = 350f;
            slotCenter.y = 300f;
            effect.AddTargetPosition(slotCenter);

            effect.OnComplete += () =>
            {
                uint gemType = 0;
                // The most-common choice needs exactly three parameters with "-1" in the second;
                // any other count or value falls through to a random pick. Example: {eid, "-1", x}
                // takes the most common type, while {eid, "-1"} picks at random.
                if (parameters.Length == 3 && parameters[1] == "-1")
                {
                    gemType = GemType.GetMostTypeInGemBoard();
                }
                else
                {
                    List<uint> allType = GemType.GetAllTypesInGemBoard();
                    // The int overload of Random.Range excludes its upper bound, so the index
                    // stays within allType.
                    int random = UnityEngine.Random.Range(0, allType.Count);
                    gemType = allType[random];
                }

                GMTool.HandleSingleCommand("stealgemsoftype", new string[] { gemType.ToString() });

                GoTweenChain chain2 = Factory.CreateTweenChain();
                // Delay before the caster leaves UseAbility, giving the steal time to play out
                // first.
                chain2.appendDelay(1.9F);
                chain2.setOnCompleteHandler(
                        (AbstractGoTween tween) =>
                        {
                            if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null)
                            {
                                DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
                            }

                        });
                chain2.play();
            };
            effect.PlayEffect();
            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;
            return true;
        }
    }
}
