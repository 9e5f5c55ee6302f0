// Battle states a monster skill jumps to (BattleSys.JumpToState) in its test form.
public enum BATTLESTATUS
{
	// The battle is settled and its rewards given.
	REWARDSTAGE_REWARD,
}
