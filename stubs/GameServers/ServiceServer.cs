// Stand-in for the game's service server: the players' sign-in (/Login), promotion codes (/Claim), the purchase
// receipt check (/AndroidVerify), the logs and the save upload (accepted). Requests carry d1 (the IV) and d2 (DES-CBC
// of a JSON text), as the game sends them; replies are the server's plain JSON {"error": ""} form, a sign-in's account
// and a claim's rewards sent back the same way. Like a server, it keeps what was claimed across starts of the app
// (for the life of the process); an account's secret key is derived from its id, so accounts need no keeping.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

internal static class ServiceServer
{
	// The keys the game's builds hold: Promotion's and LoginManager's (all zero), and the receipt check's.
	static readonly byte[] ClaimKey = new byte[8];
	static readonly byte[] ReceiptKey = Encoding.ASCII.GetBytes("KEY_HERE");
	// The server's own secret, from which each account's secret key is derived (made up).
	static readonly byte[] AccountSecret = Encoding.ASCII.GetBytes("service-server-account-secret");

	// The server's errors, as the game reads them.
	const string ErrorBadRequest = "10001";
	const string ErrorBadAccount = "10002";
	const string ErrorAlreadyClaimed = "10005";
	const string ErrorInvalidCode = "10006";
	const string ErrorInvalidDevice = "10007";
	const string ErrorBadReceipt = "20001";

	class Reward
	{
		public string Type;
		public string Id;
		public int Qty;
	}

	class Code
	{
		public string Platform;		// null: any platform
		public Reward[] Rewards;
	}

	// The promotion codes the server knows (made up), by code.
	static readonly Dictionary<string, Code> Codes = new Dictionary<string, Code>
	{
		{ "0000-0000-0000-0000", new Code { Rewards = new[] { new Reward { Type = "TimeCrystal", Qty = 5 } } } },
		{ "GIFT-FRAG-PACK-FANS", new Code { Rewards = new[]
			{
				new Reward { Type = "TimeCrystal", Qty = 10 },
				new Reward { Type = "TimeFragment", Id = "37", Qty = 3 },
				new Reward { Type = "PaidPack", Id = "dwlegacy_levelpack_300" },
				new Reward { Type = "UnlockFanArea" },
			} } },
		{ "IPHO-NEON-LY00-0001", new Code { Platform = "ios", Rewards = new[] { new Reward { Type = "TimeCrystal", Qty = 5 } } } },
	};

	// "player code" of each claim made.
	static readonly HashSet<string> Claimed = new HashSet<string>();

	public static string Answer(string url, WWWForm form)
	{
		string rest = url.Substring(GameServers.ServiceServerAddress.Length);
		int query = rest.IndexOf('?');
		string path = query < 0 ? rest : rest.Substring(0, query);
		Dictionary<string, string> fields = Query(query < 0 ? string.Empty : rest.Substring(query + 1));
		switch (path)
		{
			case "/Login":
				return Login(fields);
			case "/Claim":
				return Claim(fields);
			case "/AndroidVerify":
				return Verify(fields);
			case "/CharacterLog":
			case "/OutfitLog":
			case "/CrystalLog":
			case "/MessageLog":
			case "/SaveGameData":
				return "{\"error\":\"\"}";
			default:
				return null;
		}
	}

	static string Claim(Dictionary<string, string> fields)
	{
		Dictionary<string, string> request = Read(fields, ClaimKey);
		string player, code, platform;
		if (request == null || !request.TryGetValue("PlayerID", out player) || string.IsNullOrEmpty(player) ||
			!request.TryGetValue("Code", out code) || !request.TryGetValue("Platform", out platform))
			return Error(ErrorBadRequest);

		Code known;
		if (code == null || !Codes.TryGetValue(code.ToUpperInvariant(), out known))
			return Error(ErrorInvalidCode);
		if (known.Platform != null && !string.Equals(known.Platform, platform, StringComparison.OrdinalIgnoreCase))
			return Error(ErrorInvalidDevice);
		if (!Claimed.Add(player + " " + code.ToUpperInvariant()))
			return Error(ErrorAlreadyClaimed);

		return Reply(known.Rewards);
	}

	// A player without an account of the server's (no id yet, or the game's own self-generated one) gets a new one; an
	// account signs in with its secret key.
	static string Login(Dictionary<string, string> fields)
	{
		Dictionary<string, string> request = Read(fields, ClaimKey);
		string player, key;
		if (request == null || !request.TryGetValue("PlayerID", out player) || !request.TryGetValue("SecretKey", out key))
			return Error(ErrorBadRequest);
		if (string.IsNullOrEmpty(player) || player.StartsWith("self"))
			player = "P" + RandomNumberGenerator.GetInt32(100000000, 1000000000);
		else if (key != AccountKey(player))
			return Error(ErrorBadAccount);
		return Reply(new Dictionary<string, string> { { "PlayerId", player }, { "SecretKey", AccountKey(player) } });
	}

	static string AccountKey(string player)
	{
		using (HMACSHA256 hmac = new HMACSHA256(AccountSecret))
			return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(player))).Substring(0, 10);
	}

	// The answer's JSON enciphered with a new IV, as {"d1", "d2"}.
	static string Reply(object answer)
	{
		byte[] iv = new byte[8];
		RandomNumberGenerator.Fill(iv);
		byte[] data = Crypt(true, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer)), ClaimKey, iv);
		return JsonConvert.SerializeObject(new Dictionary<string, string> { { "d1", Convert.ToBase64String(iv) }, { "d2", Convert.ToBase64String(data) } });
	}

	// A receipt is good when the store signed its purchase data.
	static string Verify(Dictionary<string, string> fields)
	{
		Dictionary<string, string> request = Read(fields, ReceiptKey);
		string player, receiptData;
		if (request == null || !request.TryGetValue("player id", out player) || string.IsNullOrEmpty(player) ||
			!request.TryGetValue("receipt-data", out receiptData))
			return Error(ErrorBadRequest);
		try
		{
			Dictionary<string, string> receipt = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(Convert.FromBase64String(receiptData)));
			string data, signature;
			if (receipt != null && receipt.TryGetValue("receipt", out data) && receipt.TryGetValue("signature", out signature) &&
				GoogleIAB.IsSignedByStore(data, signature))
				return Error(string.Empty);
		}
		catch (FormatException)
		{
		}
		catch (JsonException)
		{
		}
		return Error(ErrorBadReceipt);
	}

	static string Error(string code)
	{
		return "{\"error\":\"" + code + "\"}";
	}

	static Dictionary<string, string> Query(string query)
	{
		Dictionary<string, string> fields = new Dictionary<string, string>();
		foreach (string pair in query.Split('&'))
		{
			int equals = pair.IndexOf('=');
			if (equals > 0)
				fields[pair.Substring(0, equals)] = WebUtility.UrlDecode(pair.Substring(equals + 1));
		}
		return fields;
	}

	// The request's JSON object, from its d1 (IV) and d2 (cipher text); null when it can't be read.
	static Dictionary<string, string> Read(Dictionary<string, string> fields, byte[] key)
	{
		string d1, d2;
		if (!fields.TryGetValue("d1", out d1) || !fields.TryGetValue("d2", out d2))
			return null;
		try
		{
			byte[] plain = Crypt(false, Convert.FromBase64String(d2), key, Convert.FromBase64String(d1));
			return JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(plain));
		}
		catch (Exception e) when (e is FormatException || e is CryptographicException || e is JsonException)
		{
			return null;
		}
	}

	// DES-CBC with PKCS7 padding; Triple DES with one 8-byte key three times is DES, and accepts the weak keys.
	static byte[] Crypt(bool encrypt, byte[] data, byte[] key, byte[] iv)
	{
		byte[] tripleKey = new byte[24];
		for (int i = 0; i < 3; i++)
			Array.Copy(key, 0, tripleKey, i * 8, 8);
		using (TripleDES des = TripleDES.Create())
		using (ICryptoTransform transform = encrypt ? des.CreateEncryptor(tripleKey, iv) : des.CreateDecryptor(tripleKey, iv))
			return transform.TransformFinalBlock(data, 0, data.Length);
	}
}
