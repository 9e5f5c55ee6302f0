namespace GalriVo.PerkSkillFrameWork
{
	// The perk commands the gem board's match effects trigger (values are their command ids).
	public enum SkillEffectType
	{
		SHAPE_DAMAGE = (int)CommandIDConfig.SHAPE_DAMAGE_COMMAND_ID,
		COMBO_STRONG = (int)CommandIDConfig.COMBO_STRONG_COMMAND_ID,
		MATCH_GEM_STRONG = (int)CommandIDConfig.MATCH_GEM_COUNT_STRONG_COMMAND_ID,
		SHAPE_CURE_RATE = (int)CommandIDConfig.SHAPE_CURE_RATE_COMMMAND_ID
	}
}
