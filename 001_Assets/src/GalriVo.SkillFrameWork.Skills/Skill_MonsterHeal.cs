/*
 * Implements MonsterHeal. After checking the caster's EID, it sets the caster to UseAbility and
 * waits 0.2 s in a tween chain before healing. The target is normally the caster. With exactly
 * four arguments, a third argument of "-1" and more than one monster, a random other monster is
 * healed instead. Healing goes through levelscene by monster index: first the Heal effect, then
 * GMHealEnemyByIndex with the value argument, after which the caster returns to ReRoll.
 */
using System;
using System.Collections.Generic;
using Utility.Tools;
using UnityEngine;
using GalriVo.Utility.Tools;
using GalriVo.Utility;
using GalriVo.MonsterFramework;
using GalriVo.GeneralComponents;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("MonsterHeal")]
    public class Skill_MonsterHeal : BaseMonsterSkill<Skill_MonsterHeal>
    {

        [GmMethod("MonsterHeal")]
        public override bool Run(string[] parameters)
        {
            // Needs EID and heal value, and the random-target mode also requires exactly four
            // arguments.
            if (parameters.Length < 2)
            {
                Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterHeal <MonsterEID><Value><rand>");
                return false;
            }

            uint TriggerEID = GetEID(parameters[0]);
            var mobj = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);

            if (mobj==null)
            {
                Utility.DebugUtils.LogWarning("invalid EID");
                return false;
            }
            GoTweenChain t = GoKitTween.Factory.CreateTweenChain();
            t.appendDelay(0.2f);
            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;
            t.setOnCompleteHandler((tween) =>
            {
                if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID)==null)
                {
                    Utility.DebugUtils.LogWarning("no found Data of monster");
                    return;
                }
                int index = 0;
                // Example: with monsters A (the caster), B and C, eids becomes [B, C], and the int
                // overload of Random.Range(0, 2) returns 0 or 1, so either can be picked.
                if (parameters.Length == 4 && parameters[2] == "-1" && DWMonsterManager.Instance.monsterObjects.Count > 1)
                {
                    List<uint> eids = new List<uint>();
                    foreach (var item in DWMonsterManager.Instance.monsterObjects)
                    {
                        if (item.EID != TriggerEID)
                        {
                            eids.Add(item.EID);
                        }
                    }

                    index = DWMonsterManager.Instance.GetIndexByEID(eids[UnityEngine.Random.Range(0, eids.Count)]);
                    DebugUtils.Log("Rand Index :" + index);
                }
                else {

                    index = DWMonsterManager.Instance.GetIndexByEID(TriggerEID);

                }

                // The effect and the heal both address the chosen monster by its index, not its
                // EID.
                levelscene.GMApplyEffect(new string[] { "Heal", index.ToString() });
                levelscene.GMHealEnemyByIndex(new string[] { index.ToString(), parameters[1] });

                // The caster is looked up again since it may have been removed during the delay.
                if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null)
                    DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;

            });
            t.play();

            return true;
        }
    }
}
