using GalriVo.ComponentSys;

namespace GalriVo.MonsterFramework
{
	/// <summary>
	/// The defence of a monster ("defend" of the level's enemy), taken off the damage it suffers.
	/// </summary>
	public class MonsterDefend : Entity
	{
		public float defend;

		public MonsterDefend(uint eid)
		{
			EID = eid;
		}

		public override void AssignData(object obj, params string[] parameters)
		{
			defend = float.Parse(parameters[0]);
		}
	}
}
