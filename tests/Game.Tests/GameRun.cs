using System;
using System.IO;
using Xunit;

// The game's statics (Futile, the player loop, the managers) are shared: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh start of the game through the player, as `dotnet run --project stubs/UnityPlayer` does, with a new data
// folder; the game's log is kept in Log instead of standard error.
public sealed class GameRun : IDisposable
{
	public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
	public readonly System.Text.StringBuilder Log = new System.Text.StringBuilder();
	public readonly Player Player;

	public GameRun()
	{
		UnityEngine.Debug.output = line => Log.AppendLine(line);
		Player = new Player(DataPath);
	}

	public string Do(params string[] commands)
	{
		string output = "";
		foreach (string command in commands)
			output += Player.Execute(command);
		return output;
	}

	public string Screen()
	{
		return Player.Screen();
	}

	public void Dispose()
	{
		UnityEngine.Debug.output = line => Console.Error.WriteLine(line);
		try
		{
			Directory.Delete(DataPath, true);
		}
		catch (IOException)
		{
		}
	}
}
