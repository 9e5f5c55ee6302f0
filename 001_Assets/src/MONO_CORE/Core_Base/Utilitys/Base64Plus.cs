/*
 * Converts strings to and from Base64 text, either directly over their ASCII bytes or over the
 * bytes EncryptUtil produces with a caller-supplied key and IV.
 */
using System;
using System.Text;

public class Base64Plus
{
	public Base64Plus()
	{
	}

	/// <summary>
	/// ASCII encoding turns any non-ASCII character into '?', so only ASCII text round-trips.
	/// </summary>
	public static string ToBase64(string s)
	{
		string result =  System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(s));
		return result;
	}
	
	public static string FromBase64(string s)
	{
		string result = System.Text.Encoding.ASCII.GetString(System.Convert.FromBase64String(s));
		return result;
	}

	public static string ToBase64Encrypted(string s, byte [] key, byte [] iv)
	{
		string result =  System.Convert.ToBase64String(EncryptUtil.encrypt(s, key, iv));
		return result;
	}

	/// <summary>
	/// Expects text produced by ToBase64Encrypted with the same key and iv.
	/// </summary>
	public static string FromBase64Encrypted(string s, byte [] key, byte [] iv)
	{
		string result = EncryptUtil.decrypt(System.Convert.FromBase64String(s), key, iv);
		return result;
	}
}
