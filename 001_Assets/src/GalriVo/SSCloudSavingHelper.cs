using System;

namespace GalriVo
{
	// Before a save goes to the cloud the client must be at the latest content patch (a save from newer content
	// would not load on older). The patch check of the start (ContentPatchProxy) tells: when it went through, no
	// patch is needed; when the patch server could not be reached, the check fails.
	public static class SSCloudSavingHelper
	{
		public static event Action<bool> CheckPatchSucceeded;
		public static event Action<string> CheckPatchFailed;

		public static void CheckPatchVersion()
		{
			if (ContentPatchProxy.instance.isCurrentPatchSuccess())
			{
				Action<bool> succeeded = CheckPatchSucceeded;
				if (succeeded != null)
				{
					succeeded(false);
				}
			}
			else
			{
				Action<string> failed = CheckPatchFailed;
				if (failed != null)
				{
					failed("patch server not reached");
				}
			}
		}
	}
}
