// Stand-in for the game's content patch server (/D50/Service/PatchV2.php and the content requests, Request.php): its
// contents are the files T{type}N{id}.json of its folder stubs/GameServers/Patch (plain JSON, as the shipped ones).
// The patch answer lists those whose version is newer than the client's catalog version, with each file's size to
// verify, and gives the newest version as the client's next one; Request.php sends the JSON of a listed content, which
// the game stores encoded (ContentHelper.encodeText) in its documents path. Contents come with no resource files.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

internal static class PatchServer
{
	const string StoreAddress = "http://localhost/store";

	// stubs/GameServers/Patch, beside the game's 001_Assets.
	static string Folder
	{
		get { return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Resources.root)), "stubs", "GameServers", "Patch"); }
	}

	public static string Answer(string url, WWWForm form)
	{
		string path = Route(url);
		if (path == "/D50/Service/PatchV2.php")
			return Patch(Field(form, "version"));
		if (path == "/D50/Service/Request.php")
		{
			string name = "T" + Field(form, "type") + "N" + Field(form, "id") + ".json";
			string file = Path.Combine(Folder, name);
			return Field(form, "file") == name && File.Exists(file) ? File.ReadAllText(file) : null;
		}
		return null;
	}

	static string Patch(string clientVersion)
	{
		uint version;
		uint.TryParse(clientVersion, out version);
		uint newest = version;
		JArray files = new JArray();
		JArray verifies = new JArray();
		foreach (string file in Directory.GetFiles(Folder, "T*N*.json"))
		{
			string text = File.ReadAllText(file);
			JObject content = JObject.Parse(text);
			uint fileVersion = (uint)content["version"];
			if (fileVersion <= version)
				continue;
			newest = Math.Max(newest, fileVersion);
			files.Add(new JObject { ["id"] = content["id"], ["type"] = content["type"], ["version"] = fileVersion,
				["name"] = content["name"], ["resources"] = new JArray() });
			verifies.Add(new JObject { ["id"] = content["id"], ["type"] = content["type"],
				["filename"] = Path.GetFileName(file), ["filesize"] = Encoding.UTF8.GetByteCount(text) });
		}
		JObject answer = new JObject { ["count"] = files.Count, ["new_patch_version"] = newest, ["version"] = newest,
			["files"] = files, ["unPatchFiles"] = new JArray(), ["verifies"] = verifies, ["need_update_client"] = 0,
			["app_url"] = StoreAddress };
		return answer.ToString(Newtonsoft.Json.Formatting.None);
	}

	static string Field(WWWForm form, string name)
	{
		string value;
		return form != null && form.fields.TryGetValue(name, out value) ? value : "";
	}

	static string Route(string url)
	{
		string rest = url.Substring(GameServers.PatchServerAddress.Length);
		int query = rest.IndexOf('?');
		return query < 0 ? rest : rest.Substring(0, query);
	}
}
