using UnityEngine;

namespace GalriVo.Utility
{
	public static class PointMathUtils
	{
		// Whether b lies within variance of a on both axes.
		public static bool ccpFuzzyEqual(Vector2 a, Vector2 b, float variance)
		{
			return a.x - variance <= b.x && b.x <= a.x + variance
				&& a.y - variance <= b.y && b.y <= a.y + variance;
		}
	}
}
