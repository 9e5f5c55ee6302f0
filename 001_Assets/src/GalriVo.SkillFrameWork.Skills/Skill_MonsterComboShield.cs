/*
 * Runs the MonsterComboShield skill and GM command in one synchronous pass. After checking the
 * monster EID, it plays DazeSmoke at the monster's index and creates a ComboShieldState from the
 * turn, combo and percentage arguments. When an ability image is found, it replaces the monster's
 * debuff icon with it. It then runs isshowdisplaycomboshield with the combo value, plays a sound
 * and sets the monster to ReRoll.
 */
using Utility.Tools;
using UnityEngine;
using GalriVo.Utility.Tools;
using GalriVo.MonsterFramework;
using GalriVo.GeneralComponents;
using GalriVo.Utility;

namespace GalriVo.SkillFrameWork.Skills
{
    [Skill("MonsterComboShield")]
    public class Skill_MonsterComboShield : BaseMonsterSkill<Skill_MonsterComboShield>
    {
        [GmMethod("MonsterComboShield")]
        public override bool Run(string[] parameters)
        {
            // Four arguments are required (EID, turn, combo, percentage), and an optional fifth
            // one selects the ability image.
            if (parameters.Length < 4)
            {
                Utility.DebugUtils.LogWarning("Not enough parameters. usage MonsterComboShield <MonsterEID><turn><combo><percentage>");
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

            int index = DWMonsterManager.Instance.GetIndexByEID(id);

            levelscene.GMApplyEffect(new string[] { "DazeSmoke", index.ToString() });

            // With no fifth argument this stays -1, and the icon is touched only if the content
            // lookup below still returns something.
            int abilityImage = parameters.Length > 4 ? DWMonsterManager.Instance.GetEnitybyEID<MonsterAbility>(id).GetImageByID(int.Parse(parameters[4])) : -1;

            // The state must be created here, because the entities[id] reads below index by this
            // EID.
            ComboShieldState.Create(id, int.Parse(parameters[1]), int.Parse(parameters[2]), float.Parse(parameters[3]), "skill_temp_attack");

            AbilityImageContent content=(AbilityImageContent)ContentManager.instance.findContent((uint)abilityImage, ContentType.AbilityImage);
            if (content != null)
            {
                // A spriteIndex above -1 means a shield icon is already shown, so it is removed
                // before the new one is set and its index stored.
                int imageIndex = ComboShieldState.entities[id].spriteIndex;

                if (imageIndex > -1)
                {
                    mobj.RemoveDeBuffByIndex(imageIndex);
                }
                ComboShieldState.entities[id].spriteIndex = mobj.SetDeBuff((string)content.getImageName(), round);
                ComboShieldState.entities[id].imageNameDeBuff = (string)content.getImageName();

            }
            GMTool.HandleSingleCommand("isshowdisplaycomboshield", new string[]{ parameters[2]});
            SeedSoundManager.PlaySound("34", 1f);
            if (DWMonsterManager.Instance.GetEnitybyEID<Monster>(id) != null)
                DWMonsterManager.Instance.GetEnitybyEID<Monster>(id).state = Monster.State.ReRoll;
            return true;
        }
    }
}
