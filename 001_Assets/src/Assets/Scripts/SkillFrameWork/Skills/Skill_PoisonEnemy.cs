/*
 * Poisons one monster, the picked one or a random one when none is picked, for a number of turns
 * with a percentage value and the ability's icon. The target is chosen before the character EID is
 * checked. A shadowed target makes the skill fail. The smoke effect plays even on immune targets,
 * and the method returns true only when the target ends up poisoned.
 */
using System;
using System.Linq;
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
    /// 中毒
    ///  EID 回合数 伤害
    /// </summary>
    [Skill("PoisonEnemy")]
    public class Skill_PoisonEnemy : BaseCharacterSkill<Skill_PoisonEnemy>
    {
        [GmMethod("PoisonEnemy")]
        public override bool Run(params string[] parameters)
        {
            if (parameters.Length < 4)
            {
                DebugUtils.LogWarning("Not enough parameters. usage PoisonEnemy <EID><turn><percentage><abilityID>");
                return false;
            }


            if (DWMonsterManager.Instance.monsterObjects.Count == 0)
            {
                return false;
            }

            MonsterObject targetobj;
            // An EID of 0 means nothing is picked. The random index stays below the monster count
            // because the int upper bound is excluded.
            if (levelscene.battleSys.pickedMonsterEID == 0)
            {
                int randomindex = UnityEngine.Random.Range(0, DWMonsterManager.Instance.monsterObjects.Count);
                targetobj = DWMonsterManager.Instance.monsterObjects[randomindex];
            }
            else
            {
                targetobj = DWMonsterManager.Instance.GetMonsterObjByEID(levelscene.battleSys.pickedMonsterEID);
            }

            int turncount = int.Parse(parameters[1]);
            uint monsterEID = targetobj.EID;

            DebugUtils.Log("Poison EID: " + monsterEID + " for " + turncount + " turns.");

            float percentage = float.Parse(parameters[2]);
            uint eID = GetEID(parameters[0]);
            if (DWCharacterManager.Instance.GetCharacterObjByEID(eID) == null)
            {
                DebugUtils.LogWarning("no found EID of character");
                return false;
            }
            // A shadowed target is left untouched and the skill reports failure.
            if (ShadowState.IsShadow(targetobj.EID))
            {
                return false;
            }
            var CharacterAbilityEntity = DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(eID);
            string ImageName = CharacterAbilityEntity.GetAbilityByID(int.Parse(parameters[3])).imagename;
            if (!ImmuneState.IsImmune(targetobj.EID))
            {
                PoisonState.Create(monsterEID, turncount, percentage, ImageName);
            }
            int monsterindex = DWMonsterManager.Instance.GetIndexByEID(monsterEID);
            levelscene.GMApplyEffect(new string[] { "PosionSmoke", monsterindex.ToString() });
            // An immune target that was not already poisoned returns false here, after the smoke
            // has already played.
            if (!PoisonState.IsPoison(monsterEID))
            {
                return false;
            }
            int spriteIndex = PoisonState.entities[monsterEID].spriteIndex;
            // An index of -1 means no icon yet, so casting again on a poisoned monster keeps its
            // existing icon.
            if (spriteIndex == -1)
            {
                PoisonState.entities[monsterEID].spriteIndex = targetobj.SetDeBuff(ImageName, turncount);
            }
            return true;

        }
    }
}
