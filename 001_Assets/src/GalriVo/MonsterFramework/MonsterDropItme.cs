using GalriVo.ComponentSys;

namespace GalriVo.MonsterFramework
{
	/// <summary>
	/// What a monster drops when it dies ("dropItem" of the level's enemy): a drop card id, -1 for nothing.
	/// </summary>
	public class MonsterDropItme : Entity
	{
		public int id = -1;

		public MonsterDropItme(uint eid)
		{
			EID = eid;
		}

		public override void AssignData(object obj, params string[] parameters)
		{
			id = int.Parse(parameters[0]);
		}
	}
}
