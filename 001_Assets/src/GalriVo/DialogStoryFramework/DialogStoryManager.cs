using System;
using System.Collections.Generic;
using GalriVo.ComponentSys;
using GalriVo.Utility.Tools;

namespace GalriVo.DialogStoryFramework
{
	// The components of the dialog stories built: each story is an entity id with one component of each class.
	public class DialogStoryManager : Singleton<DialogStoryManager>
	{
		Dictionary<uint, Dictionary<Type, Entity>> m_Stories = new Dictionary<uint, Dictionary<Type, Entity>>();

		public void AddComponent(uint EID, Entity component)
		{
			Dictionary<Type, Entity> components;
			if (!m_Stories.TryGetValue(EID, out components))
			{
				components = new Dictionary<Type, Entity>();
				m_Stories.Add(EID, components);
			}
			components[component.GetType()] = component;
		}

		// The story's component of class T; null if the story or the component doesn't exist.
		public T GetEnitybyEID<T>(uint EID) where T : Entity
		{
			Dictionary<Type, Entity> components;
			Entity component;
			if (m_Stories.TryGetValue(EID, out components) && components.TryGetValue(typeof(T), out component))
			{
				return (T)component;
			}
			return null;
		}

		public void DestroyDialogStory(uint EID)
		{
			Dictionary<Type, Entity> components;
			if (!m_Stories.TryGetValue(EID, out components))
			{
				return;
			}
			foreach (Entity component in components.Values)
			{
				component.ReleaseData();
			}
			m_Stories.Remove(EID);
		}

		public override void Release()
		{
			foreach (uint EID in new List<uint>(m_Stories.Keys))
			{
				DestroyDialogStory(EID);
			}
			base.Release();
		}
	}
}
