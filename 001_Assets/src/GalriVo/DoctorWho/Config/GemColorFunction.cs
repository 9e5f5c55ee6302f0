namespace GalriVo.DoctorWho.Config
{
	// Image names by gem colour (a unit's attribute): prefix + colour name + suffix, e.g. "portraitgem1_blue_s".
	public static class GemColorFunction
	{
		private static readonly string[] ColorNames = { "unknown", "orange", "blue", "yellow", "green", "black", "pink" };

		public static string CheckAttribute(int attribute, string prefix, string suffix = "")
		{
			string colorName = attribute >= 0 && attribute < ColorNames.Length ? ColorNames[attribute] : ColorNames[0];
			return prefix + colorName + suffix;
		}
	}
}
