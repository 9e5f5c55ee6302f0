using GalriVo.ComponentSys;

namespace GalriVo.CharacterFramework
{
	/// <summary>
	/// The unit type of a member of the team: 1 doctor, 2 companion.
	/// </summary>
	public class CharacterType : Entity
	{
		public const int Doctor = 1;
		public const int Companion = 2;

		public int type;

		public CharacterType(uint eid)
		{
			EID = eid;
		}

		public override void AssignData(object obj, params string[] parameters)
		{
			type = int.Parse(parameters[0]);
		}
	}
}
