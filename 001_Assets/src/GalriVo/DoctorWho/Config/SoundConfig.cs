namespace GalriVo.DoctorWho.Config
{
	// The Sound content ids the game plays (SeedSoundManager.PlaySound); LoadingScene loads each of them.
	public static class SoundConfig
	{
		private static readonly string[] ALL_SOUNDS =
		{
			"2", "14", "15", "16", "17", "19", "20", "21", "22", "28", "29", "30", "32", "33", "34", "35",
			"42", "43", "50", "51", "52", "53", "54", "55", "56", "58", "59", "60", "62", "63", "73", "78",
			"79", "80"
		};

		public static string[] GetAllSounds()
		{
			return ALL_SOUNDS;
		}
	}
}
