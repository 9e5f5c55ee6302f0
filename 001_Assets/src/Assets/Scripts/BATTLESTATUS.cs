using GalriVo.BattleFramework;

// Battle states a monster skill jumps to (BattleSys.JumpToState) in its test form.
public enum BATTLESTATUS
{
	// The battle is settled: the round stops.
	REWARDSTAGE_REWARD = (int)BattleSys.BATTLESYSTYPE.BS_END,
}
