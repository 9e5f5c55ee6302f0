using GalriVo.ComponentSys;

namespace GalriVo.MonsterFramework
{
	/// <summary>
	/// The hp of a monster ("hp" of the level's enemy): it starts full.
	/// </summary>
	public class MonsterHealth : Entity
	{
		public int Hp;
		public int MaxHp;

		public MonsterHealth(uint eid)
		{
			EID = eid;
		}

		public override void AssignData(object obj, params string[] parameters)
		{
			MaxHp = (int)float.Parse(parameters[0]);
			Hp = MaxHp;
		}
	}
}
