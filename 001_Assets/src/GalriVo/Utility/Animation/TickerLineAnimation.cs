using System.Collections.Generic;
using UnityEngine;
using GalriVo.UIFramework;

namespace GalriVo.Utility.Animation
{
	/// <summary>
	/// A menu title run as a ticker: its text lines move left a little on each Play (the menu calls it every
	/// frame) and, once out past the left end of the given width, come back in from the right end.
	/// The width is centred on the container. Destroy puts the lines back where they were.
	/// </summary>
	public class TickerLineAnimation : IAnimation
	{
		private const float Speed = 60f;

		private readonly List<UIObject> m_Lines = new List<UIObject>();
		private readonly List<float> m_StartX = new List<float>();
		private readonly float m_Width;

		public TickerLineAnimation(UIObject container, UIFrame owner, string name, float width)
		{
			m_Width = width;
			foreach (UIObject child in container.ChildrenList.Values)
			{
				if (child is UIText)
				{
					m_Lines.Add(child);
					m_StartX.Add(child.x);
				}
			}
			if (m_Lines.Count == 0)
			{
				DebugUtils.LogWarning(name + ": no text line to tick in " + container.Name + " of " + owner.GetType().Name);
			}
		}

		public void Play()
		{
			float step = Speed * Time.deltaTime;
			foreach (UIObject line in m_Lines)
			{
				float lineWidth = line.Bound.width;
				line.x -= step;
				if (line.x < -(m_Width + lineWidth) / 2f)
				{
					line.x += m_Width + lineWidth;
				}
			}
		}

		public void Destroy()
		{
			for (int i = 0; i < m_Lines.Count; i++)
			{
				m_Lines[i].x = m_StartX[i];
			}
			m_Lines.Clear();
			m_StartX.Clear();
		}
	}
}
