/*
 * Skill that removes a time bomb from the first character. It drops the debuff icon, destroys the
 * state, clears buff effects on every character by index and plays a sound.
 */
using UnityEngine;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.CharacterFramework;

using GalriVo.GeneralComponents;


namespace GalriVo.SkillFrameWork.Skills{
	[Skill("CureTimeBombinCharacter")]
	public class Skill_CureTimeBombinCharacter: BaseCharacterSkill<Skill_CureTimeBombinCharacter>
	{
		public Skill_CureTimeBombinCharacter()
		{
			
		}
		#region implemented abstract members of Skill
		#pragma warning disable 414
		[GmMethod("CureTimeBombinCharacter")]
		public override bool Run(string[] parameters)
		{
			if (parameters.Length < 1)
			{
				DebugUtils.LogWarning("Not enough parameters. usage CureTimeBombinCharacter <EID>");
				return false;
			}
			
			// The character at index 0 is the target, whatever EID is passed.
			int tip = 0;
			CharacterObject characterObj = DWCharacterManager.Instance.characterObjects[tip];
			
			// Unlike CurePoisonCharacter, this returns true when there is nothing to cure, with no
			// sound and no buff clearing.
			if (!TimeBombState.IsTimeBomb(characterObj.EID))
			{
				return true;
			}
			int spindex = TimeBombState.entities[characterObj.EID].spriteIndex;
			levelscene.RemoveDeBuffByIndex(spindex);
			TimeBombState.Destroy(characterObj.EID);

			for(int i = 0; i<DWCharacterManager.Instance.characterObjects.Count; i++)
			{
				levelscene.GMApplyEffect(new[]{"ClearBuff", "-1", i.ToString()});
			}
			
			SeedSoundManager.PlaySound("50",1.0f);
			
			return true;
		}
		#pragma warning restore 414
		#endregion
	}
}
