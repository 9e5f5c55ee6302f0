/*
 * Runs a monster skill that stuns every character having a given color type: a comet flies from
 * the triggering monster to each matching character, and on landing each match gets a smoke effect
 * and a stun command. Matching runs twice, once to build the comet's targets and again on landing,
 * so the stunned set follows the characters present at landing. When nothing matches, the caster
 * returns to ReRoll at once and Run returns false.
 */
using GalriVo.CharacterFramework;
using GalriVo.Effects;
using GalriVo.GemFramework;
using GalriVo.GeneralComponents;
using GalriVo.MonsterFramework;
using GalriVo.SkillFrameWork;
using GalriVo.Utility;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Tools;
using UnityEngine;

namespace GalriVo.SkillFrameWork.Skills
{
    [SkillAttribute("MonsterStunColor")]
    public class Skill_MonsterStunColor : BaseMonsterSkill<Skill_MonsterStunColor>
    {
        [GmMethod("MonsterStunColor")]
        public override bool Run(string[] parameters)
        {
            // Expects the caster EID, stun turns, color type and an ability ID; the ability ID is
            // forwarded to the stun command as text.
            if (parameters.Length < 4)
            {
                DebugUtils.LogWarning("Not enough parameters. usage MonsterStunColor <MonsterEID><turntime><color><abilityID>");
                return false;
            }

            uint TriggerEID = GetEID(parameters[0]);
            int turntime = int.Parse(parameters[1]);
            int color = int.Parse(parameters[2]);

            PathParticleEffect effect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");
            MonsterObject monsterObject = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);

            if (monsterObject == null)
            {
                DebugUtils.LogWarning("Invalid EID");
                return false;
            }

            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;
            effect.EffectPosition = monsterObject.Position;
            effect.EffectColor = GemType.GetGemColorByType(1);

            // Counts matching type entries, not characters: a character whose types list the color
            // twice adds two targets.
            int count = 0;
            foreach(CharacterObject c in DWCharacterManager.Instance.characterObjects)
            {
                CharacterAttribute attr = DWCharacterManager.Instance.GetEnitybyEID<CharacterAttribute>(c.EID);
                // A character matches when any entry of its types equals the color.
                foreach(int type in attr.types)
                {
                    if ( type == color)
                    {
                        count++;
                        effect.AddTargetPosition(c.GetPosition());
                    }
                   
                }
            }
            
            if (count == 0)
            {
                DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
                return false;
            }

            effect.OnComplete += () =>
            {
                if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null)
                {
                    DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
                }

                // Tracks each character's position in characterObjects, which is how the stun
                // command addresses characters, and advances once per character whether or not it
                // matched. Example: with characters of types {1}, {2}, {1} and color 1, commands
                // go to indices 0 and 2.
                int index = 0;
                foreach (CharacterObject c in DWCharacterManager.Instance.characterObjects)
                {
                    CharacterAttribute attr = DWCharacterManager.Instance.GetEnitybyEID<CharacterAttribute>(c.EID);
                    foreach (int type in attr.types)
                    {
                        if (type == color)
                        {
                            EffectManager.Instance.PlayEffect("SmallDazeSmoke",
                                new Vector2(c.Position.x + SceneManager.instance.sceneOffsetX
                                , c.Position.y), c.Sprite);
                            GMTool.HandleSingleCommand("StunCharacter", new string[]
                                { TriggerEID.ToString() ,index.ToString(),turntime.ToString(),parameters[3]});
                        }
                       
                    }
                    index++;
                }
            };
            effect.PlayEffect();
            return true;
        }
    }
}
