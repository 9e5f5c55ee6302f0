/*
 * Runs the check phase after the attacks. It waits for every monster's hurt animation, then fades
 * out and queues the monsters in the Die state. After a short delay it releases them, records
 * defeat counts for achievements and applies a cooldown perk for each kill. The flow runs
 * CheckMonsterIsDie, then RunMonsterToDie, then CheckTurnEnd, and the first two share todelete and
 * _BeginTime. Both steps return false while they are still waiting.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.MonsterFramework;
using GalriVo.CharacterFramework;
using GalriVo.PerkSkillFrameWork;
using GalriVo.PerkSkillFrameWork.Input;
using GalriVo.PerkSkillFrameWork.Output;

namespace GalriVo.BattleFramework.BattleState
{
    [BattleTurn(4)]
    public class CheckTurn : BattleTurn
    {
        /// <summary>
        /// Seconds RunMonsterToDie waits after CheckMonsterIsDie finds deaths; the fade started
        /// there has a 0.3 s delay and a 0.2 s duration, which together match this wait.
        /// </summary>
        private const float _defaultTime = 0.5f;
        private float _BeginTime;
        /// <summary>
        /// Dead monsters found by CheckMonsterIsDie and released by RunMonsterToDie; the Contains
        /// check there keeps a monster from being queued twice.
        /// </summary>
        List<MonsterObject> todelete = new List<MonsterObject>();


        public CheckTurn(BattleSys battleSys) : base(battleSys)
        {
            BattleTurnEventCreator TurnEventCreator = new BattleTurnEventCreator(
               "GalriVo.BattleFramework.TurnEvent",
               "ID",
               0,
               BattleTurnEventManager.Instance,
               this
               );
            //create Inline Turn Events
            TurnEventCreator.RegisterEventID(new TurnEventFlowState[]
            {
                TurnEventFlowState.RunMonsterToDie,
                TurnEventFlowState.CheckMonsterIsDie,
                TurnEventFlowState.CheckTurnEnd
            });
            TurnEventCreator.CreateObjects();
        }

        /// <summary>
        /// Steps run in this order, which differs from the registration order in the constructor.
        /// </summary>
        public override bool onEnterState(int start)
        {
            BattleTurnEventManager.Instance.SetupFlowStateMachine(new TurnEventFlowState[]
            {
                //__CheckMonsterIsDie__
                TurnEventFlowState.CheckMonsterIsDie,
                //__RunMonsterToDie__
                TurnEventFlowState.RunMonsterToDie,
                //__CheckTurnEnd__
                TurnEventFlowState.CheckTurnEnd
            });
            BattleTurnEventManager.Instance.StartFlowState(start);
            return true;
        }
        public override bool onLeaveState()
        {
            _NextState = -1;
            return true;
        }

        /// <summary>
        /// After the wait, drains todelete one monster at a time through Pop and skips null
        /// entries. The player used here is the first character, so at least one character must
        /// exist. Returns false while waiting.
        /// </summary>
        public bool RunMonsterToDie()
        {
            if (UnityEngine.Time.time - _BeginTime > _defaultTime)
            {
                var eid = DWCharacterManager.Instance.characterObjects[0].EID;
                CharacterObject player = DWCharacterManager.Instance.characterObjects[0];
                LevelScene scene = (SceneManager.instance.currentScene) as LevelScene;
                while (todelete.Count > 0)
                {
                    MonsterObject m = todelete.Pop();
                    if (null == m)
                    {
                        continue;
                    }
                  //add achieve report data
                    int colortype = DWMonsterManager.Instance.GetEnitybyEID<MonsterVulnerability>(m.EID).type;
                    // Vulnerability types 1 to 5 map to achievement counter names; each kill adds
                    // one to its counter, which starts at 1 when first created.
                    string famaliar = string.Empty;
                    switch (colortype)
                    {
                        case 1:
                            famaliar = "DefeatRedEnemies";
                            break;
                        case 2:
                            famaliar = "DefeatBlueEnemies";
                            break;
                        case 4:
                            famaliar = "DefeatGreenEnemies";
                            break;
                        case 3:
                            famaliar = "DefeatYellowEnemies";
                            break;
                        case 5:
                            famaliar = "DefeatBlackEnemies";
                            break;
                    }
                    if (!scene.reportachievementdata.ReportProperty.ContainsKey(famaliar))
                    {
                        scene.reportachievementdata.ReportProperty.Add(famaliar, 1);
                    }
                    else
                    {
                        scene.reportachievementdata.ReportProperty[famaliar]++;
                    }


                    m.Release();
                    //实体死亡增加冷却技能使用
                    ENMEY_DIE_TO_ADD_DOCTOR_CD_IPT ipt = new ENMEY_DIE_TO_ADD_DOCTOR_CD_IPT((int)PerkSkillCommandType.Doctor_CD);
                    // For each kill, the Doctor_CD perk supplies a value that is decremented from
                    // the first character's ability.
                    ENMEY_DIE_TO_ADD_DOCTOR_CD_OPT opt = Singleton<PerkSkillSys>.Instance.TriggetCommand(ipt) as GalriVo.PerkSkillFrameWork.Output.ENMEY_DIE_TO_ADD_DOCTOR_CD_OPT;
                    DWCharacterManager.Instance.GetEnitybyEID<CharacterAbility>(eid).Decrement(opt.addCombo);
                }

                todelete.Clear();
                player.RunTriggerAni();

                return true;
            }
            return false;
        }
        /// <summary>
        /// Polls every monster; isEndHurt stays true only if all have finished their hurt
        /// animation. Each dying monster gets a fade of alpha to 0 and is queued once. If it was
        /// the picked target, the pick is cleared and each character replays its type relation
        /// animation. Returns true only once all hurt animations have ended.
        /// </summary>
        public bool CheckMonsterIsDie()
        {
            bool isEndHurt = true;
            for (int i = 0; i < DWMonsterManager.Instance.monsterObjects.Count; i++)
            {
                MonsterObject m = DWMonsterManager.Instance.monsterObjects[i];
                isEndHurt &= m.isEndHurt();

                // A monster object whose entity is gone still counts toward isEndHurt, since that
                // check runs first.
                if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(m.EID) == null)
                {
                    DebugUtils.LogWarning("Something happens");
                    continue;
                }

                Monster.State eState = DWMonsterManager.Instance.GetEnitybyEID<Monster>(m.EID).state;
                if (eState == Monster.State.Die && !todelete.Contains(m))
                {
                    GoTweenConfig config = GoKitTween.Factory.PopConfig().floatProp("alpha", 0, false);
                    config.setDelay(0.3f);
                    GoKitTween.Factory.CreateGoTo(m, 0.2f, config);
                 
                    todelete.Add(m);
                    if(m.EID == _BattleSys.pickedMonsterEID)
                    {
                        _BattleSys.pickedMonsterEID = 0;
                        for (int j = 0; j < DWCharacterManager.Instance.characterObjects.Count; j++)
                        {
                            DWCharacterManager.Instance.characterObjects[j].RunTypeRelationAni();
                        }
                    }
                    // Hands the pooled tween config back after the tween is created from it.
                    GoKitTween.Factory.PushConfig(config);
                }
            }

            if (isEndHurt)
            {
                // _BeginTime is stamped only when there are deaths. At 0, the wait in
                // RunMonsterToDie is measured from game start and passes once more than 0.5 s of
                // game time has elapsed.
                if (todelete.Count > 0)
                    _BeginTime = UnityEngine.Time.time;
                else
                    _BeginTime = 0;
                return true;
            }
            return false;
        }

    }
}
