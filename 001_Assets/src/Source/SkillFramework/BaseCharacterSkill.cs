/*
 * Base for character skills: GetEID parses a skill parameter as an entity id, with -1 meaning the
 * first character object's EID.
 */
using GalriVo.CharacterFramework;

namespace GalriVo.SkillFrameWork
{
	public class BaseCharacterSkill<T>: Skill<T> where T: class
	{
		public const int DefaultEID = -1;

		public BaseCharacterSkill()
		{

		}

		protected uint GetEID(string parameter)
		{
			int eid = int.Parse(parameter);
			if (eid == DefaultEID)
			{
				return DWCharacterManager.Instance.characterObjects[0].EID;
			}
			
			return (uint)eid;
		}
	}
}
