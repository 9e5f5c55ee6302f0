// Stand-in for the game's service server: promotion codes (/Claim: it knows none, error 10006 "invalid code"),
// the logs and the save upload (accepted), and the purchase receipt checks (accepted: only a purchase the billing
// stand-in let through reaches them). Replies are the server's plain JSON {"error": ""} form.
using UnityEngine;

internal static class ServiceServer
{
	public static string Answer(string url, WWWForm form)
	{
		string rest = url.Substring(GameServers.ServiceServerAddress.Length);
		int query = rest.IndexOf('?');
		string path = query < 0 ? rest : rest.Substring(0, query);
		switch (path)
		{
			case "/Claim":
				return "{\"error\":\"10006\"}";
			case "/CharacterLog":
			case "/OutfitLog":
			case "/CrystalLog":
			case "/MessageLog":
			case "/SaveGameData":
			case "/AndroidVerify":
			case "/Verify":
				return "{\"error\":\"\"}";
			default:
				return null;
		}
	}
}
