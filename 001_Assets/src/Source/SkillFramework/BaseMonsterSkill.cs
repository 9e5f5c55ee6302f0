/*
 * Base for monster skills: GetEID parses a skill parameter as an entity id, with -1 meaning the
 * first monster object's EID.
 */
using GalriVo.MonsterFramework;

namespace GalriVo.SkillFrameWork
{
	public class BaseMonsterSkill<T>:Skill<T> where T: class
	{
		public const int DefaultEID = -1;

		public BaseMonsterSkill()
		{
			
		}
		
		protected uint GetEID(string parameter)
		{
			int eid = int.Parse(parameter);
			if (eid == DefaultEID)
			{
				return DWMonsterManager.Instance.monsterObjects[0].EID;
			}
			
			return (uint)eid;
		}
	}
}
