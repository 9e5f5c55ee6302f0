using System;
using System.Collections.Generic;
using GalriVo.ComponentSys;
using GalriVo.Utility.Tools;

namespace GalriVo.CharacterFramework
{
	/// <summary>
	/// The team of the level (doctor first, then the companions): their components, each kept by type under the
	/// member's EID, and their portraits (characterObjects, in team order).
	/// </summary>
	public class DWCharacterManager : Singleton<DWCharacterManager>
	{
		private readonly Dictionary<Type, Dictionary<uint, Entity>> m_Components = new Dictionary<Type, Dictionary<uint, Entity>>();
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

		public T GetEnitybyEID<T>(uint eid) where T : Entity
		{
			Dictionary<uint, Entity> components;
			Entity entity;
			if (m_Components.TryGetValue(typeof(T), out components) && components.TryGetValue(eid, out entity))
			{
				return (T)entity;
			}
			return null;
		}

		public CharacterObject GetCharacterObjByEID(uint eid)
		{
			return m_CharacterObjects.Find(characterObject => characterObject.EID == eid);
		}


		public IEnumerable<uint> GetAllEID()
		{
			Dictionary<uint, Entity> characters;
			if (!m_Components.TryGetValue(typeof(Character), out characters))
			{
				return new List<uint>();
			}
			return new List<uint>(characters.Keys);
		}

		// The level is over: the team's portraits and components go.
		public override void Release()
		{
			foreach (CharacterObject characterObject in m_CharacterObjects.ToArray())
			{
				characterObject.Release();
			}
			foreach (Dictionary<uint, Entity> components in m_Components.Values)
			{
				foreach (Entity entity in components.Values)
				{
					entity.ReleaseData();
				}
			}
			m_Components.Clear();
			m_CharacterObjects.Clear();
			base.Release();
		}

		private void AddComponent(Entity entity)
		{
			Dictionary<uint, Entity> components;
			if (!m_Components.TryGetValue(entity.GetType(), out components))
			{
				components = new Dictionary<uint, Entity>();
				m_Components.Add(entity.GetType(), components);
			}
			components[entity.EID] = entity;
		}
	}
}
