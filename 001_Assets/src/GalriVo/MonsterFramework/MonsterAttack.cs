using GalriVo.ComponentSys;

namespace GalriVo.MonsterFramework
{
	/// <summary>
	/// The damage of a monster's attack on the team ("attackvalue" of the level's enemy).
	/// </summary>
	public class MonsterAttack : Entity
	{
		public int damage;

		public MonsterAttack(uint eid)
		{
			EID = eid;
		}

		public override void AssignData(object obj, params string[] parameters)
		{
			damage = (int)float.Parse(parameters[0]);
		}
	}
}
