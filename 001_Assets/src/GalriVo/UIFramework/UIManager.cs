using System.Collections.Generic;
using GalriVo.ComponentSys;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// Keeps the entities of the windows made from UIdata, each under a new EID.
	/// </summary>
	public class UIManager
	{
		private readonly Dictionary<uint, UIEntity> m_UIEntitys = new Dictionary<uint, UIEntity>();

		protected Dictionary<uint, UIEntity> UIEntitys
		{
			get { return m_UIEntitys; }
		}

		public UIEntity CreateUI(uint WID)
		{
			UIEntity entity = new UIEntity(WID);
			entity.EID = EIDManager.Create();
			m_UIEntitys.Add(entity.EID, entity);
			return entity;
		}

		public void DestroyUI(uint EID)
		{
			UIEntity entity;
			if (m_UIEntitys.TryGetValue(EID, out entity))
			{
				entity.ReleaseData();
				m_UIEntitys.Remove(EID);
			}
		}

		// A copy: callers destroy entities while they go through it.
		public List<uint> GetAllEID()
		{
			return new List<uint>(m_UIEntitys.Keys);
		}
	}
}
