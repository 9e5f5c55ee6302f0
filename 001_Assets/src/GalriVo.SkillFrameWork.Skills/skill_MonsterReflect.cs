/*
 * Puts a reflect state on a monster for a number of turns. Run needs at least seven arguments: the
 * monster EID at index 0, the turn count at index 3, and an ability image id at index 6. The whole
 * argument array is also passed to ReflectState.Create. It plays a shield effect on the monster,
 * creates the reflect entry, swaps in the debuff icon for it and then sets the monster to ReRoll.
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
    [Skill("MonsterReflect")]
    public class Skill_MonsterReflect : BaseMonsterSkill<Skill_MonsterReflect>
    {
        [GmMethod("MonsterReflect")]
        public override bool Run(string[] parameters)
        {
            if (parameters.Length < 7)
            {
                GalriVo.Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterReflect <MonsterEID><turn>");
                return false;
            }

            uint monster_EID = GetEID(parameters[0]);
            // The turn count is parsed from index 3 here, and the same index is parsed again for
            // ReflectState.Create.
            int turn = int.Parse(parameters[3]);
            MonsterObject monster = DWMonsterManager.Instance.GetMonsterObjByEID(monster_EID);
            if (monster == null)
            {
                GalriVo.Utility.DebugUtils.LogWarning("use the EID , no found monster");
                return false;
            }
            // The value at index 6 is mapped through the monster's ability table to the id of an
            // AbilityImage content entry.
            int imageID = DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(monster_EID).GetImageByID(int.Parse(parameters[6]));

            SpriteAnimationEffect effect = EffectManager.Instance.CreateEffectByName("Shield") as SpriteAnimationEffect;
            if (effect != null)
            {
                effect.EffectPosition = new Vector2(monster.Position.x + SceneManager.instance.sceneOffsetX, monster.Position.y);
                effect.PlayEffect();
            }

            // The entry must be created before entities[monster_EID] is read below, because that
            // lookup expects it to exist.
            ReflectState.Create(monster_EID, int.Parse(parameters[3]),
                parameters, "skill_temp_attack");
            int oldIndex = ReflectState.entities[monster_EID].spriteIndex;
            // A spriteIndex of -1 means no reflect icon is shown yet, so a new icon is added and
            // its index stored. If the content lookup fails, no icon is set.
            if (oldIndex == -1)
            {
                var info = ContentManager.instance.findContent((uint)imageID, ContentType.AbilityImage) as AbilityImageContent;
                if (info != null)
                {
                    ReflectState.entities[monster_EID].spriteIndex = monster.SetDeBuff(info.getImageName(), turn);
                }
            }
            else
            {
                var info = ContentManager.instance.findContent((uint)imageID, ContentType.AbilityImage) as AbilityImageContent;
                if (info != null)
                {
                    // The old icon is removed before the new one is added, so the monster shows
                    // one reflect icon. If the content lookup fails, the old icon stays in place.
                    monster.RemoveDeBuffByIndex(oldIndex);
                    ReflectState.entities[monster_EID].spriteIndex = monster.SetDeBuff(info.getImageName(), turn);
                }
            }

            if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID) != null)
            {
                DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID).state = Monster.State.ReRoll;
            }
            return true;
        }
    }
}
