/*
 * Each value is a CommandIDConfig command id cast to int, so casting a member back to int gives
 * the key that PerkSkillSys.TriggetCommand uses to look up perks and their command methods.
 */
namespace GalriVo.PerkSkillFrameWork
{
	// The perk commands the battle turns trigger (values are their command ids).
	public enum PerkSkillCommandType
	{
		Color_Normal_Damage = (int)CommandIDConfig.COLOR_DAMAGE_COMMAND_ID,
		/// <summary>
		/// Shape_Damage, combo_strong, match_gem_strong and Shape_Cure have the same ids as
		/// SkillEffectType members, so each pair names one perk command.
		/// </summary>
		Shape_Damage = (int)CommandIDConfig.SHAPE_DAMAGE_COMMAND_ID,
		Doctor_CD = (int)CommandIDConfig.ENMEY_DIE_TO_ADD_DOCTOR_CD_COMMAND_ID,
		/// <summary>
		/// Has the same id as PERKSKILLENUM.STORE_SKILL_TO_STRONG_COMMAND, so both run the same
		/// perks.
		/// </summary>
		Story_Skill_To_Strong = (int)CommandIDConfig.STORE_SKILL_TO_STRONG_COMMAND_ID,
		Auto_Heal_Hp_Or_Less = (int)CommandIDConfig.AUTO_HEAL_HP_OR_LESS_COMMAND_ID,
		Add_Damager_Hp_Or_Less = (int)CommandIDConfig.ADD_DAMAGE_HP_OR_LESS_COMMAND_ID,
		combo_strong = (int)CommandIDConfig.COMBO_STRONG_COMMAND_ID,
		Auto_Heal = (int)CommandIDConfig.AUTO_HEAL_COMMAND_ID,
		VAMPIRE = (int)CommandIDConfig.VAMPIRE_COMMAND_ID,
		match_gem_strong = (int)CommandIDConfig.MATCH_GEM_COUNT_STRONG_COMMAND_ID,
		Shape_Cure = (int)CommandIDConfig.SHAPE_CURE_RATE_COMMMAND_ID,
		LEECH = (int)CommandIDConfig.LEECH_COMMAND_ID
	}
}
