namespace GalriVo.PerkSkillFrameWork
{
	// The perk commands the monsters' gem locks trigger (values are their command ids).
	public enum EnumPerkSKill
	{
		Input_TURN_LOCK_GEM_RESISTANCE = (int)CommandIDConfig.TURN_LOCK_GEM_RESISTANCE_COMMAND_ID,
		Input_COUNT_LOCK_GEM_RESISTANCE = (int)CommandIDConfig.COUNT_LOCK_GEM_RESISTANCE_COMMAND_ID
	}
}
