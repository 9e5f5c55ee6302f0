using GalriVo.ComponentSys;

namespace GalriVo.CharacterFramework
{
	/// <summary>
	/// What a member of the team adds to the team's heal (a match of heal gems).
	/// </summary>
	public class CharacterHeal : Entity
	{
		public uint HealPoints;

		public CharacterHeal(uint eid)
		{
			EID = eid;
		}

		public override void AssignData(object obj, params string[] parameters)
		{
			HealPoints = uint.Parse(parameters[0]);
		}
	}
}
