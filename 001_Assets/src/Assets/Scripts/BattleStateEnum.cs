// Battle states the monster skills jump to (BattleSys.JumpToState) in their test form.
public enum BattleStateEnum
{
	// The monsters' round.
	BS_MONSTERROUND,
}
