using GalriVo.Utility.Tools;

namespace GalriVo.GameStateFramework
{
	// A state of the level. It names the state to go to in _NextState (None stays); LSFiniteStatMachine
	// gives it the level and clears _NextState each time it is entered.
	public abstract class LSGameState : BaseStateInterface
	{
		protected LevelScene scene;
		protected int _NextState = LSGameStateMachine.StateID.None;

		internal void Setup(LevelScene levelScene)
		{
			scene = levelScene;
		}

		internal void ClearNextState()
		{
			_NextState = LSGameStateMachine.StateID.None;
		}

		public abstract bool onEnterState();

		public abstract void onUpdate();

		public abstract bool HandleTouchEvent(StateInput stateInput);

		public virtual bool onLeaveState()
		{
			return true;
		}

		// A tween the level started for this state has ended (LSFiniteStatMachine.onComplete).
		public virtual void HandleComplete(StateInput stateInput)
		{
		}

		public int ShouldChangeState()
		{
			return _NextState;
		}
	}
}
