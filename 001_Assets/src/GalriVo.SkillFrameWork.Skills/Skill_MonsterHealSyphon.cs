/*
 * Runs MonsterHealSyphon. Once the monster EID is checked, the monster goes to UseAbility and a
 * Comet effect flies from it to a fixed point. On completion, levelscene.GMSubToGemByHealType
 * receives the raw EID argument, the percentage and a gem type, and the monster is set to ReRoll.
 */
using Utility.Tools;
using UnityEngine;
using GalriVo.Utility.Tools;
using GalriVo.GemFramework;
using GalriVo.MonsterFramework;
using GalriVo.Effects;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("MonsterHealSyphon")]
    public class Skill_MonsterHealSyphon : BaseMonsterSkill<Skill_MonsterHealSyphon>
    {
        [GmMethod("MonsterHealSyphon")]
        public override bool Run(string[] parameters)
        {
            if (parameters.Length < 2)
            {
                Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterHealSyphon <MonsterEID><percentage><color>");
                return false;
            }

            uint TriggerEID = GetEID(parameters[0]);


            var mobj = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);

            if (mobj == null)
            {
                Utility.DebugUtils.LogWarning("Invalid EID");   
                return false;
            }

            PathParticleEffect effect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");
            effect.EffectPosition = mobj.Position;
            effect.EffectColor = GemType.GetGemColorByType(1);
            effect.AddTargetPosition(new Vector2(320, 300));
            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;
            effect.OnComplete += delegate ()  
            {
                

                // The gem type defaults to 6 and is taken from parameters[2] only when more than
                // three arguments are given.
                int gemType = 6;

                if (parameters.Length > 3)
                {
                    gemType = int.Parse(parameters[2]);
                }

                // parameters[0] is passed as given, not the parsed TriggerEID.
                levelscene.GMSubToGemByHealType(new string[] { parameters[0], parameters[1], gemType.ToString() });
				// Checked again because the monster may be gone once the effect ends.
				if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null)
					DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
            };
            effect.PlayEffect();


            return true;
        }
    }
}
