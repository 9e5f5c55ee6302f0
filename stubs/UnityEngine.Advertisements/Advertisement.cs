// Stand-in for Unity Ads (UnityEngine.Advertisements): no advertisement is ever ready; Show reports Failed.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished,
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool IsReady()
		{
			return false;
		}

		public static void Show(string zoneId, ShowOptions options)
		{
			if (options != null && options.resultCallback != null)
				options.resultCallback(ShowResult.Failed);
		}
	}
}
