/*
 * Skill that resets the gem board by asking the level scene to kill all gems. Its single parameter
 * must be present but is not read, and Run returns true once the call is made.
 */
using UnityEngine;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.CharacterFramework;
using GalriVo.MonsterFramework;
using GalriVo.BattleFramework;
using GalriVo.Effects;

namespace GalriVo.SkillFrameWork.Skills
{
	[Skill("ResetGemBoard")]
	public class Skill_ResetGemBoard:BaseCharacterSkill<Skill_ResetGemBoard>
	{
		public Skill_ResetGemBoard()
		{

		}
		
		#region implemented abstract members of Skill
		#pragma warning disable 414
		[GmMethod("ResetGemBoard")]
		public override bool Run(string[] parameters)
		{
			if (parameters.Length < 1)
			{
				DebugUtils.LogWarning("Not enough parameters. usage ResetGemBoard <EID>");
				return false;
			}
			
			levelscene.GMKillAllGems(null);
			
			return true;
		}
		
		#pragma warning restore 414
		#endregion
	}
}
