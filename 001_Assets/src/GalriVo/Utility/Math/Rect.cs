/*
 * An immutable rectangle over UnityEngine.Rect: only the constructor sets its four values, and
 * each getter and hit test reads the wrapped value.
 */
using UnityEngine;

namespace GalriVo.Utility.Math
{
	// The game's own rectangle (windows' bounds, the gem board's touch area), wrapping Unity's.
	public struct Rect
	{
		private UnityEngine.Rect m_Rect;

		public Rect(float x, float y, float width, float height)
		{
			m_Rect = new UnityEngine.Rect(x, y, width, height);
		}

		public float x
		{
			get { return m_Rect.x; }
		}

		public float y
		{
			get { return m_Rect.y; }
		}

		public float width
		{
			get { return m_Rect.width; }
		}

		public float height
		{
			get { return m_Rect.height; }
		}

		public UnityEngine.Rect UnityRect
		{
			get { return m_Rect; }
		}

		/// <summary>
		/// The minimum edges count as inside and the maximum edges do not, as in Unity's own test.
		/// </summary>
		public bool Contains(Vector2 point)
		{
			return m_Rect.Contains(point);
		}

		public bool Contains(FTouch touch)
		{
			return m_Rect.Contains(touch.position);
		}
	}
}
