using System.Collections.Generic;

namespace GalriVo.Utility.Tools
{
	// A state machine over BaseStateInterface states kept by int id. Each Update runs the current state,
	// then moves to the state its ShouldChangeState() names; an id of no state (-1, Invalid) keeps it.
	public class BaseFiniteStateMachine : StateMachineInterface
	{
		protected Dictionary<int, BaseStateInterface> m_States = new Dictionary<int, BaseStateInterface>();
		protected BaseStateInterface m_CurrentState;
		protected int m_CurrentStateID = -1;

		public int CurrentStateID
		{
			get { return m_CurrentStateID; }
		}

		public BaseStateInterface CurrentState
		{
			get { return m_CurrentState; }
		}

		public virtual bool Init()
		{
			m_States.Clear();
			m_CurrentState = null;
			m_CurrentStateID = -1;
			return true;
		}

		public virtual void AddState(int stateID, BaseStateInterface state)
		{
			m_States[stateID] = state;
		}

		public BaseStateInterface GetState(int stateID)
		{
			BaseStateInterface state;
			m_States.TryGetValue(stateID, out state);
			return state;
		}

		public bool HasState(int stateID)
		{
			return m_States.ContainsKey(stateID);
		}

		public virtual void SetInitialState(int stateID)
		{
			JumpToState(stateID);
		}

		// Leaves the current state and enters the given one; an input is handed to the entered state.
		public virtual bool JumpToState(int stateID, StateInput stateInput = null)
		{
			BaseStateInterface next;
			if (!m_States.TryGetValue(stateID, out next))
			{
				DebugUtils.LogWarning("BaseFiniteStateMachine: no state " + stateID);
				return false;
			}
			if (m_CurrentState != null)
			{
				m_CurrentState.onLeaveState();
			}
			m_CurrentStateID = stateID;
			m_CurrentState = next;
			next.onEnterState();
			if (stateInput != null)
			{
				next.HandleTouchEvent(stateInput);
			}
			return true;
		}

		public virtual void Update()
		{
			if (m_CurrentState == null)
			{
				return;
			}
			m_CurrentState.onUpdate();
			int nextStateID = m_CurrentState.ShouldChangeState();
			if (m_States.ContainsKey(nextStateID))
			{
				JumpToState(nextStateID);
			}
		}

		public void Update(StateInput stateInput)
		{
			if (stateInput != null)
			{
				HandleTouchEvent(stateInput);
			}
			Update();
		}

		public virtual bool HandleTouchEvent(StateInput stateInput)
		{
			return m_CurrentState != null && m_CurrentState.HandleTouchEvent(stateInput);
		}
	}
}
