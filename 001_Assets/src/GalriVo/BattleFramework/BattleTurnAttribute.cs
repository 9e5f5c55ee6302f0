using System;

namespace GalriVo.BattleFramework
{
	// [BattleTurn(id)]: a BattleTurn that BattleSys creates and keeps under this id (BattleSys.BATTLESYSTYPE).
	[AttributeUsage(AttributeTargets.Class)]
	public class BattleTurnAttribute : Attribute
	{
		public int ID;

		public BattleTurnAttribute(int id)
		{
			ID = id;
		}
	}
}
