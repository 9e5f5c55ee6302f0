/*
 * Raises the player's maximum HP by a percentage for a number of turns, replacing any earlier
 * bonus. The ability's image is shown as a turn-counted icon.
 */
using UnityEngine;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.CharacterFramework;

namespace GalriVo.SkillFrameWork.Skills
{
    /// <summary>
    /// 增加生命上限 EID 百分比 持续回合
    /// </summary>
    [Skill("IncreaseMaxHP")]
    public class Skill_IncreaseMaxHP : BaseCharacterSkill<Skill_IncreaseMaxHP>
    {
        [GmMethod("IncreaseMaxHP")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 4)
            {
                DebugUtils.LogWarning("Not enough parameters. usage IncreaseMaxHP <EID><percetage><turn><abilityID>");
                return false;
            }

            uint eID = GetEID(parameters[0]);
            float percentage = float.Parse(parameters[1]);
            int persistTurnAmount = int.Parse(parameters[2]);
            // The old bonus is divided out before the new one is applied. A max of 1200 with an
            // old bonus of 0.2 and a new one of 0.5 gives 1200 / 1.2 * 1.5 = 1500.
            levelscene.playMaxHp = (int)( levelscene.playMaxHp / (1f + levelscene.AddMaxHPPercetage) * (1f + percentage));
            int newHp = (int)(levelscene.playerHp / (1f + levelscene.AddMaxHPPercetage) * (1f + percentage));
            // Current HP is rescaled in the same way and the difference is passed to the heal, so
            // the HP ratio stays about the same.
            levelscene.HealPlayerHP(newHp - levelscene.playerHp);
            levelscene.AddMaxHpTurn = persistTurnAmount;
            levelscene.AddMaxHPPercetage = percentage;

            var CharacterAbilityEntity = DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(eID);
            string ImageName = CharacterAbilityEntity.GetAbilityByID(int.Parse(parameters[3])).imagename;

            levelscene.AddMaxHPIconIndex = levelscene.SetDeBuff(ImageName, persistTurnAmount);

            return true;
        }
    }
}
