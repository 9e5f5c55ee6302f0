/*
 * Skill that removes poison from the first character. It drops the debuff icon, destroys the
 * poison state, clears buff effects on every character by index and plays a sound.
 */
using UnityEngine;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.CharacterFramework;
using GalriVo.Effects;
using GalriVo.GeneralComponents;

namespace GalriVo.SkillFrameWork.Skills
{
	[Skill("CurePoisonCharacter")]
	public class Skill_CurePoisonCharacter: BaseCharacterSkill<Skill_CurePoisonCharacter>
	{
		public Skill_CurePoisonCharacter()
		{
			
		}
		#region implemented abstract members of Skill
		#pragma warning disable 414
		[GmMethod("CurePoisonCharacter")]
		public override bool Run(string[] parameters)
		{
			if (parameters.Length < 1)
			{
				DebugUtils.LogWarning("Not enough parameters. usage CurePoisonCharacter <EID>");
				return false;
			}
			
			// The EID parameter is only checked for presence; the first character is targeted
			// whatever value is passed.
			CharacterObject characterobj = DWCharacterManager.Instance.characterObjects[0];
			
			if(PoisonState.IsPoison(characterobj.EID))
			{
				int spindex = PoisonState.entities[characterobj.EID].spriteIndex;
				levelscene.RemoveDeBuffByIndex(spindex);
				PoisonState.Destroy(characterobj.EID);

				for(int i = 0; i<DWCharacterManager.Instance.characterObjects.Count; i++)
				{
					levelscene.GMApplyEffect(new[]{"ClearBuff", "-1", i.ToString()});
				}
			}
			else
			{
				// Returns false when the character is not poisoned, so no sound plays and no buffs
				// are cleared.
				return false;
			}
			
			
			SeedSoundManager.PlaySound("50", 1.0f);
			
			return true;
		}
		#pragma warning restore 414
		#endregion
	}
}
