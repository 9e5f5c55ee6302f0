namespace GalriVo.BattleFramework
{
	// The buffs of a one-turn buff (OTB) by their buff_config_id in OTBConfig.
	public enum OneTurnBuffID
	{
		ATK = 1,
		HEAL = 2,
		HP = 3,
	}
}
