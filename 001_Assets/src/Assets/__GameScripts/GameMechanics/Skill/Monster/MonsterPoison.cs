#if !_SKILL
#define _SKILL
#endif

#if _SKILL
using System;
using GalriVo.Utility.Tools;
using GalriVo.MonsterFramework;
using GalriVo.CharacterFramework;
using GalriVo.SkillFrameWork;
using GalriVo.Utility;
using GalriVo.PerkSkillFrameWork;
using GalriVo.Effects;
using GalriVo.GeneralComponents;
using GalriVo.GemFramework;

namespace GalriVo.SkillFrameWork.Skills
{
    [SkillAttribute("MonsterPoison")]
    public class Skill_MonsterPoison : BaseMonsterSkill<Skill_MonsterPoison>
    {
        /// <summary>
        /// triggetSkill eid
        /// MonsterPoison <MonsterEID><turn><percentage>
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        /// 

        [GmMethod("MonsterPoison")]
        public override bool Run(string[] parameters)
        {
            if (parameters.Length < 3)
            {
                DebugUtils.LogWarning("Not enough parameters. usage MonsterPoison <MonsterEID><turn><percentage>");
                return false;
            }
            uint TriggerEID = GetEID(parameters[0]);
            MonsterObject monster = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);

            if (monster == null)
            {
                DebugUtils.LogWarning("the EID no found monster");
                return false;
            }

            PathParticleEffect ParEff = 
                (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet", null);

            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;

            ParEff.EffectPosition = monster.Position;
            ParEff.EffectColor = GemType.GetGemColorByType(1);
           
            for (int i = 0; i < DWCharacterManager.Instance.characterObjects.Count; i++)
            {
                ParEff.AddTargetPosition(DWCharacterManager.Instance.characterObjects[i].Position);
            }
            int characterIndex = 0;
            ParEff.OnComplete += delegate ()
            {
                if (DWCharacterManager.Instance.characterObjects.Count <= characterIndex)
                    return;
                CharacterObject tmpchar = DWCharacterManager.Instance.characterObjects[characterIndex];
                if(tmpchar == null)
                    return;
                uint charEID = tmpchar.EID;

                if (characterIndex == 0)
                {
                    levelscene.GMPoisonCharacter(new string[] { charEID.ToString(), parameters[1], parameters[2] });

                    if (parameters.Length > 3)
                    {
                        int baseid = DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(uint.Parse(parameters[0])).GetImageByID(int.Parse(parameters[3]));
                        int spriteIndex = PoisonState.entities[charEID].spriteIndex;

                        if (spriteIndex == -1)
                        {
                            AbilityImageContent abilityICon =
                                (AbilityImageContent)ContentManager.instance.findContent((uint)baseid,
                                ContentType.AbilityImage);

                            if (abilityICon != null)
                                PoisonState.entities[charEID].spriteIndex = levelscene.SetDeBuff(abilityICon.getImageName(), int.Parse(parameters[1]));
                        }
                        else if (levelscene.DeBuffIcon.ContainsKey(spriteIndex))
                        {
                            levelscene.DeBuffIcon[spriteIndex].label.text = PoisonState.entities[charEID].turnsRemaining.ToString();
                        }
                    }
                }

                EffectManager.Instance.PlayEffect("SmallPosionSmoke", new UnityEngine.Vector2(tmpchar.Position.x + SceneManager.instance.sceneOffsetX, tmpchar.Position.y), tmpchar.Sprite);

                if (characterIndex == (DWCharacterManager.Instance.characterObjects.Count - 1))
                {
                    DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
                }

                characterIndex++;
            };
            ParEff.PlayEffect();
            return true;

        }
    }
}
#endif
