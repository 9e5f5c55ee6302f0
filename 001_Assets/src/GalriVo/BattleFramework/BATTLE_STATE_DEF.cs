namespace GalriVo.BattleFramework
{
	// The battle states by the names the skills jump to: BSE, the check that clears the dead monsters (CheckTurn).
	public enum BATTLE_STATE_DEF
	{
		BSE = (int)BattleSys.BATTLESYSTYPE.BS_CLEANUP,
	}
}
