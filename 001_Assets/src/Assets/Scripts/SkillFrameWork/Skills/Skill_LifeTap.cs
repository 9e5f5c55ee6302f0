/*
 * Applies a life-tap state to every monster that is not shadowed, using the turn count, damage and
 * the casting character's ability icon. Each unshadowed monster gets the FurySmoke effect, immune
 * ones included. A debuff icon is set once for every monster that ends up in the life-tap state.
 */
using UnityEngine;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.MonsterFramework;
using GalriVo.CharacterFramework;
using GalriVo.BattleFramework;
using GalriVo.GeneralComponents;
using GalriVo.Effects;

namespace GalriVo.SkillFrameWork.Skills
{
    /// <summary>
    /// 吸血术
    ///  EID 回合数 伤害
    /// </summary>
    [Skill("LifeTap")]
    public class Skill_LifeTap : BaseCharacterSkill<Skill_LifeTap>
    {
        [GmMethod("LifeTap")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 4)
            {
                DebugUtils.LogWarning("Not enough parameters. usage LifeTap <EID><turn><Damage><abilityID>");
                return false;
            }

            int turncount = int.Parse(parameters[1]);
            int damage = int.Parse(parameters[2]);
            uint eID = GetEID(parameters[0]);
            // The skill fails early when the EID has no character, because the ability image is
            // read from that character.
            if (DWCharacterManager.Instance.GetCharacterObjByEID(eID) == null)
            {
                DebugUtils.LogWarning("no found EID of Character");
                return false;
            }
            var CharacterAbilityEntity = DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(eID);
            string ImageName = CharacterAbilityEntity.GetAbilityByID(int.Parse(parameters[3])).imagename;

            foreach (MonsterObject mo in DWMonsterManager.Instance.monsterObjects)
            {
                if (ShadowState.IsShadow(mo.EID))
                {
                    continue;
                }
                // Immune monsters get no state but still get the smoke effect below.
                if (!ImmuneState.IsImmune(mo.EID))
                {
                    LifeTapState.Create(mo.EID, turncount, damage, ImageName);
                }
                int monsterindex = DWMonsterManager.Instance.GetIndexByEID(mo.EID);
                levelscene.GMApplyEffect(new string[] { "FurySmoke", monsterindex.ToString() });
                if (!LifeTapState.IsLifeTap(mo.EID))
                {
                    continue;
                }
                int spriteIndex = LifeTapState.entities[mo.EID].spriteIndex;
                // An index of -1 means no icon yet, so casting again does not add a second icon.
                if (spriteIndex == -1)
                {
                    LifeTapState.entities[mo.EID].spriteIndex = mo.SetDeBuff(ImageName, turncount);
                }
            }
            return true;
        }
    }
}
