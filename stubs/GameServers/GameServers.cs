// Stand-in for the game's servers on this machine: registers the patch server, the service server and the time
// server stand-ins with the WWW stand-in under these addresses, which the player points the game's settings at
// (ContentConfig.SERVER_IP, AppInformation.SERVICE_SERVER_IP, DailyDateTimeData.DailyMissionServerURL). The player
// and the tests call Register after each PlayerLoop.Reset.
using UnityEngine;

public static class GameServers
{
	public const string PatchServerAddress = "http://localhost/patch";
	public const string ServiceServerAddress = "http://localhost/service";
	public const string TimeServerAddress = "http://localhost/time";

	public static void Register()
	{
		WWW.AddServer(PatchServerAddress, PatchServer.Answer);
		WWW.AddServer(ServiceServerAddress, ServiceServer.Answer);
		WWW.AddServer(TimeServerAddress, TimeServer.Answer);
		TimeServer.Now = TimeServer.DefaultNow;
	}
}
