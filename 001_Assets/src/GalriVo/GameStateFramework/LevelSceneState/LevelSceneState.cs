/*
 * Gives a readable name to each level state id, one member for each id from 1 to 22, so a numeric
 * id can be cast to the state it names.
 */
namespace GalriVo.GameStateFramework.LevelSceneState
{
	// The level states by class name, with the ids they are registered under.
	public enum LevelSceneState
	{
		/// <summary>
		/// Each value is taken from the StateID constant, so renumbering a state changes its member
		/// here, but a new StateID needs a member added by hand. For example, (LevelSceneState)5 is
		/// AttackState, while an id with no member, such as -1, prints only as "-1".
		/// </summary>
		EnterSceneState = LSGameStateMachine.StateID.EnterScene,
		WaveStartState = LSGameStateMachine.StateID.WaveStart,
		WaveInMoveTouchState = LSGameStateMachine.StateID.WaveInMoveTouch,
		WaveNoWorkState = LSGameStateMachine.StateID.WaveNoWork,
		AttackState = LSGameStateMachine.StateID.Attack,
		CheckPathState = LSGameStateMachine.StateID.CheckPath,
		DestoryPathState = LSGameStateMachine.StateID.DestoryPath,
		GameOverState = LSGameStateMachine.StateID.GameOver,
		LeaveSceneState = LSGameStateMachine.StateID.LeaveScene,
		WaveEndState = LSGameStateMachine.StateID.WaveEnd,
		Victorystate = LSGameStateMachine.StateID.Victory,
		WaveGetGiftState = LSGameStateMachine.StateID.WaveGetGift,
		GemMoveState = LSGameStateMachine.StateID.GemMove,
		FirstInGameState = LSGameStateMachine.StateID.FirstInGame,
		LoadGemState = LSGameStateMachine.StateID.LoadGem,
		PreloadFirstWave = LSGameStateMachine.StateID.PreloadFirstWave,
		PreloadWaveState = LSGameStateMachine.StateID.PreloadWave,
		CheckEnemyAttackState = LSGameStateMachine.StateID.CheckEnemyAttack,
		ReflectAttackState = LSGameStateMachine.StateID.ReflectAttack,
		FillCrackInTimeEmptyCellThenCheckPathState = LSGameStateMachine.StateID.FillCrackInTimeEmptyCellThenCheckPath,
		FillCrackInTimeEmptyCellThenWaveInMoveTouchState = LSGameStateMachine.StateID.FillCrackInTimeEmptyCellThenWaveInMoveTouch,
		WaveEarlyReactionState = LSGameStateMachine.StateID.WaveEarlyReaction,
	}
}
