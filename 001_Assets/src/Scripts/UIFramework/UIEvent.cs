/*
 * Base UI event; every event starts out marked as broadcast.
 */
namespace GalriVo.UIFramework
{
	public class UIEvent
	{
		public UIEvent()
		{
			IsBroadCast = true;
		}
		protected string m_Name = "baseEvent";

		virtual public string Name { get { return "baseEvent"; } }
		public bool IsBroadCast { get; set; }
	}

}
