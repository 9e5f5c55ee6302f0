/*
 * Runs MonsterLifeTap. The monster goes to UseAbility and a Comet effect is launched from it, with
 * one target position per character. OnComplete is attached once, but characterIndex is captured
 * and incremented at the end of each call, so each further invocation handles the next character.
 * Only the call for index 0 applies GMLifeTapToCharacter with the turn and damage arguments and
 * creates or refreshes the LifeTap icon. Every call plays SmallFurySmoke on its character, and the
 * call for the last character sets the monster to ReRoll.
 */
using System;
using Utility.Tools;
using UnityEngine;
using GalriVo.Utility.Tools;
using GalriVo.CharacterFramework;
using GalriVo.GemFramework;
using GalriVo.GeneralComponents;
using GalriVo.MonsterFramework;
using GalriVo.Effects;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("MonsterLifeTap")]
    public class Skill_MonsterLifeTap : BaseMonsterSkill<Skill_MonsterLifeTap>
    {
        [GmMethod("MonsterLifeTap")]
        public override bool Run(string[] parameters)
        {
            // Needs EID, turn and damage, and a fourth argument picks the ability image.
            if (parameters.Length < 3)
            {
                Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterLifeTap <MonsterEID><turn><damage>");
                return false;
            }
            uint TriggerEID = GetEID(parameters[0]);
            var mobj = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);

            if (mobj == null)
            {
                Utility.DebugUtils.LogWarning("use the EID , no found monster");
                return false;
            }
            PathParticleEffect effect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");
            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;
            effect.EffectPosition = mobj.Position;
            effect.EffectColor = GemType.GetGemColorByType(1);
            int characterCount = DWCharacterManager.Instance.characterObjects.Count;
            // One target is queued per character, in the same order the callback walks through
            // them by characterIndex.
            for (int i = 0; i < characterCount; i++)
            {
                effect.AddTargetPosition(DWCharacterManager.Instance.characterObjects[i].Position);
            }
            int characterIndex = 0;
            effect.OnComplete += delegate ()  
            {
                // Returns without advancing characterIndex once it passes the last character or
                // meets a null slot.
                if (DWCharacterManager.Instance.characterObjects.Count <= characterIndex)
                    return;

                var cobj = DWCharacterManager.Instance.characterObjects[characterIndex];
                if (cobj == null)
                    return;
                if (characterIndex == 0)
                {
                    uint eid = cobj.EID;
                    levelscene.GMLifeTapToCharacter(new string[] { eid.ToString(), parameters[1], parameters[2] });
                    // Read right after GMLifeTapToCharacter, which must leave a LifeTapState entry
                    // for this character.
                    int imageIndex = GeneralComponents.LifeTapState.entities[eid].spriteIndex;

                    // A new icon is made only when none exists and an image argument was given.
                    // Otherwise the existing icon's label is refreshed from turnsRemaining, and
                    // the ContainsKey check skips this when no icon has that index, as when
                    // imageIndex is -1.
                    if (imageIndex==-1 && parameters.Length > 3)
                    {
                        int image = DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(TriggerEID).GetImageByID(int.Parse(parameters[3]));
                        AbilityImageContent content = (AbilityImageContent)ContentManager.instance.findContent((uint)image, ContentType.AbilityImage);
                        if (content != null)
                        {
                            GeneralComponents.LifeTapState.entities[eid].spriteIndex = levelscene.SetDeBuff((string)content.getImageName(), int.Parse(parameters[1]));
                        }
                    }
                    else
                    {
                        if (levelscene.DeBuffIcon.ContainsKey(imageIndex))
                            levelscene.DeBuffIcon[imageIndex].label.text = GeneralComponents.LifeTapState.entities[eid].turnsRemaining.ToString();
                    }
                }
                // The smoke's x is shifted by sceneOffsetX so it lines up with the scene's
                // horizontal offset.
                EffectManager.Instance.PlayEffect("SmallFurySmoke", new Vector2(cobj.Position.x + SceneManager.instance.sceneOffsetX, cobj.Position.y), cobj.Sprite);
                
                // Example: with three characters, the call with characterIndex 2 sets ReRoll,
                // while calls 0 and 1 leave the monster in UseAbility.
                if(characterIndex == DWCharacterManager.Instance.characterObjects.Count -1){
                    DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
                }

                // Incremented last, so every check above sees the index of the character being
                // handled.
                characterIndex++;
            };
            effect.PlayEffect();
            return true;
        }
    }
}
