namespace GalriVo.PerkSkillFrameWork
{
	// The perk commands a wave's start triggers (values are their command ids).
	public enum PerkSkillIdentify
	{
		WAVE_STRONG = (int)CommandIDConfig.WAVE_STRONG_COMMAND_ID,
		ADD_TOUCH_TIME = (int)CommandIDConfig.ADD_TOUCH_TIME_COMMAND_ID
	}
}
