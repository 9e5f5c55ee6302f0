namespace GalriVo.Utility.Text
{
	/// <summary>
	/// Random strings of letters and digits, drawn from UnityEngine.Random.
	/// </summary>
	public static class Rand
	{
		private const string Characters = "abcdefghijklmnopqrstuvwxyz0123456789";

		public static string StringLen(int length)
		{
			char[] chars = new char[length];
			for (int i = 0; i < length; ++i)
			{
				chars[i] = Characters[UnityEngine.Random.Range(0, Characters.Length)];
			}
			return new string(chars);
		}
	}
}
