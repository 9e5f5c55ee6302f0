using GalriVo.ComponentSys;

namespace GalriVo.CharacterFramework
{
	/// <summary>
	/// The core component of a member of the team (a doctor or a companion): the Unit content it is.
	/// </summary>
	public class Character : Entity
	{
		public uint id;

		public Character(uint eid)
		{
			EID = eid;
		}

		public override void AssignData(object obj, params int[] parameters)
		{
			id = (uint)parameters[0];
		}
	}
}
