using GalriVo.Utility.Tools;

namespace GalriVo.GameStateFramework
{
	// The level's state machine: every [LSGameState(id)] class of the level states' namespace, created for the
	// level being played. Touches reach the current state as LSStateInput, ended tweens as HandleComplete.
	public class LSFiniteStatMachine : BaseFiniteStateMachine
	{
		public enum TouchEventType
		{
			TOUCH_BEGAIN,
			TOUCH_MOVED,
			TOUCH_ENDED,
			TOUCH_CANCELED,
		}

		// The states a GM command jumps to: the lost game, and the preloads that clean up the resources of
		// the first wave (then FirstInGame) or of the next one (then WaveStart).
		public enum LEVEL_STATE
		{
			ON_LOSE = LSGameStateMachine.StateID.GameOver,
			ON_CLEANUP = LSGameStateMachine.StateID.PreloadFirstWave,
			ON_CLEANUP1 = LSGameStateMachine.StateID.PreloadWave,
		}

		public const string StateNameSpace = "GalriVo.GameStateFramework.LevelSceneState";

		private LevelScene m_Scene;

		public LSFiniteStatMachine(LevelScene scene)
		{
			m_Scene = scene;
		}

		public static LSFiniteStatMachine Create()
		{
			LSFiniteStatMachine machine = new LSFiniteStatMachine(SceneManager.instance.currentScene as LevelScene);
			machine.Init();
			new StateCreator<LSGameStateAttribute>(StateNameSpace, "ID", 0, machine).CreateObjects();
			return machine;
		}

		public override void AddState(int stateID, BaseStateInterface state)
		{
			LSGameState gameState = state as LSGameState;
			if (gameState != null)
			{
				gameState.Setup(m_Scene);
			}
			base.AddState(stateID, state);
		}

		public override bool JumpToState(int stateID, StateInput stateInput = null)
		{
			LSGameState next = GetState(stateID) as LSGameState;
			if (next != null)
			{
				next.ClearNextState();
			}
			return base.JumpToState(stateID, stateInput);
		}

		public bool JumpToState(uint stateID, StateInput stateInput = null)
		{
			return JumpToState((int)stateID, stateInput);
		}

		public void SetInitialState(uint stateID)
		{
			SetInitialState((int)stateID);
		}

		public bool TouchEvent(FTouch touch, TouchEventType touchEventType)
		{
			LSStateInput input = new LSStateInput();
			input.touch = touch;
			switch (touchEventType)
			{
				case TouchEventType.TOUCH_BEGAIN:
					input.touchType = LSCtrlType.KTouchDown;
					break;
				case TouchEventType.TOUCH_MOVED:
					input.touchType = LSCtrlType.KTouchMove;
					break;
				case TouchEventType.TOUCH_ENDED:
					input.touchType = LSCtrlType.KTouchUp;
					break;
				default:
					input.touchType = LSCtrlType.KTouchCancelled;
					break;
			}
			return HandleTouchEvent(input);
		}

		// Completion handler of the level's tweens (victory, game over, the gifts flying to the team).
		public void onComplete(AbstractGoTween tween)
		{
			LSGameState state = CurrentState as LSGameState;
			if (state != null)
			{
				state.HandleComplete(null);
			}
		}
	}
}
