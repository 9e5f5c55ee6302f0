using GalriVo.GameStateFramework;

// The level state the player plays in, by the older game-state name: the level's time runs out there.
public class GS_Gameplay
{
	public enum GameState
	{
		Gameplay = LSGameStateMachine.StateID.WaveInMoveTouch,
	}
}
