namespace GalriVo.Utility
{
	// The maker's wrapper of PlayHaven (Upsight) content placements: a placement asks the ad service for the content
	// it shows (a reminder, a reward), which the service then shows over the game.
	public static class SSPHRewardManager
	{
		public static void RequestPlacement(string placement)
		{
			Upsight.sendContentRequest(placement);
		}
	}
}
