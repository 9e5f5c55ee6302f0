using GalriVo.ComponentSys;

namespace GalriVo.CharacterFramework
{
	/// <summary>
	/// What a member of the team adds to the team's HP.
	/// </summary>
	public class CharacterHp : Entity
	{
		public uint hp;

		public CharacterHp(uint eid)
		{
			EID = eid;
		}

		public override void AssignData(object obj, params string[] parameters)
		{
			hp = uint.Parse(parameters[0]);
		}
	}
}
