using GalriVo.ComponentSys;

namespace GalriVo.CharacterFramework
{
	/// <summary>
	/// The portrait of a member of the team (its unit's or suit's icon), shown by its CharacterObject.
	/// </summary>
	public class CharacterImage : Entity
	{
		public string imagename;

		public CharacterImage(uint eid)
		{
			EID = eid;
		}

		public override void AssignData(object obj, params string[] parameters)
		{
			imagename = parameters[0];
			CharacterObject characterObject = obj as CharacterObject;
			if (characterObject != null)
			{
				characterObject.LoadImage(imagename);
			}
		}
	}
}
