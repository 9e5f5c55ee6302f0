using System.Collections.Generic;
using GalriVo.ComponentSys;
using GalriVo.Utility.Tools;

namespace GalriVo.CharacterFramework
{
	/// <summary>
	/// The team of the level (doctor first, then the companions): their components, each kept by type under the
	/// member's EID, and their portraits (characterObjects, in team order).
	/// </summary>
	public class DWCharacterManager : ComponentStore<DWCharacterManager>
	{
		private readonly List<CharacterObject> m_CharacterObjects = new List<CharacterObject>();

		public List<CharacterObject> characterObjects
		{
			get { return m_CharacterObjects; }
		}

		// A new member of the team with all its components (empty until assigned).
		public Character CreateComponent()
		{
			uint eid = EIDManager.Create();
			Character character = new Character(eid);
			AddComponent(character);
			AddComponent(new CharacterAbility(eid));
			AddComponent(new CharacterAttribute(eid));
			AddComponent(new CharacterType(eid));
			AddComponent(new CharacterImage(eid));
			AddComponent(new CharacterAttack(eid));
			AddComponent(new CharacterHeal(eid));
			AddComponent(new CharacterHp(eid));
			return character;
		}

		public CharacterObject GetCharacterObjByEID(uint eid)
		{
			return m_CharacterObjects.Find(characterObject => characterObject.EID == eid);
		}


		public IEnumerable<uint> GetAllEID()
		{
			return GetAllEID<Character>();
		}

		// The level is over: the team's portraits and components go.
		public override void Release()
		{
			foreach (CharacterObject characterObject in m_CharacterObjects.ToArray())
			{
				characterObject.Release();
			}
			m_CharacterObjects.Clear();
			base.Release();
		}
	}
}
