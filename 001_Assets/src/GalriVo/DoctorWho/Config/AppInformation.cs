namespace GalriVo.DoctorWho.Config
{
	public static class AppInformation
	{
#if UNITY_IOS
		public const string ClientPlatform = "ios";
#else
		public const string ClientPlatform = "android";
#endif

		// The address of the game's service server (promotion codes, logs, save upload, receipt checks); a setting.
		public static string SERVICE_SERVER_IP = "http://localhost/service";

		// The game's licence key for Google Play billing (IAPBindingsAndroid.init); a placeholder.
		public const string GOOGLE_PLAY_PUBLIC_KEY = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	}
}
