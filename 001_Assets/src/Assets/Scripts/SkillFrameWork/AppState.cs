using GalriVo.BattleFramework;

// The states of a game in play, as the skills name them when they hand the battle back.
public static class AppState
{
	/// <summary>
	/// Each value is a BATTLE_STATE_DEF number, so the two convert by an int cast.
	/// </summary>
	public enum InGameStatus
	{
		// A skill's attack on the monsters is over: the battle goes on as after AttackAllByType's skill attack.
		PlayerAttack = (int)BATTLE_STATE_DEF.BSE,
	}
}
