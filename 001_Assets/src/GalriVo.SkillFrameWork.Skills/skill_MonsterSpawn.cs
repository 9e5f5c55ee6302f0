/*
 * Lets a monster summon a new monster into the first free battle seat. Run walks the battle seats
 * and skips the caster's own seat, any seat holding a live monster and any seat already marked
 * dirty. For the first seat left, it claims the seat, puts the caster in UseAbility and flies a
 * comet to it. When the comet lands, a CreateMonster GM command spawns the seat's enemy there and
 * the seat is bound to the new monster. Run returns true once a seat is claimed. If no seat
 * qualifies, the caster goes to ReRoll and Run returns false.
 */
using UnityEngine;
using System.Linq;
using GalriVo.CharacterFramework;
using GalriVo.MonsterFramework;
using GalriVo.PetFramework;
using GalriVo.SkillFrameWork;
using GalriVo.Utility.Tools;
using GalriVo.GemFramework;
using GalriVo.Effects;
using GalriVo.Utility;
using GalriVo.Common.Event;
using GalriVo.Common;
using GalriVo.TaskFramework;
using GalriVo.ProtocolFramework;
using GalriVo.PlayerCenterFramework;
using GalriVo.BattleFramework;
using GalriVo.UIFramework;
using GalriVo.UIFramework.Controller;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("MonsterSpawn")]
    public class Skill_MonsterSpawn : BaseMonsterSkill<Skill_MonsterSpawn>
    {
        [GmMethod("MonsterSpawn")]
        public override bool Run(string[] parameters)
        {
            if (parameters.Length < 1)
            {
                GalriVo.Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterSpawn <MonsterEID>");
                return false;
            }

            uint monster_EID = GetEID(parameters[0]);
            MonsterObject monster = DWMonsterManager.Instance.GetMonsterObjByEID(monster_EID);
            if (monster == null)
            {
                GalriVo.Utility.DebugUtils.LogWarning("Invalid EID");
                return false;
            }

            BattleSeat LockSeat = null;
            PathParticleEffect effect = EffectManager.Instance.CreateEffectByName("Comet") as PathParticleEffect;
            foreach (var battleSeat in levelscene.battleSys.BattleSeats)
            {
                if( battleSeat.MonsterEID == monster_EID)
                {
                    continue;
                }
                MonsterObject t = DWMonsterManager.Instance.GetMonsterObjByEID(battleSeat.MonsterEID);
                if (t != null) 
                {
                    continue;
                }
                // A dirty seat is already reserved by a spawn whose comet has not landed yet, so
                // skipping it stops two spawns from taking the same seat.
                if(battleSeat.isMakeDirty == true)
                {
                    continue;
                }

                DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID).state = Monster.State.UseAbility;
                LockSeat = battleSeat;
                effect.EffectPosition = monster.Position;
                effect.EffectColor = GemType.GetGemColorByType(1);
                effect.AddTargetPosition(new Vector2(LockSeat.x, LockSeat.y));
                // The seat is reserved right away, before the comet flies, and the reservation is
                // cleared only when the new monster is bound to it.
                battleSeat.isMakeDirty = true;
                effect.OnComplete += () =>
                    {
                        // The enemy id and position come from the seat, so the spawned monster is
                        // always the seat's own enemy type.
                        GMTool.HandleSingleCommand("CreateMonster", new string[] { LockSeat.enemyID.ToString(), LockSeat.x.ToString(), LockSeat.y.ToString() });
                        // The last entry in monsterObjects is taken as the spawned monster. Last()
                        // throws if the list is empty.
                        MonsterObject temp = DWMonsterManager.Instance.monsterObjects.Last();
                        {
                            // If no monster is found, the seat stays marked dirty and later spawns
                            // skip it.
                            if( temp != null)
                            {
                                LockSeat.MonsterEID = temp.EID;
                                LockSeat.isMakeDirty = false;
                            }
                           
                        }

                        if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID) != null)
                        {
                            DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID).state = Monster.State.ReRoll;
                        }
                    };
                effect.PlayEffect();
                return true;
            }

            // This line runs only when every seat was skipped; the caster goes straight to ReRoll.
            DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID).state = Monster.State.ReRoll;
            return false;
        }

    }
}
