using GalriVo.PerkSkillFrameWork;

namespace GalriVo.BattleFramework
{
	// The perk commands a monster's attack skill triggers, by their command ids (CommandIDConfig).
	public enum SkillInputType
	{
		INPUT_HURTDAMAGE = (int)CommandIDConfig.COLOR_HURT_DAMAGE_COMMAND_ID,
		INPUT_HURT_TO_ADD_DOCTOR = (int)CommandIDConfig.HURT_TO_ADD_DOCTOR_CD_COMMAND_ID,
		INPUT_STORE_SKILL_TO_STRONG = (int)CommandIDConfig.STORE_SKILL_TO_STRONG_COMMAND_ID,
		INPUT_HURT_HP_OR_LESS = (int)CommandIDConfig.HURT_HP_OR_LESS_COMMAND_ID,
	}
}
