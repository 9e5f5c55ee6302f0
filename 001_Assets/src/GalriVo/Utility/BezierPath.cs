using UnityEngine;

namespace GalriVo.Utility
{
	// A Bezier curve through its control points (start, controls..., end).
	public class BezierPath
	{
		private Vector3[] m_Points;

		public BezierPath(params Vector3[] points)
		{
			m_Points = points;
		}

		// The point at t (0 = start, 1 = end; t is held within them), by de Casteljau's construction.
		public Vector3 SampleBezierPoint(float t)
		{
			t = Mathf.Clamp(t, 0f, 1f);
			Vector3[] work = (Vector3[])m_Points.Clone();
			for (int n = work.Length - 1; n > 0; --n)
			{
				for (int i = 0; i < n; ++i)
				{
					work[i] = work[i] + (work[i + 1] - work[i]) * t;
				}
			}
			return work[0];
		}
	}
}
