using System;

namespace GalriVo.GameStateFramework
{
	// Marks a level state and gives the id LSFiniteStatMachine registers it under.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class LSGameStateAttribute : Attribute
	{
		public int ID;

		public LSGameStateAttribute(int id)
		{
			ID = id;
		}
	}
}
