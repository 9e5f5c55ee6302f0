using GalriVo.BattleFramework;

// Battle states the monster skills jump to (BattleSys.JumpToState) in their test form.
public enum BattleStateEnum
{
	// The monsters' round: their turn runs.
	BS_MONSTERROUND = (int)BattleSys.BATTLESYSTYPE.BS_MONSTER,
}
