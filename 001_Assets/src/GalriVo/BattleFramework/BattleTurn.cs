using GalriVo.Utility.Tools;

namespace GalriVo.BattleFramework
{
	// One turn of the battle round: a state of BattleSys, kept under its [BattleTurn(id)]. Entered with
	// onEnterState(start), it sets the order of its events in BattleTurnEventManager and starts it at position start;
	// its last event calls RunNextTurn, which names the turn BattleSys moves to next (BS_END: the round is over).
	public abstract class BattleTurn : BaseStateInterface
	{
		protected BattleSys _BattleSys;
		protected int _NextState = -1;

		public BattleTurn(BattleSys battleSys)
		{
			_BattleSys = battleSys;
		}

		public virtual bool onEnterState()
		{
			return onEnterState(0);
		}

		public abstract bool onEnterState(int start);

		public virtual void onUpdate()
		{
		}

		public virtual bool onLeaveState()
		{
			_NextState = -1;
			return true;
		}

		public int ShouldChangeState()
		{
			return _NextState;
		}

		public virtual bool HandleTouchEvent(StateInput stateInput)
		{
			return true;
		}

		public virtual void RunNextTurn()
		{
			_NextState = _BattleSys.GetNextTurnID();
		}
	}
}
