// Stand-in for the game's content patch server (/D50/Service/PatchV2.php and the content requests): the client's
// content is current, so the patch answer names no file and keeps the client's version; it has no content to send.
using System;
using UnityEngine;

internal static class PatchServer
{
	const string StoreAddress = "http://localhost/store";

	public static string Answer(string url, WWWForm form)
	{
		string path = Path(url);
		if (path == "/D50/Service/PatchV2.php")
		{
			string version;
			if (form == null || !form.fields.TryGetValue("version", out version))
				version = "0";
			uint number;
			uint.TryParse(version, out number);
			return "{\"count\":0,\"new_patch_version\":" + number + ",\"version\":" + number +
				",\"files\":[],\"unPatchFiles\":[],\"verifies\":[],\"need_update_client\":0,\"app_url\":\"" + StoreAddress + "\"}";
		}
		return null;
	}

	static string Path(string url)
	{
		string rest = url.Substring(GameServers.PatchServerAddress.Length);
		int query = rest.IndexOf('?');
		return query < 0 ? rest : rest.Substring(0, query);
	}
}
