// The player's console: `dotnet run --project stubs/UnityPlayer [-- --data DIR] [--scene tardis]` starts the game (or,
// with --scene tardis, the Tardis touch demo's scene) and reads commands, one a line, from standard input (see
// Player.cs). The game's log goes to standard error.
using System;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		string data = Path.Combine(Environment.CurrentDirectory, "PlayerData");
		string scene = Player.GameScene;
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--data")
				data = args[i + 1];
			if (args[i] == "--scene")
				scene = args[i + 1];
		}
		Player player = new Player(data, scene);
		string line;
		while (!player.quit && (line = Console.ReadLine()) != null)
		{
			Console.Write(player.Execute(line));
			Console.Out.Flush();
			if (UnityEngine.Application.isQuitting)
				player.Execute("quit");
		}
		if (!player.quit)
			player.Execute("quit");
		return 0;
	}
}
