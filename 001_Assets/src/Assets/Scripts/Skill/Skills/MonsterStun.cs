/*
 * Runs a monster skill that stuns one randomly picked character: a comet flies from the triggering
 * monster to that character, and on landing a smoke effect plays on it and a GM command applies
 * the stun. The character is chosen by index when the skill starts, and that same index is used
 * when the comet lands. The caster is in UseAbility for the flight and goes back to ReRoll on
 * landing.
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
    [SkillAttribute("MonsterStun")]
    public class Skill_MonsterStun : BaseMonsterSkill<Skill_MonsterStun>
    {
        [GmMethod("MonsterStun")]
        public override bool Run(string[] parameters)
        {
            // Needs the caster EID, the stun length in turns, and a third value that is forwarded
            // unchanged to the stun command.
            if (parameters.Length < 3)
            {
                DebugUtils.LogWarning("Not enough parameters. usage MonsterStun <MonsterEID><turntime><id>");
                return false;
            }

            uint TriggerEID = GetEID(parameters[0]);
            int turntime = int.Parse(parameters[1]);

            PathParticleEffect effect = (PathParticleEffect)EffectManager.Instance.CreateEffectByName("Comet");
            MonsterObject monsterObject = DWMonsterManager.Instance.GetMonsterObjByEID(TriggerEID);

            if(monsterObject == null)
            {
                DebugUtils.LogWarning("Invalid EID");
                return false;
            }

            DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.UseAbility;
            // Draws from [0, Count) because the int overload excludes its upper bound.
            int stunindex = Random.Range(0, DWCharacterManager.Instance.characterObjects.Count);
            Vector3 pos = DWCharacterManager.Instance.characterObjects[stunindex].GetPosition();

            effect.EffectPosition = monsterObject.Position;
            effect.EffectColor = GemType.GetGemColorByType(1);
            effect.AddTargetPosition(pos);

            effect.OnComplete += () =>
            {
                // The character list may have shrunk during the flight; if the index is now past
                // its end, the stun is dropped.
                if (DWCharacterManager.Instance.characterObjects.Count <= stunindex)
                {
                    return;
                }
                CharacterObject cObj = DWCharacterManager.Instance.characterObjects[stunindex];

                if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID) != null)
                {
                    DWMonsterManager.Instance.GetEnitybyEID<Monster>(TriggerEID).state = Monster.State.ReRoll;
                }
                // The smoke is shifted by the scene's x offset, so the character position is
                // treated as scene-relative here.
                EffectManager.Instance.PlayEffect("SmallDazeSmoke", new Vector2(cObj.Position.x + SceneManager.instance.sceneOffsetX, cObj.Position.y), cObj.Sprite);
                // The stun is addressed by character index, not EID, so it hits whichever
                // character sits at that index when the comet lands.
                GMTool.HandleSingleCommand("StunCharacter", new string[] { TriggerEID.ToString() ,stunindex.ToString(),turntime.ToString(),parameters[2]});
            };
            effect.PlayEffect();
            return true;
        }
    }
}
