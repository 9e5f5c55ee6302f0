using System.Collections.Generic;

namespace GalriVo.GemFramework
{
	// The lock a gem is under. Round is the number of turns the state still lasts (Decrement ends it).
	public class GemState : GalriVo.ComponentSys.Entity
	{
		public enum StateType
		{
			Normal,
			CrackInTime,
			DoNotPicked,
			DoNotPickedAndSwap,
			Stable,
			DoNotDestroyed,
			DoNotMove,
		}

		public StateType stateType = StateType.Normal;
		public int Round;

		public GemState(uint eid)
		{
			EID = eid;
		}

		private static StateType GetStateType(uint eid)
		{
			GemState state;
			if (DWGemManager.Instance.gemStates.TryGetValue(eid, out state))
			{
				return state.stateType;
			}
			return StateType.Normal;
		}

		public static bool IsCrackInTimeGem(uint eid)
		{
			return GetStateType(eid) == StateType.CrackInTime;
		}

		// A drag can start on it.
		public static bool IsGemTouchable(uint eid)
		{
			switch (GetStateType(eid))
			{
				case StateType.CrackInTime:
				case StateType.DoNotPicked:
				case StateType.DoNotPickedAndSwap:
				case StateType.DoNotMove:
					return false;
				default:
					return true;
			}
		}

		// The dragged gem may pass over it (false stops the drag there).
		public static bool IsGemMoveable(uint eid)
		{
			StateType type = GetStateType(eid);
			return type != StateType.CrackInTime && type != StateType.DoNotMove;
		}

		// The dragged gem swaps with it (false lets the drag pass over it without swapping).
		public static bool IsGemSwapable(uint eid)
		{
			return GetStateType(eid) != StateType.DoNotPickedAndSwap;
		}

		public static bool IsGemDestroyable(uint eid)
		{
			StateType type = GetStateType(eid);
			return type != StateType.CrackInTime && type != StateType.DoNotDestroyed;
		}

		// One turn passes: locks whose rounds run out go back to Normal. Cracks in time last until cleared.
		public static void Decrement()
		{
			foreach (GemState state in DWGemManager.Instance.gemStates.Values)
			{
				if (state.stateType == StateType.Normal || state.stateType == StateType.CrackInTime)
				{
					continue;
				}
				state.Round--;
				if (state.Round <= 0)
				{
					state.Round = 0;
					state.stateType = StateType.Normal;
				}
			}
		}
	}
}
