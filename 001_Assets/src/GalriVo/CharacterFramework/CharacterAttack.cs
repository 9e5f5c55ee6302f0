using GalriVo.ComponentSys;

namespace GalriVo.CharacterFramework
{
	/// <summary>
	/// The attack of a member of the team: what one match of its colour is worth before gems, combos and colours.
	/// </summary>
	public class CharacterAttack : Entity
	{
		public uint _attackDamage;

		public CharacterAttack(uint eid)
		{
			EID = eid;
		}

		public override void AssignData(object obj, params string[] parameters)
		{
			_attackDamage = uint.Parse(parameters[0]);
		}
	}
}
