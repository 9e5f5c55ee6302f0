using GalriVo.ComponentSys;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// The record of one window made from UIdata: its EID and the id (WID) of the UIdata window it was made from.
	/// </summary>
	public class UIEntity : Entity
	{
		private readonly uint m_WID;

		public UIEntity(uint wid)
		{
			m_WID = wid;
		}

		public uint WID
		{
			get { return m_WID; }
		}
	}
}
