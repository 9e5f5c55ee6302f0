/*
 * Plays the MonsterEndGame sequence. It puts the monster in UseAbility and starts a chain on this
 * skill instance: a 0.1 s Alpha2Zero tween followed by a 1.3 s delay. Meanwhile it fires camera
 * shakes and SpriteAndRunFade commands for the two enemy IDs at set positions through GMTool. When
 * the chain completes, it runs stealgemsoftype, starts a second chain that waits 1.2 s and fades
 * back in, and sets the monster to ReRoll.
 */
using Utility.Tools;
using UnityEngine;
using GalriVo.Utility.Tools;
using GalriVo.MonsterFramework;
using GalriVo.Utility.GoKitTween;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("MonsterEndGame")]
    public class Skill_MonsterEndGame : BaseMonsterSkill<Skill_MonsterEndGame>
    {

        [GmMethod("MonsterEndGame")]
        public override bool Run(string[] parameters)
        {
            // Needs the monster EID and two enemy IDs: e1 is spawned four times and e2 once.
            if (parameters.Length < 3)
            {
                Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterEndGame <MonsterEID><EnemyID><EnemyID2>");
                return false;
            }

            uint TriggerEID = GetEID(parameters[0]);

            if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) == null)
            {
                Utility.DebugUtils.LogWarning("Invalid EId");
                return false;
            }
            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;


            string e1 = parameters[1];
            string e2 = parameters[2];


            GoTweenChain spawnTweens = GoKitTween.Factory.CreateTweenChain();
            // The chain lasts 0.1 + 1.3 = 1.4 s before its completion handler runs, while the GM
            // commands below are issued at once.
            spawnTweens.append(GoKitTween.Factory.CreateTween(this, 0.1f, GoKitTween.Configs.Alpha2Zero)).appendDelay(1.3f);
             GMTool.HandleSingleCommand("shakecamera", new string[] { "0.3", "10", "10" });
            GMTool.HandleSingleCommand("SpriteAndRunFade", new string[] { e1, "180", "305", "0.1", "1.4", "0.1" });
            GMTool.HandleSingleCommand("SpriteAndRunFade", new string[] { e1, "450", "310", "0.1", "1.4", "0.1" });

            // Each later group pairs a delayed shake with spawns that share its second numeric
            // argument (0.5, then 0.9), giving the three waves a staggered schedule.
            GMTool.HandleSingleCommand("DelayCallCommand", new string[] { "shakecamera", "0.5", "0.3", "10", "10" });
            GMTool.HandleSingleCommand("SpriteAndRunFade", new string[] { e1, "600", "290", "0.5", "1.0", "0.1" });
            GMTool.HandleSingleCommand("SpriteAndRunFade", new string[] { e1, "50", "280", "0.5", "1.0", "0.1" });

            GMTool.HandleSingleCommand("DelayCallCommand", new string[] { "shakecamera", "0.9", "0.3", "10", "10" });
            GMTool.HandleSingleCommand("SpriteAndRunFade", new string[] { e2, "300", "300", "0.9", "0.6", "0.1" });

            spawnTweens.setOnCompleteHandler((tween) =>
            {

                // Runs only after the 1.4 s chain ends, with the literal type argument "6".
                GMTool.HandleSingleCommand("stealgemsoftype", new string[] { "6" });


                GoTweenChain t = GoKitTween.Factory.CreateTweenChain();
                // Alpha2One after 1.2 s restores the alpha that the first chain set to zero.
                t.appendDelay(1.2f).append(GoKitTween.Factory.CreateTween(this, 0.1f, GoKitTween.Configs.Alpha2One));

                // Checked again because the monster may be gone by the time the chain completes.
                if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null)
                    DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
                t.play();


            });
            spawnTweens.play();




            return true;
        }
    }
}
