/*
 * Static logging and assertion helpers. Log, LogWarning, LogWarningException and Assert only
 * return true. LogAlways and LogError write through UnityEngine.Debug and cut messages longer than
 * MaxNumCharacters.
 */
using System;
using System.Collections.Generic;
using GalriVo.Utility.Tools;
using GalriVo.Utility;

namespace GalriVo.Utility
{
	public static class DebugUtils {
		// The platforms we're going to support dealing with a character count
		public static readonly int MaxNumCharacters = 4096;

		/// <summary>
		/// Compares with the default equality comparer for T, which uses the type's Equals override
		/// when one exists. On a mismatch it logs an error and returns false.
		/// </summary>
		public static bool AssertEquals<T>(T a, T b)
		{
			var equals = EqualityComparer<T>.Default.Equals(a, b);
			if (!equals)
			{
				UnityEngine.Debug.LogError("[ASSERT] Equals FAILED! Type: " + typeof(T) + ", A:" + a + ", B:" + b);
			}
			return equals;
		}

		public static bool AssertNotEquals<T>(T a, T b)
		{
			var notEquals = !EqualityComparer<T>.Default.Equals(a, b);
			if (!notEquals)
			{
				UnityEngine.Debug.LogError("[ASSERT] Not-Equals FAILED! Type: " + typeof(T) + ", A:" + a + ", B:" + b);
			}
			return notEquals;
		}

		public static bool Assert(bool condition, string str)
		{
			return true;
		}
		
		public static bool Log(string s)
		{
			return true;
		}

		public static bool LogAlways(string s)
		{
			// A 5000-character string is cut to its first 4096 characters followed by the
			// truncation marker.
			UnityEngine.Debug.Log(s.Length > MaxNumCharacters ? s.Substring(0, MaxNumCharacters) + "... [truncated] ..." : s);
			return true;
		}
		
		public static bool LogWarning(string s)
		{
			return true;
		}
		
		public static bool LogWarningException(Exception e)
		{
			return true;
		}
		
		public static bool LogError(string s)
		{
			UnityEngine.Debug.LogError(s.Length > MaxNumCharacters ? s.Substring(0, MaxNumCharacters) + "... [truncated] ..." : s);
			return true;
		}

		public static bool LogException(Exception e)
		{
			UnityEngine.Debug.LogException(e);
			return true;
		}
	}
}
