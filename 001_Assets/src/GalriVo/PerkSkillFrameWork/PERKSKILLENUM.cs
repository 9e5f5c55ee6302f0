namespace GalriVo.PerkSkillFrameWork
{
	// The perk commands a monster's attack triggers, by their command ids (CommandIDConfig).
	public static class PERKSKILLENUM
	{
		public const int COLOR_HURT_DAMAGE = (int)CommandIDConfig.COLOR_HURT_DAMAGE_COMMAND_ID;
		public const int HURT_TO_ADD_DOCTOR_CD = (int)CommandIDConfig.HURT_TO_ADD_DOCTOR_CD_COMMAND_ID;
		public const int STORE_SKILL_TO_STRONG_COMMAND = (int)CommandIDConfig.STORE_SKILL_TO_STRONG_COMMAND_ID;
		public const int HURT_HP_OR_LESS = (int)CommandIDConfig.HURT_HP_OR_LESS_COMMAND_ID;
	}
}
