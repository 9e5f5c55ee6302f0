/*
 * Runs a monster skill that fills the first empty battle seat: a comet flies from the triggering
 * monster to that seat, and on landing a new monster with a stun ability is created there through
 * a GM command. A seat counts as empty when it is not the caster's own and its recorded MonsterEID
 * matches no live monster object. After creation the seat is rebound to the newest monster's EID,
 * so later scans see it as occupied.
 */
using GalriVo.BattleFramework;
using GalriVo.CharacterFramework;
using GalriVo.Effects;
using GalriVo.GemFramework;
using GalriVo.GeneralComponents;
using GalriVo.MonsterFramework;
using GalriVo.SkillFrameWork;
using GalriVo.Utility;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Tools;
using System.Linq;
using UnityEngine;

namespace GalriVo.SkillFrameWork.Skills
{
    [SkillAttribute("MonsterSpawn3")]
    public class Skill_MonsterSpawn3 : BaseMonsterSkill<Skill_MonsterSpawn3>
    {
        [GmMethod("MonsterSpawn3")]
        public override bool Run(string[] parameters)
        {
            if (parameters.Length < 1)
            {
                DebugUtils.LogWarning("Not enough parameters. usage MonsterSpawn3 <MonsterEID>");
                return false;
            }

            uint TriggerEID = GetEID(parameters[0]);
            MonsterObject monsterObject = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);
            // Holds the chosen seat for the completion callback, which reads its enemy ID and
            // coordinates and then overwrites its MonsterEID.
            BattleSeat LockSeat = null;
            PathParticleEffect effect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");

            foreach (BattleSeat seat in levelscene.battleSys.BattleSeats)
            {
                // Skips the caster's seat and any seat whose monster still exists; the first seat
                // left is used, and the method returns there.
                if (seat.MonsterEID == TriggerEID) continue;
                MonsterObject mObj = DWMonsterManager.Instance.GetMonsterObjByEID(seat.MonsterEID);
                if (mObj != null) continue;
                {
                    Monster triggerMonster = DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID);
                    // Checked only once a free seat is found; if the caster's entity or object is
                    // gone, Run returns false without playing the effect.
                    if (triggerMonster == null || monsterObject == null) return false;
                    triggerMonster.state = Monster.State.UseAbility;
                    LockSeat = seat;
                    effect.EffectPosition = monsterObject.Position;
                    effect.EffectColor = GemType.GetGemColorByType(1);
                    Vector2 finalPos = new Vector2();
                    finalPos.x = seat.x;
                    finalPos.y = seat.y;
                    effect.AddTargetPosition(new Vector2(finalPos.x, finalPos.y));
                    effect.OnComplete += () =>
                    {
                        if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null)
                        {
                            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;

                            // Creates the monster for the seat's enemy ID in the current wave at
                            // the seat's position; the trailing arguments are passed through to
                            // the command as they are.
                            GMTool.HandleSingleCommand("CreateMonAndAbility", new string[]{"0",levelscene.CurrWaveIndex.ToString(),LockSeat.enemyID.ToString(),LockSeat.x.ToString(),LockSeat.y.ToString(),"stun","2","2","100","10"});
                            // Takes the last entry of monsterObjects as the monster the command
                            // just created.
                            MonsterObject nObj = DWMonsterManager.Instance.monsterObjects.Last();
                            if (nObj != null)
                            {
                                LockSeat.MonsterEID = nObj.EID;
                            }
                        }
                    };
                    effect.PlayEffect();
                    return true;
                }
            }
            // Reached when no seat is free; Run still returns true, though no effect is played.
            return true;
        }
    }
}
