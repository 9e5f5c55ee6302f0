/*
 * Times spans of code by tag in one shared static dictionary of Stopwatches; Start restarts the
 * tag's watch, End stops it and logs milliseconds.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace GalriVo.Utility
{
	// Named stopwatches: Start(tag) ... End(tag) logs the time taken in between.
	public static class SeedWatchTime
	{
		private static Dictionary<string, Stopwatch> m_Watches = new Dictionary<string, Stopwatch>();

		public static void Start(string tag)
		{
			Stopwatch watch;
			if (!m_Watches.TryGetValue(tag, out watch))
			{
				watch = new Stopwatch();
				m_Watches.Add(tag, watch);
			}
			watch.Restart();
		}

		public static void End(string tag)
		{
			Stopwatch watch;
			// An unknown tag logs nothing; ending twice logs the same stopped time again.
			if (m_Watches.TryGetValue(tag, out watch))
			{
				watch.Stop();
				DebugUtils.Log(string.Format("SeedWatchTime [{0}] {1:F3} ms", tag, watch.Elapsed.TotalMilliseconds));
			}
		}

		public static void Release()
		{
			m_Watches.Clear();
		}
	}
}
