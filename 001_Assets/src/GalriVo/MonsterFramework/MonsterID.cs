using GalriVo.ComponentSys;

namespace GalriVo.MonsterFramework
{
	/// <summary>
	/// The id of the level's enemy a monster is ("enemyid"), as the dialog stories name monsters.
	/// </summary>
	public class MonsterID : Entity
	{
		public uint id;

		public MonsterID(uint eid)
		{
			EID = eid;
		}

		public override void AssignData(object obj, params string[] parameters)
		{
			id = uint.Parse(parameters[0]);
		}
	}
}
