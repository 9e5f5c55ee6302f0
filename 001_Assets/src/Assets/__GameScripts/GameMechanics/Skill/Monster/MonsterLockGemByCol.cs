#if !_SKILL
#define _SKILL
#endif

#if _SKILL
using System.Collections.Generic;
using GalriVo.Utility.Tools;
using GalriVo.GemFramework;
using GalriVo.SkillFrameWork;
using GalriVo.Utility;
using GalriVo.PerkSkillFrameWork;
using GalriVo.MonsterFramework;
using GalriVo.Utility.GoKitTween;
using GalriVo.Effects;
using GalriVo.PerkSkillFrameWork.Input;
using GalriVo.PerkSkillFrameWork.Output;
using System.Linq;

namespace GalriVo.SkillFrameWork.Skills
{
    [SkillAttribute("MonsterLockGemByCol")]
    public class Skill_MonsterLockGemByCol : BaseMonsterSkill<Skill_MonsterLockGemByCol>
    {
        /// <summary>
        /// triggetSkill eid 
        /// MonsterLockGemByCol <TriggerEID><col1><col2><State><turn>
        /// col1 : the left col num. if you dont want to lock,please give the the param -1
        /// col2 : the right col num. if you dont want to lock,please give the the param -1
        /// State : lock gem who's state
        /// Round : remove locked gem after the Round
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        /// 
 
        [GmMethod("MonsterLockGemByCol")]
        public override bool Run(string[] parameters)
        {
            if (parameters.Length < 5)
            {
                DebugUtils.LogWarning("Not enough parameters. usage MonsterLockGemByCol <MonsterEID><col1><col2><State><turn>");
                return false;
            }
            uint TriggerEID = GetEID(parameters[0]);
            int col1 = int.Parse(parameters[1]);
            int col2 = int.Parse(parameters[2]);
            int tmpState;
            int lockTurn;
           
            if(col1 >= DWGemManager.Instance.gemBoard.NumCols || col2 >= DWGemManager.Instance.gemBoard.NumCols){
                
                return false;
            }

            List<uint> eids = new List<uint>();
            if(col1 != -1)
                eids.AddRange(DWGemManager.Instance.gemBoard.GemsInCol((uint)col1).ToList());

            if(col2 != -1)
                eids.AddRange(DWGemManager.Instance.gemBoard.GemsInCol((uint)col2).ToList());

            //check gem protect
            uint totalgem = DWGemManager.Instance.gemBoard.NumCols * DWGemManager.Instance.gemBoard.NumRows;
            uint lockgem = (uint)eids.Count;

            COUNT_LOCK_GEM_RESISTANCE_IPT cTmp = new COUNT_LOCK_GEM_RESISTANCE_IPT(9);
            cTmp.LockCount = (int)lockgem;
            cTmp.TotalGemCount = (int)totalgem;

            COUNT_LOCK_GEM_RESISTANCE_OPT cResist = (COUNT_LOCK_GEM_RESISTANCE_OPT)
                (Singleton<PerkSkillSys>.Instance.TriggetCommand(cTmp));

            if (lockgem == 0 || lockgem > totalgem)
            {
                return false;
            }

            PathParticleEffect ParEff = 
                (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet", null);

            ParEff.EffectPosition = 
                DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID).Position;

            ParEff.EffectColor = GemType.GetGemColorByType(1);
            ParEff.AddTargetPosition(new UnityEngine.Vector2() { x = 350.0f, y = 300.0f });
            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;

            ParEff.OnComplete += delegate() {
                tmpState = int.Parse(parameters[3]);
                lockTurn = int.Parse(parameters[4]);

                //protect turn
                TURN_LOCK_GEM_RESISTANCE_IPT tmp = new TURN_LOCK_GEM_RESISTANCE_IPT(8);
                tmp.LockTurn = lockTurn;

                TURN_LOCK_GEM_RESISTANCE_OPT trResist = (TURN_LOCK_GEM_RESISTANCE_OPT)
                    (Singleton<PerkSkillSys>.Instance.TriggetCommand(tmp));
                lockTurn = trResist.LockTurn;

                for (int i = 0; i < eids.Count; i++)
                {
                    if (DWGemManager.Instance.FindGemWithEID(eids[i]) == null)
                    {
                        // skip if can't find Gem with this EID. This should never happen...
                        DebugUtils.LogWarning("no found eid of gem");
                        continue;
                    }

                    //if crackintimegem  not do  turn changed

                    if (GemState.IsCrackInTimeGem(eids[i]))
                    {
                        continue;
                    }

                    DWGemManager.Instance.gemStates[eids[i]].stateType = (GemState.StateType)tmpState;
                    GemSprite gemSpr = DWGemManager.Instance.FindGemWithEID(eids[i]);
                    if (gemSpr != null)
                    {
                        gemSpr.ApplyGemEffect("GemTransform", false);

                    }
                    DWGemManager.Instance.gemStates[eids[i]].Round = lockTurn;
                }
                GoTweenChain tweenChain = Factory.CreateTweenChain();
                tweenChain.appendDelay(0.5f);
                tweenChain.setOnCompleteHandler(delegate(AbstractGoTween tween) {
                    if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null)
                    {
                        DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
                    }
                });
                tweenChain.play();

                
                SeedSoundManager.PlaySound("56", 1);

                if (cResist.isShowResistance || trResist.isShowResistance)
                {
                    FLabel Resist = new FLabel("FontDroid32", "Lock Resist");
                    Resist.alpha = 0;
                    Resist.x = 320;
                    Resist.y = 270;
                    Resist.scale = 3;
                    Resist.color = new UnityEngine.Color(0.97865f, 0.86544f, 0.0f);
                    levelscene.topMostLayer.AddChild(Resist);
                    GoTween goFade2One = Factory.CreateTween(Resist, 0.3f, Configs.Alpha2One);
                    GoTween goFade2Zero = Factory.CreateTween(Resist, 0.6f, Configs.Alpha2Zero);
                    GoTweenChain tweenChainFade = Factory.CreateTweenChain().append(goFade2One).append(goFade2Zero);
                    tweenChainFade.setOnCompleteHandler(delegate(AbstractGoTween GoTweenChain) {
                        levelscene.topMostLayer.RemoveChild(Resist);
                    });
                    tweenChainFade.play();
                }
            };
            ParEff.PlayEffect();
            return true;
        }

    }
}
#endif
