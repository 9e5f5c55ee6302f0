using GalriVo.GameStateFramework;

// Level states by the older names of the tutorial level: the monsters' attack, and the first wave's start, whose
// story may hold the monsters back (DialogStorySys.isWaitEnemyAttack).
public class GS_TutorialFinish
{
	public enum GameState
	{
		Enemy_Turn = LevelScene.GameState.Enemy_Turn,
		WaveInfo = LSGameStateMachine.StateID.FirstInGame,
	}
}
