using GalriVo.GameStateFramework;

// The level's game over, by the older game-state name.
public class GS_GameOver
{
	public enum GameState
	{
		GameOver = LSGameStateMachine.StateID.GameOver,
	}
}
