using GalriVo.GameStateFramework;

// The state a level starts in (the name comes from the turn-based state machine this code was taken from): the
// level's entry, which shows its opening story, then goes on to the first wave.
public enum TurnBaseState_Enum
{
	GAMEOVER_STATE = LSGameStateMachine.StateID.EnterScene,
}
