using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class SSToolkit
{
	public static void OpenURL(string url)
	{
		Application.OpenURL(url);
	}

	// A short fixed digest of the text (lower-case hex MD5): a key for messages, a shown form of a player id.
	public static string Hash(string text)
	{
		byte[] digest = MD5.HashData(Encoding.UTF8.GetBytes(text));
		return Convert.ToHexString(digest).ToLowerInvariant();
	}
}
