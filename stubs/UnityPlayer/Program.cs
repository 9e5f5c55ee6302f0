// The player's console: `dotnet run --project stubs/UnityPlayer [-- --data DIR] [--offline]` starts the game and reads
// commands, one a line, from standard input (see Player.cs). The game's log goes to standard error.
using System;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		string data = Path.Combine(Environment.CurrentDirectory, "PlayerData");
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--data")
				data = args[i + 1];
		}
		Player player = new Player(data, Array.IndexOf(args, "--offline") >= 0);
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
