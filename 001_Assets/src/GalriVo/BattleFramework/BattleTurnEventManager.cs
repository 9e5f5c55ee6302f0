using System;
using GalriVo.Utility.Tools;

namespace GalriVo.BattleFramework
{
	// The events of the running turn: each turn's BattleTurnEventCreator adds its events here under their
	// TurnEventFlowState ids. A turn sets the order of its events (SetupFlowStateMachine) and starts it
	// (StartFlowState); an event that is done names the next one in that order (GetNextFlowStateID), and Update moves
	// there. The last event of a turn ends the turn instead (BattleTurn.RunNextTurn).
	public class BattleTurnEventManager : BaseFiniteStateMachine
	{
		private static BattleTurnEventManager m_Instance;

		private TurnEventFlowState[] m_FlowStates = new TurnEventFlowState[0];
		private int m_FlowIndex = -1;

		public static BattleTurnEventManager Instance
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = new BattleTurnEventManager();
				}
				return m_Instance;
			}
		}

		public override bool Init()
		{
			m_FlowStates = new TurnEventFlowState[0];
			m_FlowIndex = -1;
			return base.Init();
		}

		public void SetupFlowStateMachine(TurnEventFlowState[] flowStates)
		{
			m_FlowStates = flowStates;
			m_FlowIndex = -1;
		}

		// Starts the flow at its position start (0: its first event).
		public void StartFlowState(int start)
		{
			JumpToState((int)m_FlowStates[start]);
		}

		public override bool JumpToState(int stateID, StateInput stateInput = null)
		{
			if (!base.JumpToState(stateID, stateInput))
			{
				return false;
			}
			m_FlowIndex = Array.IndexOf(m_FlowStates, (TurnEventFlowState)stateID);
			return true;
		}

		public int GetNextFlowStateID()
		{
			if (m_FlowIndex < 0 || m_FlowIndex + 1 >= m_FlowStates.Length)
			{
				return (int)TurnEventFlowState.Invalid;
			}
			return (int)m_FlowStates[m_FlowIndex + 1];
		}

		// Leaves the running event: nothing runs until a turn starts its flow again.
		public void StopFlowState()
		{
			if (m_CurrentState != null)
			{
				m_CurrentState.onLeaveState();
			}
			m_CurrentState = null;
			m_CurrentStateID = (int)TurnEventFlowState.Invalid;
			m_FlowIndex = -1;
		}
	}
}
