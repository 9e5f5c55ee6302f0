using System;
using System.Security.Cryptography;
using System.Text;

// The cipher of the save logs, receipts and service requests: DES in CBC mode with PKCS7 padding over UTF-8 text,
// with the 8-byte keys and IVs the callers hold.
public static class EncryptUtil
{
	public static byte[] encrypt(string text, byte[] key, byte[] iv)
	{
		byte[] plain = Encoding.UTF8.GetBytes(text);
		using (TripleDES des = TripleDES.Create())
		using (ICryptoTransform transform = des.CreateEncryptor(DesKey(key), iv))
		{
			return transform.TransformFinalBlock(plain, 0, plain.Length);
		}
	}

	public static string decrypt(byte[] data, byte[] key, byte[] iv)
	{
		using (TripleDES des = TripleDES.Create())
		using (ICryptoTransform transform = des.CreateDecryptor(DesKey(key), iv))
		{
			return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
		}
	}

	public static byte[] generateIV()
	{
		byte[] iv = new byte[8];
		RandomNumberGenerator.Fill(iv);
		return iv;
	}

	// Triple DES with the same 8-byte key three times is single DES; it is used because .NET's DES refuses
	// "weak" keys such as the all-zero placeholder keys the game ships with.
	private static byte[] DesKey(byte[] key)
	{
		byte[] tripleKey = new byte[24];
		for (int i = 0; i < 3; ++i)
		{
			Array.Copy(key, 0, tripleKey, i * 8, 8);
		}
		return tripleKey;
	}
}
