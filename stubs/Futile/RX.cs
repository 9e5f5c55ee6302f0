// Stand-in for Futile's RX utilities: RXRandom.ShuffleList (on UnityEngine.Random, so it follows its seed) and
// RXRectExtensions.CheckIntersect.
using System.Collections.Generic;
using UnityEngine;

public static class RXRandom
{
	// Fisher-Yates, in place.
	public static void ShuffleList<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T swap = list[i];
			list[i] = list[j];
			list[j] = swap;
		}
	}
}

public static class RXRectExtensions
{
	// True when the two rects overlap by more than an edge.
	public static bool CheckIntersect(this Rect rect, Rect otherRect)
	{
		return rect.xMax > otherRect.xMin && rect.xMin < otherRect.xMax && rect.yMax > otherRect.yMin && rect.yMin < otherRect.yMax;
	}
}
