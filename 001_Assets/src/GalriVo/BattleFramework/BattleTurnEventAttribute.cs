using System;

namespace GalriVo.BattleFramework
{
	// [BattleTurnEvent(id)]: a turn event that BattleTurnEventCreator adds to BattleTurnEventManager under this id
	// (a TurnEventFlowState).
	[AttributeUsage(AttributeTargets.Class)]
	public class BattleTurnEventAttribute : Attribute
	{
		public int ID;

		public BattleTurnEventAttribute(int id)
		{
			ID = id;
		}
	}
}
