/*
 * Runs a monster skill that plants a time bomb on the first character: a comet with one target per
 * character flies from the triggering monster, and its completion handler keeps a captured index
 * that grows by one on each call. On the call where the index is 0, the bomb is applied to that
 * character and a debuff icon is either created or has its turn count refreshed; every call plays
 * a clock effect on the current character. The caster goes back to ReRoll when the handler reaches
 * the last character.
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
using UnityEngine;

namespace GalriVo.SkillFrameWork.Skills
{
    [SkillAttribute("MonsterTimebomb")]
    public class Skill_MonsterTimebomb : BaseMonsterSkill<Skill_MonsterTimebomb>
    {
        [GmMethod("MonsterTimebomb")]
        public override bool Run(string[] parameters)
        {
            // Needs the caster EID, the bomb's turn count and its damage; an optional fourth value
            // picks the debuff image through the caster's ability.
            if (parameters.Length < 3)
            {
                DebugUtils.LogWarning("Not enough parameters. usage MonsterTimebomb <MonsterEID><turn><damage>");
                return false;
            }

            uint TriggerEID = GetEID(parameters[0]);
            MonsterObject monsterObject = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);
            if (monsterObject == null)
            {
                DebugUtils.LogWarning("use the EID , no found monster");
                return false;
            }
            PathParticleEffect effect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");

            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;
            effect.EffectPosition = monsterObject.Position;

            effect.EffectColor = GemType.GetGemColorByType(1);
            for (int i = 0; i < DWCharacterManager.Instance.characterObjects.Count; i++)
            {
                effect.AddTargetPosition(DWCharacterManager.Instance.characterObjects[i].Position);
            }
            // Captured by the closure and shared across its calls; only the call where it is 0
            // applies the bomb.
            int characterIndex = 0;
            effect.OnComplete += () =>
            {
                // Stops when the character list has shrunk below the current index.
                if (DWCharacterManager.Instance.characterObjects.Count <= characterIndex)
                {
                    return;
                }
                CharacterObject cObj = DWCharacterManager.Instance.characterObjects[characterIndex];
                if (cObj == null)
                {
                    return;
                }
                if (characterIndex == 0)
                {
                    uint characterEnityEID = cObj.EID;
                    levelscene.GMTimeBombToCharacter(new string[] { characterEnityEID.ToString(), parameters[1], parameters[2] });
                    // Without a fourth parameter the image index is -1, which becomes
                    // uint.MaxValue at the cast in the content lookup.
                    int imageIndex = parameters.Length > 3 ? DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(uint.Parse(parameters[0])).GetImageByID(int.Parse(parameters[3])) : -1;
                    // A spriteIndex of -1 means the character has no bomb icon yet; the lookup
                    // relies on GMTimeBombToCharacter having created the entry for this EID.
                    int deBuffIndex = TimeBombState.entities[characterEnityEID].spriteIndex;
                    if (deBuffIndex == -1)
                    {
                        AbilityImageContent aic = (AbilityImageContent)ContentManager.instance.findContent((uint)imageIndex, ContentType.AbilityImage);
                        if (aic != null)
                        {
                            // SetDeBuff returns the new icon's index, which is stored so that a
                            // later bomb on the same character updates that icon instead of adding
                            // another.
                            TimeBombState.entities[characterEnityEID].spriteIndex = levelscene.SetDeBuff(aic.getImageName(), int.Parse(parameters[1]));
                        }
                    }
                    else
                    {
                        if (levelscene.DeBuffIcon.ContainsKey(deBuffIndex))
                        {
                            // An existing icon only has its label refreshed with the remaining
                            // turns.
                            levelscene.DeBuffIcon[deBuffIndex].label.text = TimeBombState.entities[characterEnityEID].turnsRemaining.ToString();
                        }
                    }

                }

                EffectManager.Instance.PlayEffect("SmallClock",
                                    new Vector2(cObj.Position.x + SceneManager.instance.sceneOffsetX
                                    , cObj.Position.y), cObj.Sprite);
                // ReRoll is set only on the call that handles the last character in the list.
                if (characterIndex == DWCharacterManager.Instance.characterObjects.Count - 1)
                {
                    DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
                }
                characterIndex++;
            };
            effect.PlayEffect();
            return true;
        }
    }
}
