/*
 * Runs a monster skill that launches a comet effect from the triggering monster to a spot beside
 * it and, when the comet lands, spawns a new enemy there through a GM command. Run reads the
 * triggering EID and the enemy ID, marks the monster as using an ability, picks the spawn spot,
 * then registers a completion callback before playing the effect. The callback puts the monster
 * back in ReRoll, so the ability state lasts until the comet finishes.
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
    [SkillAttribute("MonsterSpawn2")]
    public class Skill_MonsterSpawn2 : BaseMonsterSkill<Skill_MonsterSpawn2>
    {
        [GmMethod("MonsterSpawn2")]
        public override bool Run(string[] parameters)
        {
            // Both the monster EID and the enemy ID are needed; with fewer parameters nothing is
            // spawned and the skill reports failure.
            if (parameters.Length < 2)
            {
                DebugUtils.LogWarning("Not enough parameters. usage MonsterSpawn2 <MonsterEID><EnemyID>");
                return false;
            }

            uint TriggerEID = GetEID(parameters[0]);
            uint enemyID = uint.Parse(parameters[1]);

            MonsterObject monsterObject = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);
            if (monsterObject == null)
            {
                DebugUtils.LogWarning("Invalid EID");
                return false;
            }

            Vector2 CreateMonPos = new Vector2();

            // Lifts only the comet's end point; the spawned monster uses the unshifted y. Example:
            // a caster at y=100 makes the comet end at y=250 while the monster spawns at y=100.
            float HPOffSet = 150f;
            PathParticleEffect effect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");

            // Spawning only happens while fewer than three monsters are on the field; otherwise
            // the caster goes straight back to ReRoll and Run returns false.
            if ( DWMonsterManager.Instance.monsterObjects.Count < 3 )
            {
                DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;
                CreateMonPos.x = monsterObject.x + 200;
                CreateMonPos.y = monsterObject.Position.y;

                bool b = true;
                foreach (MonsterObject mObj in DWMonsterManager.Instance.monsterObjects)
                {
                    // A spot counts as taken when any monster stands within 1 unit of the
                    // candidate x. Example: a caster at x=300 tries x=500, and a monster at
                    // x=499.5 moves the spawn to x=100.
                    if (mObj.x >= CreateMonPos.x - 1 && mObj.x <= CreateMonPos.x + 1)
                    {
                        b = false;
                    }
                }

                if (!b) CreateMonPos.x = monsterObject.x - 200;

                effect.EffectPosition = monsterObject.Position;
                DebugUtils.Log("CreateMonPos.x :" + CreateMonPos.x);
                effect.EffectColor = GemType.GetGemColorByType(1);
                effect.AddTargetPosition( new Vector2(CreateMonPos.x, CreateMonPos.y + HPOffSet));


                // Creation waits until the comet lands, and the closure captures CreateMonPos, so
                // it uses the x chosen above; the caster is looked up again because it may be gone
                // by then.
                effect.OnComplete += () => {
                    GMTool.HandleSingleCommand("CreateMonster", new string[] {enemyID.ToString(), CreateMonPos.x.ToString(), CreateMonPos.y.ToString()});
                    if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null)
                    {
                        DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
                    }
                };
                effect.PlayEffect();
                return true;
            }
            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
            return false;
        }
    }
}
