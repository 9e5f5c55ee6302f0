/*
 * Parses strings of space-separated floats into Unity vectors, colours and rects. Each overload
 * asks ParseFloats for its exact count, and on any failure it returns false with an all-zero
 * result.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace GalriVo.Utility.Tools
{
	// Reads the layouts' attribute values: numbers separated by spaces, as the UI objects write them
	// ("x y", "x y z w", "r g b a", "x y width height").
	public static class XMLNodeUtility
	{
		public static bool GetAttributeValue(string value, out Vector2 result)
		{
			float[] v;
			bool ok = ParseFloats(value, 2, out v);
			result = ok ? new Vector2(v[0], v[1]) : Vector2.zero;
			return ok;
		}

		public static bool GetAttributeValue(string value, out Vector4 result)
		{
			float[] v;
			bool ok = ParseFloats(value, 4, out v);
			result = ok ? new Vector4(v[0], v[1], v[2], v[3]) : new Vector4(0f, 0f, 0f, 0f);
			return ok;
		}

		public static bool GetAttributeValue(string value, out Color result)
		{
			float[] v;
			bool ok = ParseFloats(value, 4, out v);
			result = ok ? new Color(v[0], v[1], v[2], v[3]) : new Color(0f, 0f, 0f, 0f);
			return ok;
		}

		public static bool GetAttributeValue(string value, out UnityEngine.Rect result)
		{
			float[] v;
			bool ok = ParseFloats(value, 4, out v);
			result = ok ? new UnityEngine.Rect(v[0], v[1], v[2], v[3]) : new UnityEngine.Rect(0f, 0f, 0f, 0f);
			return ok;
		}

		private static bool ParseFloats(string value, int count, out float[] values)
		{
			values = null;
			if (value == null)
			{
				return false;
			}
			// A run of spaces counts as a single separator, so "1  2" gives two parts. A tab is
			// not a separator, so "1\t2" stays one part and fails the count check.
			string[] parts = value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != count)
			{
				// The count must match exactly: "1 2 3" fails for a Vector2 rather than dropping
				// the extra number.
				return false;
			}
			values = new float[count];
			for (int i = 0; i < count; ++i)
			{
				// The invariant culture keeps '.' as the decimal point whatever the device's
				// locale.
				if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
				{
					return false;
				}
			}
			return true;
		}
	}
}
