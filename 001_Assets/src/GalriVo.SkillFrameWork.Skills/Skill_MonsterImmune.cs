/*
 * Applies MonsterImmune to a monster within one synchronous Run. It creates an ImmuneState for the
 * given turn count and plays DazeSmoke at the monster's index. If no immune icon exists yet and an
 * ability image is found, it clears the monster's Poison, Stunned, TimeBomb and LifeTap states and
 * their icons, then shows the immune icon. The monster is finally set to ReRoll.
 */
using Utility.Tools;
using UnityEngine;
using GalriVo.Utility.Tools;
using GalriVo.MonsterFramework;
using GalriVo.GeneralComponents;
using GalriVo.Utility;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("MonsterImmune")]
    public class Skill_MonsterImmune : BaseMonsterSkill<Skill_MonsterImmune>
    {
        [GmMethod("MonsterImmune")]
        public override bool Run(string[] parameters)
        {
            // Needs EID and turn count, and an optional third argument picks the ability image.
            if (parameters.Length < 2)
            {
                Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterImmune <MonsterEID><turn>");
                return false;
            }

            uint id = GetEID(parameters[0]);
            int round = int.Parse(parameters[1]);
            var mobj = DWMonsterManager.Instance.GetMonsterObjByEID(id);

            if (mobj == null)
            {
                Utility.DebugUtils.LogWarning("use the EID , no found monster");
                return false;
            }

            // With no third argument this stays -1, and the cleanse and icon run only if the
            // content lookup still returns something.
            int abilityImage = parameters.Length > 2 ? DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(id).GetImageByID(int.Parse(parameters[2])) : -1;

            // Created before the entities[id] read below, which depends on the entry existing.
            ImmuneState.Create(id, int.Parse(parameters[1]), "skill_temp_attack"); 

            int index = DWMonsterManager.Instance.GetIndexByEID(id);
            levelscene.GMApplyEffect(new string[] { "DazeSmoke", index.ToString() });

            int imageIndex = ImmuneState.entities[id].spriteIndex;


            // -1 means no immune icon yet. A repeat cast that already has an icon skips both the
            // cleanse and the new icon.
            if (imageIndex == -1)
            {
                AbilityImageContent content = (AbilityImageContent)ContentManager.instance.findContent((uint)abilityImage, ContentType.AbilityImage);
                if (content != null)
                {
                    // Each state's icon is removed by its stored spriteIndex before the state is
                    // destroyed, so no icon is left without its state.
                    if (PoisonState.IsPoison(id)){
                        int index2 = PoisonState.entities[id].spriteIndex;
                        mobj.RemoveDeBuffByIndex(index2);
                        PoisonState.Destroy(id);
                    }
                    if(StunnedState.IsStunned(id)){
                        int index2 = StunnedState.entities[id].spriteIndex;
                        mobj.RemoveDeBuffByIndex(index2);
                        StunnedState.Destroy(id);
                    }
                    if(TimeBombState.IsTimeBomb(id)){
                        int index2 = TimeBombState.entities[id].spriteIndex;
                        mobj.RemoveDeBuffByIndex(index2);
                        TimeBombState.Destroy(id);
                    }
                    if (LifeTapState.IsLifeTap(id)){
                        int index2 = LifeTapState.entities[id].spriteIndex;
                        mobj.RemoveDeBuffByIndex(index2);
                        LifeTapState.Destroy(id);
                    }
                    // The new icon is given round, the parsed turn count.
                    ImmuneState.entities[id].spriteIndex = mobj.SetDeBuff((string)content.getImageName(), round);
                }
            }
            DWMonsterManager.Instance.GetEnitybyEID<Monster>(id).state = Monster.State.ReRoll;
            return true;
        }
    }
}
