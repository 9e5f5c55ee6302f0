using System.Collections.Generic;

namespace GalriVo.UIFramework
{
	/// <summary>
	/// A window that is a container (UIdata classType "wnds"): its child windows (by EID), its text label, and the
	/// sprites the dialog stories put in it, ordered by depth.
	/// </summary>
	public class Wnds : BaseWnd
	{
		private readonly List<uint> m_ChildEIDs = new List<uint>();

		public List<uint> childEIDs
		{
			get { return m_ChildEIDs; }
		}

		public FLabel text { get; set; }

		// The label becomes the window's text, in place of the one it had.
		public void AddText(FLabel label)
		{
			if (text != null)
			{
				text.RemoveFromContainer();
			}

			text = label;
			Container.AddChild(label);
		}

		public void AddSprite(FSprite sprite, ZOrderIndex zOrder)
		{
			sprite.sortZ = (float)zOrder;
			Container.AddChild(sprite);
		}

		private FContainer Container
		{
			get { return (FContainer)node; }
		}
	}
}
