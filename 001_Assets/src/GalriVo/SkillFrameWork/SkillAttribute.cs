using System;

namespace GalriVo.SkillFrameWork
{
	// Names a skill class (written [Skill("X")] or [SkillAttribute("X")]): SkillCreater registers it in SkillSys under
	// the lower-cased name.
	[AttributeUsage(AttributeTargets.Class)]
	public class SkillAttribute : Attribute
	{
		public string Name;

		public SkillAttribute(string name)
		{
			Name = name;
		}
	}
}
