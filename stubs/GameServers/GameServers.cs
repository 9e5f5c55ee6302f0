// Stand-in for the game's servers on this machine: registers the patch server and the service server stand-ins
// with the WWW stand-in under the addresses the game's settings default to (ContentConfig.SERVER_IP,
// AppInformation.SERVICE_SERVER_IP). The player and the tests call Register after each PlayerLoop.Reset.
using UnityEngine;

public static class GameServers
{
	public const string PatchServerAddress = "http://localhost/patch";
	public const string ServiceServerAddress = "http://localhost/service";

	public static void Register()
	{
		WWW.AddServer(PatchServerAddress, PatchServer.Answer);
		WWW.AddServer(ServiceServerAddress, ServiceServer.Answer);
	}
}
