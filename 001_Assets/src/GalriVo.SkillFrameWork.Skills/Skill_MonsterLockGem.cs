/*
 * Runs MonsterLockGem. It asks the perk system how many gems to lock, picks that many distinct
 * random gems from the board, and sets each one's GemState type and round count after a Comet
 * effect completes. Both the count and the turn count pass through PerkSkillSys resistance
 * commands that may change them, and either output can ask for a "Lock Resist" label. Gem picking
 * happens in Run, before the monster check and the effect. The state change, sound, label and the
 * 0.5 s delay before ReRoll all happen in the completion callback.
 */
using System;
using System.Collections.Generic;
using Utility.Tools;
using UnityEngine;
using GalriVo.Utility.Tools;
using GalriVo.Effects;
using GalriVo.GemFramework;
using GalriVo.MonsterFramework;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility;

using GalriVo.PerkSkillFrameWork;
using GalriVo.PerkSkillFrameWork.Input;
using GalriVo.PerkSkillFrameWork.Output;

using RA;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("MonsterLockGem")]
    public class Skill_MonsterLockGem : BaseMonsterSkill<Skill_MonsterLockGem>
    {
        [GmMethod("MonsterLockGem")]
        public override bool Run(string[] parameters)
        {
            if (parameters.Length  < 1)
            {
                // The usage lists EID, number of gems, state type and turn count. parameters[1] is
                // parsed here, while parameters[2] and [3] are parsed only in the callback.
                Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterLockGem <MonsterEID><numgems><State><turn>");
                return false;
            }

            uint TriggerEID = GetEID(parameters[0]);
            int LockCount = int.Parse(parameters[1]);

            // Board size, e.g. 8 columns by 7 rows gives 56 cells, caps LockCount and bounds the
            // random cell indices drawn below.
            uint TotalCount = (uint)(DWGemManager.Instance.gemBoard.NumCols * DWGemManager.Instance.gemBoard.NumRows);

            COUNT_LOCK_GEM_RESISTANCE_IPT CountLockGemResistanceInput = new COUNT_LOCK_GEM_RESISTANCE_IPT((int)EnumPerkSKill.Input_COUNT_LOCK_GEM_RESISTANCE);
            CountLockGemResistanceInput.LockCount = LockCount;
            CountLockGemResistanceInput.TotalGemCount = (int)TotalCount;
            // The perk system may change LockCount and TotalGemCount, and its outputs replace both
            // values before the range check.
            COUNT_LOCK_GEM_RESISTANCE_OPT CountLockGemResitanceOutput = (COUNT_LOCK_GEM_RESISTANCE_OPT)PerkSkillSys.Instance.TriggetCommand(CountLockGemResistanceInput);

            LockCount = CountLockGemResitanceOutput.LockCount;
            TotalCount = (uint)CountLockGemResitanceOutput.TotalGemCount;
            // Zero locks, or more locks than cells, ends the skill with false before any effect or
            // state change.
            if (LockCount == 0 || LockCount > TotalCount) return false;

            List<uint> eids = new List<uint>();
            // tryCount is shared by all picks and not reset per gem. Once 100 draws have hit
            // rejected cells, no further gems are picked, so fewer than LockCount may be chosen.
            int tryCount = 100;
            for (int i = 0; i < LockCount; i++)
            {
                while (tryCount > 0)
                {            
                    uint eid = DWGemManager.Instance.gemBoard.GetGemAtIndex((uint)UnityEngine.Random.Range(0, TotalCount));

                    // Empty cells, out-of-range indices and gems in the crack-in-time state are
                    // never locked.
                    if (eid == GemBoard.EMPTY_CELL || eid == GemBoard.OUT_OF_RANGE || GemState.IsCrackInTimeGem(eid))
                    {
                        tryCount--;
                        continue;
                    }
                    
                    if (!eids.Contains(eid))
                    {
                        eids.Add(eid);
                        break;
                    }
                }
                
            }

            var mobj = DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID);
            if (mobj == null)
            {
                Utility.DebugUtils.LogWarning("Invalid EID");
                return false;
            }

            // If no gem was picked, the skill returns false before setting UseAbility or playing
            // the effect.
            if (eids.Count <= 0) return false;

            PathParticleEffect effect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");
            effect.EffectPosition = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID).Position;
            effect.EffectColor = GemType.GetGemColorByType(1);
            effect.AddTargetPosition(new Vector2(350, 300));
            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;
            effect.OnComplete += delegate ()  
            {
                // The state argument is cast straight to GemState.StateType, so its number must
                // match that enum.
                int state = int.Parse(parameters[2]);
                int Round = int.Parse(parameters[3]);

                // The turn count goes through a matching resistance command, and its output
                // replaces Round.
                TURN_LOCK_GEM_RESISTANCE_IPT TurnLockGemResistanceInput = new TURN_LOCK_GEM_RESISTANCE_IPT((int)EnumPerkSKill.Input_TURN_LOCK_GEM_RESISTANCE);
                TurnLockGemResistanceInput.LockTurn = Round;
                TURN_LOCK_GEM_RESISTANCE_OPT TurnLockGemResistanceOutput = (TURN_LOCK_GEM_RESISTANCE_OPT)PerkSkillSys.Instance.TriggetCommand(TurnLockGemResistanceInput);

                Round = TurnLockGemResistanceOutput.LockTurn;

                for (int i = 0; i < eids.Count; i++)
                {
                    // A gem may have been removed between Run and this callback, and such gems are
                    // skipped.
                    if (DWGemManager.Instance.FindGemWithEID(eids[i]) == null)
                    {
                        DebugUtils.LogWarning("no found eid of gem");
                        continue;
                    }

                    // The state type and Round are written to the gem's entry in gemStates, and
                    // the visual effect plays only if the sprite is found.
                    DWGemManager.Instance.gemStates[eids[i]].stateType = (GemState.StateType)state;
                    GemSprite gem = DWGemManager.Instance.FindGemWithEID(eids[i]);
                    if (gem!=null)
                        gem.ApplyGemEffect("GemTransform");
                    DWGemManager.Instance.gemStates[eids[i]].Round = Round;
                }
                
                
                // The monster returns to ReRoll 0.5 s after the locks are applied, and only if it
                // still exists.
                GoTweenChain t = GoKitTween.Factory.CreateTweenChain();
                t.appendDelay(0.5f);
                
                t.setOnCompleteHandler((tween) =>
                {
                   
                    if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null)
                        DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;

                });
                t.play();
                
                SeedSoundManager.PlaySound("56", 1f);

                // The label is shown if either resistance output asks for it.
                if(CountLockGemResitanceOutput.isShowResistance || TurnLockGemResistanceOutput.isShowResistance )
                {
                    // The label fades in over 0.3 s and out over 0.6 s, then removes itself from
                    // topMostLayer in the chain's completion handler.
                    FLabel Resist = new FLabel("FontDroid32", "Lock Resist");
                    Resist.alpha = 0f;
                    Resist.x = 320;
                    Resist.y = 270;
                    Resist.scale = 3f;
                    Resist.color = new UnityEngine.Color(0.97865f, 0.86544f, 0f);
                    levelscene.topMostLayer.AddChild(Resist);
                    GoTween t0 = GoKitTween.Factory.CreateTween(Resist, 0.3f, GoKitTween.Configs.Alpha2One);
                    GoTween t1 = GoKitTween.Factory.CreateTween(Resist, 0.6f, GoKitTween.Configs.Alpha2Zero);
                    GoTweenChain t2 = GoKitTween.Factory.CreateTweenChain().append(t0).append(t1);
                    t2.setOnCompleteHandler((tween) =>
                    {
                        levelscene.topMostLayer.RemoveChild(Resist);
                    });

                    t2.play();
                }
            };

            effect.PlayEffect();
            return true;
        }
    }
}
