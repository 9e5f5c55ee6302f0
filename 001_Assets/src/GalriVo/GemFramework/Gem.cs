using System;

namespace GalriVo.GemFramework
{
	// The gem entity: one per gem on the board (and one for the picked-gem sprite).
	public class Gem : GalriVo.ComponentSys.Entity
	{
		[Flags]
		public enum Flags
		{
			None = 0,
			MarkedForDelete = 1,
		}

		public Flags gemFlags = Flags.None;

		public Gem(uint eid)
		{
			EID = eid;
		}
	}
}
