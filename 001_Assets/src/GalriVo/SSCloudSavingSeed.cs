namespace GalriVo
{
	// The maker's own cloud ("Seed cloud") on the service server, where the save is merged with the player's others.
	public static class SSCloudSavingSeed
	{
		// Uploads the save as it stands in PlayerPrefs (LogData builds and sends it).
		public static void MergeToSeedCloud()
		{
			LogData.SendSaveGame();
		}
	}
}
