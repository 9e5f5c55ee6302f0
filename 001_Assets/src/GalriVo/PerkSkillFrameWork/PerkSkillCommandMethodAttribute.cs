using System;

namespace GalriVo.PerkSkillFrameWork
{
	// Marks the PerkSkillCommand method that runs the perk command ID (a CommandIDConfig value).
	[AttributeUsage(AttributeTargets.Method)]
	public class PerkSkillCommandMethodAttribute : Attribute
	{
		public int ID;

		public PerkSkillCommandMethodAttribute(int ID)
		{
			this.ID = ID;
		}
	}
}
