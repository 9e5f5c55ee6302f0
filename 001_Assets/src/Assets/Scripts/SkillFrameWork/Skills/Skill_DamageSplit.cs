/*
 * Splits one damage value evenly across every monster on the field. A comet effect flies from the
 * casting character to each monster, and gem touches are locked while it flies. Damage is applied
 * only after every comet path has completed, and each monster's share goes through BattleFormula
 * with its defence and vulnerability type. Each hit is shown with the RunHpRadianAni command, and
 * after the last one the battle system jumps to the player-attack state with a monster-animation
 * input.
 */
using UnityEngine;
using GalriVo;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.CharacterFramework;
using GalriVo.BattleFramework;
using GalriVo.MonsterFramework;
using GalriVo.GemFramework;
using GalriVo.GeneralComponents;
using GalriVo.Effects;
using System.Linq;

namespace GalriVo.SkillFrameWork.Skills
{
    /// <summary>
    /// DamageSplit <EID><type><damage>
    /// </summary>
    [SkillAttribute("DamageSplit")]
    public class Skill_DamageSplit : BaseCharacterSkill<Skill_DamageSplit>
    {

        /// <summary>
        /// Damage Split
        /// </summary>
        [GmMethod("DamageSplit")]
        public override bool Run(string[] parameters)
        {
            if (parameters.Length < 3)
            {
                DebugUtils.LogWarning("Not enough parameters. usage DamageSplit <EID><type><damage>");
                return false;
            }

            uint eid = GetEID(parameters[0]);
            uint type = uint.Parse(parameters[1]);
            // This is integer division by the monster count at cast time, so 100 damage over 3
            // monsters gives 33 each and the remainder is dropped.
            int damage = int.Parse(parameters[2]) / DWMonsterManager.Instance.monsterObjects.Count;
            DebugUtils.Log("Length : " + parameters.Length);

            //characterObject
            CharacterObject co = DWCharacterManager.Instance.GetCharacterObjByEID(eid);
            PathParticleEffect Comet = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");
            // The start point sits 30 units below the character and is shifted by the scene offset
            // so the effect lines up with what is on screen.
            Comet.EffectPosition = new Vector2(co.Position.x + SceneManager.instance.sceneOffsetX, co.Position.y + SceneManager.instance.sceneOffsetY - 30f);
            Comet.EffectColor = GemType.GetGemColorByType(type);

            foreach (MonsterObject mo in DWMonsterManager.Instance.monsterObjects)
            {
                // Each monster adds one target, so the number of paths equals the monster count.
                // The target height includes the sprite's y offset.
                Comet.AddTargetPosition(new Vector2(mo.Position.x + SceneManager.instance.sceneOffsetX, mo.Position.y + SceneManager.instance.sceneOffsetY + mo._sprite.y));
            }
            Comet.EffectDelay = 0.1f;
            Comet.PlayEffect();
            // Touches stay locked after this method returns; nothing in it unlocks them.
            levelscene.LockTouchGem = true;

            int monsterindex = 0;
            // OnComplete fires once per finished path. The counter makes the damage run only on
            // the call that matches the current monster count.
            Comet.OnComplete += delegate
            {
                monsterindex++;
                if (monsterindex == DWMonsterManager.Instance.monsterObjects.Count)
                {
                    foreach (MonsterObject mo in DWMonsterManager.Instance.monsterObjects)
                    {
                        EffectManager.Instance.PlayEffect(GemType.GetEffectNameByType(type), new Vector2(mo.Position.x + SceneManager.instance.sceneOffsetX, mo.Position.y));
                        // A monster whose Monster entity is gone still gets the hit effect but
                        // takes no damage.
                        if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(mo.EID) == null)
                        {
                            continue;
                        }
                        int realDamage1 = 0;
                        int monsterType = DWMonsterManager.Instance.GetEnitybyEID<MonsterVulnerability>(mo.EID).type;
                        int monsterDefend = (int)DWMonsterManager.Instance.GetEnitybyEID<MonsterDefend>(mo.EID).defend;
                        realDamage1 = (int)BattleFormula.CalculateTotalDamage(damage, (int)type, monsterDefend, monsterType);
                        mo.StartHurt(realDamage1);
                        // The number is drawn red only when the type relation rate is above 1 and
                        // the final damage is above 1.
                        bool isRed = BattleFormula.CalculateRateByRestrictionRelation((int)type, monsterType) > 1f && realDamage1 > 1;
                        GMTool.HandleSingleCommand("RunHpRadianAni", new string[]{
                            realDamage1.ToString(),
                            1.ToString(),
                            ((int)type).ToString(),
                            mo.Position.x.ToString(),
                            mo.Position.y.ToString(),
                            isRed.ToString()
                            });
                    }
                    levelscene.battleSys.JumpToState((int)AppState.InGameStatus.PlayerAttack, new BSStateInput((int)BSStateInput.InputType.MonsterAnimation));
                }
            };
            return true;
        }
    }
}
