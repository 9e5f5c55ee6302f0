/*
 * A monster ability that shuffles every column of the gem board, one after another. Run puts the
 * monster in UseAbility and flies a comet to the fixed point (350, 300). When the comet lands, a
 * ShuffleCol command is scheduled for each column, with delays growing by 0.1 seconds per column.
 * A tween then waits 0.2 seconds past the last delay before setting the monster back to ReRoll.
 */
using UnityEngine;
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
using GalriVo.GeneralComponents;


namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("MonsterShuffleAllCol")]
    public class Skill_MonsterShuffleAllCol : BaseMonsterSkill<Skill_MonsterShuffleAllCol>
    {
        [GmMethod("MonsterShuffleAllCol")]
        public override bool Run(string[] parameters)
        {
            if (parameters.Length < 1)
            {
                GalriVo.Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterShuffleAllCol <MonsterEID>");
                return false;
            }

            uint monster_EID = GetEID(parameters[0]);
            // Only the Monster entity is checked here. The monster object is looked up without a
            // check when the comet position is set.
            if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID) == null)
            {
                GalriVo.Utility.DebugUtils.LogWarning("Invalid EID");
                return false;
            }

            DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID).state = Monster.State.UseAbility;
            PathParticleEffect effect = EffectManager.Instance.CreateEffectByName("Comet") as PathParticleEffect;
            effect.EffectPosition = DWMonsterManager.Instance.GetMonsterObjByEID(monster_EID).Position;
            effect.EffectColor = GemType.GetGemColorByType(1);
            effect.AddTargetPosition(new Vector2(350, 300));
            effect.OnComplete += () =>
                {
                    float DelayTime = 0.1f;
                    for (int i = 0; i < DWGemManager.Instance.gemBoard.NumCols; ++i)
                    {
                        // Column i runs after 0.1 × (i + 1) seconds. For 6 columns that is 0.1 to
                        // 0.6, and ReRoll comes at 0.8. With no columns, DelayTime stays 0.1 and
                        // ReRoll comes at 0.3.
                        DelayTime = 0.1f * (i+1);
                        // The command name, delay and column index are all passed as strings to
                        // the level scene's delayed-command hook.
                        levelscene.GMDelayCallCommand(new string[] { "ShuffleCol", DelayTime.ToString(), i.ToString() });
                    }
                    GoTweenChain chain = GoKitTween.Factory.CreateTweenChain();
                    chain.appendDelay(DelayTime + 0.2f);
                    chain.setOnCompleteHandler((tween) =>
                        {
                            // The monster may have been removed during the shuffles, so it is
                            // checked again before the state changes.
                            if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID) != null)
                            {
                                DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID).state = Monster.State.ReRoll;
                            }
                        });
                    chain.play(); 
                };
            effect.PlayEffect();         

            return true;
        }
    }
}
