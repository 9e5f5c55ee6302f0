/*
 * Clears a monster's poison, stun, time-bomb and life-tap debuffs and gives it a shadow state for
 * a number of turns. Run plays a DazeSmoke effect at the monster's slot, then removes the icon and
 * state of each of those debuffs that is active. It then creates a ShadowState with an icon named
 * by an optional ability image id, or with a default image. Finally it sets the monster to ReRoll.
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
    [Skill("MonsterShadows")]
    public class Skill_MonsterShadows : BaseMonsterSkill<Skill_MonsterShadows>
    {
        [GmMethod("MonsterShadows")]
        public override bool Run(string[] parameters)
        {
            if (parameters.Length < 2)
            {
                GalriVo.Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterShadows <MonsterEID><Turn>");
                return false;
            }
            uint monster_EID = GetEID(parameters[0]);
            int turn = int.Parse(parameters[1]);
            MonsterObject monster = DWMonsterManager.Instance.GetMonsterObjByEID(monster_EID);
            if (monster == null)
            {
                GalriVo.Utility.DebugUtils.LogWarning("use the EID , no found monster");
                return false;
            }

            int index = DWMonsterManager.Instance.GetIndexByEID(monster_EID);
            // The smoke effect is addressed by the monster's index in the manager, not by its EID.
            levelscene.GMApplyEffect(new string[] { "DazeSmoke", index.ToString() });

            {
                // Each icon is removed before its state is destroyed, because the icon index is
                // read from the state's entry.
                if (PoisonState.IsPoison(monster_EID))
                {
                    monster.RemoveDeBuffByIndex(PoisonState.entities[monster_EID].spriteIndex);
                    PoisonState.Destroy(monster_EID);
                }
                if (StunnedState.IsStunned(monster_EID))
                {
                    monster.RemoveDeBuffByIndex(StunnedState.entities[monster_EID].spriteIndex);
                    StunnedState.Destroy(monster_EID);
                }
                if (TimeBombState.IsTimeBomb(monster_EID))
                {
                    monster.RemoveDeBuffByIndex(TimeBombState.entities[monster_EID].spriteIndex);
                    TimeBombState.Destroy(monster_EID);
                }
                if (LifeTapState.IsLifeTap(monster_EID))
                {
                    monster.RemoveDeBuffByIndex(LifeTapState.entities[monster_EID].spriteIndex);
                    LifeTapState.Destroy(monster_EID);
                }
                AbilityImageContent info = null;
                // The image id at index 2 is optional. If it is missing, or the content lookup
                // fails, the default "skill_temp_attack" image is used.
                if (parameters.Length > 2)
                {
                    int AbilityID = DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(monster_EID).GetImageByID(int.Parse(parameters[2]));
                    info = ContentManager.instance.findContent((uint)AbilityID, ContentType.AbilityImage) as AbilityImageContent;
                }
                string image_name = "skill_temp_attack";
                if (info != null)
                {
                    image_name = info.getImageName();
                }
                ShadowState.Create(monster_EID, turn, image_name);
                // A new icon is added only when the shadow entry has none yet. If an icon already
                // exists, it is kept even when image_name differs.
                int oldIndex = ShadowState.entities[monster_EID].spriteIndex;
                if (oldIndex == -1)
                {
                    ShadowState.entities[monster_EID].spriteIndex = monster.SetDeBuff(image_name, turn);
                }

                // The state is changed only if the monster entity still exists.
                if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID) != null)
                {
                    DWMonsterManager.Instance.GetEnitybyEID<Monster>(monster_EID).state = Monster.State.ReRoll;
                }
                return true;
            }
         
        }
        
    }
}
