/*
 * Skill that cures stun on every character, then clears buff effects on each one. The EID
 * parameter must be present but is not read.
 */
using UnityEngine;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.CharacterFramework;
using GalriVo.Effects;

namespace GalriVo.SkillFrameWork.Skills
{
	[Skill("CureStunAllCharacter")]
	public class Skill_CureStunAllCharacter : BaseCharacterSkill<Skill_CureStunAllCharacter>
	{
		public Skill_CureStunAllCharacter()
		{
			
		}
		#region implemented abstract members of Skill
		#pragma warning disable 414
		[GmMethod("CureStunAllCharacter")]
		public override bool Run(string[] parameters)
		{
			if (parameters.Length < 1)
			{
				DebugUtils.LogWarning("Not enough parameters. usage CureStunAllCharacter <EID>");
				return false;
			}
			
			// Stun is cured on all characters before any buff clearing starts. The values passed
			// are list indices, not EIDs.
			for(int i = 0; i<DWCharacterManager.Instance.characterObjects.Count; i++)
			{
				levelscene.GMCureStunCharacter(new[]{i.ToString()});
			}

			for(int i = 0; i<DWCharacterManager.Instance.characterObjects.Count; i++)
			{
				levelscene.GMApplyEffect(new[]{"ClearBuff", "-1", i.ToString()});
			}
			return true;
		}
		#pragma warning restore 414
		#endregion
	}
}
