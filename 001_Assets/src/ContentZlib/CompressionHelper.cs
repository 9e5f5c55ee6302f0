using System.IO;
using System.IO.Compression;

namespace ContentZlib
{
	public static class CompressionHelper
	{
		// Inflates zlib data; data that is not zlib throws InvalidDataException.
		public static byte[] DeCompress(byte[] data)
		{
			using (MemoryStream input = new MemoryStream(data))
			using (ZLibStream zlib = new ZLibStream(input, CompressionMode.Decompress))
			using (MemoryStream output = new MemoryStream())
			{
				zlib.CopyTo(output);
				return output.ToArray();
			}
		}
	}
}
