using GalriVo.GameStateFramework;

// The level's state ids under the names older parts of LevelScene and its callers use.
public partial class LevelScene
{
	public static class GameState
	{
		public const int Enemy_Turn = LSGameStateMachine.StateID.Attack;

		public enum ID
		{
			LSBattle = LSGameStateMachine.StateID.GemMove,
		}
	}

	public enum ELEvelState
	{
		MATCH3ATTACKTIMER = LSGameStateMachine.StateID.WaveInMoveTouch,
	}

	public static class FSMStateID
	{
		public const int kUIBattle = LSGameStateMachine.StateID.Attack;
	}
}
