using GalriVo.GameStateFramework;

// The level state that shows the level's opening story, by the older game-state name.
public class LevelInforState
{
	public enum GameState
	{
		LevelInfor = LSGameStateMachine.StateID.EnterScene,
	}
}
