namespace GalriVo.Utility
{
	// The version of this build; level packs name the first build they come with (LevelPack_Data.bundle_version).
	public static class CurrentBundleVersion
	{
		public const string Version = "1.0.0";

		public const string VersionInfo = "release";
	}
}
