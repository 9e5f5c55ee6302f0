using System.Text;

namespace GalriVo.Utility.Text
{
	/// <summary>
	/// Breaks a text into lines of at most maxChars characters, between words where it can; the text's own line
	/// breaks are kept, and a word longer than a line is cut. Every line ends with a line break, the last one too
	/// (callers such as BagDoctorInfoView take the text line by line up to each break).
	/// </summary>
	public static class WordWrap
	{
		public static string Wrap(string text, int maxChars)
		{
			if (string.IsNullOrEmpty(text) || maxChars <= 0)
			{
				return text;
			}

			StringBuilder result = new StringBuilder(text.Length + 8);
			string lines = text.Replace("\r\n", "\n");
			if (lines.EndsWith("\n"))
			{
				lines = lines.Substring(0, lines.Length - 1);
			}
			string[] paragraphs = lines.Split('\n');
			for (int i = 0; i < paragraphs.Length; ++i)
			{
				int lineLength = 0;
				foreach (string word in paragraphs[i].Split(' '))
				{
					if (word.Length == 0)
					{
						continue;
					}

					if (lineLength > 0 && lineLength + 1 + word.Length > maxChars)
					{
						result.Append('\n');
						lineLength = 0;
					}
					else if (lineLength > 0)
					{
						result.Append(' ');
						++lineLength;
					}

					string rest = word;
					while (lineLength + rest.Length > maxChars)
					{
						int cut = maxChars - lineLength;
						result.Append(rest, 0, cut).Append('\n');
						rest = rest.Substring(cut);
						lineLength = 0;
					}
					result.Append(rest);
					lineLength += rest.Length;
				}
				result.Append('\n');
			}
			return result.ToString();
		}
	}
}
