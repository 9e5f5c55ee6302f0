/*
 * Runs the MonsterDecreaseMoveTime skill. After checking the monster EID, it sets the monster to
 * UseAbility and fires a Comet path effect from the monster to a fixed point. The move-time
 * decrease is applied only when that effect completes, to the first character, through
 * levelscene.GMDecreaseMoveTimeCharacter with the seconds and turn arguments. The callback then
 * creates or refreshes the debuff icon tracked in MoveTimeState and returns the monster to ReRoll.
 * Run itself returns true as soon as the effect starts.
 */
using System;
using Utility.Tools;
using UnityEngine;
using GalriVo.Utility.Tools;
using GalriVo.Effects;
using GalriVo.MonsterFramework;
using GalriVo.GemFramework;
using GalriVo.CharacterFramework;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("MonsterDecreaseMoveTime")]
    public class Skill_MonsterDecreaseMoveTime : BaseMonsterSkill<Skill_MonsterDecreaseMoveTime>
    {
        [GmMethod("MonsterDecreaseMoveTime")]
        public override bool Run(string[] parameters)
        {
            // Needs EID, seconds and turn, and an optional fourth argument picks the ability image
            // for the debuff icon.
            if (parameters.Length < 3)
            {
                Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterDecreaseMoveTime <MonsterEID><seconds><turn>");
                return false;
            }
            
            uint TriggerEID = GetEID(parameters[0]);
			var mobj = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);
			
			if (mobj == null)
			{
                Utility.DebugUtils.LogWarning("Invalid EID");              
				return false;
			}

            PathParticleEffect effect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");
            effect.EffectPosition = mobj.Position;
            effect.EffectColor = GemType.GetGemColorByType(1);
            effect.AddTargetPosition(new Vector2(320, 230));
            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;
            // The callback captures this and nothing increments it, so only the character at index
            // 0 is handled.
            int characterIndex = 0;
            effect.OnComplete += delegate ()  
            {
                // Returns early when there is no character at that index or the slot is null.
                if (DWCharacterManager.Instance.characterObjects.Count <= characterIndex)
                    return;

                var cobj = DWCharacterManager.Instance.characterObjects[characterIndex];
                if (cobj == null)
                    return;

                uint eid = cobj.EID;
                if (characterIndex == 0)
                {
                    levelscene.GMDecreaseMoveTimeCharacter(new string[] { eid.ToString(), parameters[1], parameters[2] });
                    // With no fourth argument image is -1, and an icon is created below only if
                    // the content lookup returns something.
                    int image = parameters.Length > 3 ? DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(uint.Parse(parameters[0])).GetImageByID(int.Parse(parameters[3])) : -1;
                    // This entry is read right after the decrease call, so that call must leave a
                    // MoveTimeState entry for this character.
                    int imageIndex = GeneralComponents.MoveTimeState.entities[eid].spriteIndex;

                    // A spriteIndex of -1 means no icon yet, so one is created showing the turn
                    // argument. Otherwise the existing icon's label is rewritten with the current
                    // turnsRemaining.
                    if (imageIndex==-1)
                    {
                        AbilityImageContent content = (AbilityImageContent)ContentManager.instance.findContent((uint)image, ContentType.AbilityImage);
                        if (content != null)
                        {
                            GeneralComponents.MoveTimeState.entities[eid].spriteIndex = levelscene.SetDeBuff((string)content.getImageName(), int.Parse(parameters[2]));
                        }
                    }
                    else
                    {
                        if (levelscene.DeBuffIcon.ContainsKey(imageIndex))
                            levelscene.DeBuffIcon[imageIndex].label.text= GeneralComponents.MoveTimeState.entities[eid].turnsRemaining.ToString();
                    }
                     
                }

                // The monster is looked up again because it may have been removed while the effect
                // played.
                if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null)
                    DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
                
            };
            effect.PlayEffect();

            return true;
        }
    }
}
