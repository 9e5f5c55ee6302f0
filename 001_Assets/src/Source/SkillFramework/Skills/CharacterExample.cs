/*
 * Minimal character skill whose Run ignores its parameters and always returns true. Unlike the
 * other skills, it carries no GmMethod attribute.
 */
using GalriVo.Utility;

namespace GalriVo.SkillFrameWork.Skills
{
	[Skill("CharacterExample")]
	public class Skill_CharacterExample:BaseCharacterSkill<Skill_CharacterExample>
	{
		public Skill_CharacterExample()
		{

		}
		#region implemented abstract members of Skill
		#pragma warning disable 414
		public override bool Run(string[] parameters)
		{
			return true;
		}
		#pragma warning restore 414
		#endregion
	}
}
