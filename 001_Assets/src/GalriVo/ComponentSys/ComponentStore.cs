using System;
using System.Collections.Generic;
using GalriVo.Utility.Tools;

namespace GalriVo.ComponentSys
{
	/// <summary>
	/// The components of a level's units, each kept by type under the unit's EID (DWMonsterManager, DWCharacterManager).
	/// </summary>
	public class ComponentStore<T> : Singleton<T> where T : class, new()
	{
		private readonly Dictionary<Type, Dictionary<uint, Entity>> m_Components = new Dictionary<Type, Dictionary<uint, Entity>>();

		public TEntity GetEnitybyEID<TEntity>(uint eid) where TEntity : Entity
		{
			Dictionary<uint, Entity> components;
			Entity entity;
			if (m_Components.TryGetValue(typeof(TEntity), out components) && components.TryGetValue(eid, out entity))
			{
				return (TEntity)entity;
			}
			return null;
		}

		protected void AddComponent(Entity entity)
		{
			Dictionary<uint, Entity> components;
			if (!m_Components.TryGetValue(entity.GetType(), out components))
			{
				components = new Dictionary<uint, Entity>();
				m_Components.Add(entity.GetType(), components);
			}
			components[entity.EID] = entity;
		}

		// The EIDs of the units that have a component of that type.
		protected IEnumerable<uint> GetAllEID<TEntity>() where TEntity : Entity
		{
			Dictionary<uint, Entity> components;
			if (!m_Components.TryGetValue(typeof(TEntity), out components))
			{
				return new List<uint>();
			}
			return new List<uint>(components.Keys);
		}

		// One unit's components go.
		protected void RemoveComponents(uint eid)
		{
			foreach (Dictionary<uint, Entity> components in m_Components.Values)
			{
				Entity entity;
				if (components.TryGetValue(eid, out entity))
				{
					entity.ReleaseData();
					components.Remove(eid);
				}
			}
		}

		// Every unit's components go.
		public override void Release()
		{
			foreach (Dictionary<uint, Entity> components in m_Components.Values)
			{
				foreach (Entity entity in components.Values)
				{
					entity.ReleaseData();
				}
			}
			m_Components.Clear();
			base.Release();
		}
	}
}
