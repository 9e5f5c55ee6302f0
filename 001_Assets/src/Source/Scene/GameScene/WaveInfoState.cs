using GalriVo.GameStateFramework;

// The level state a wave waits in while its story is shown (the monsters held back go on attacking once it
// closes), by the older game-state name.
public class WaveInfoState
{
	public enum GameState
	{
		WaveInfo = LSGameStateMachine.StateID.WaveInMoveTouch,
	}
}
