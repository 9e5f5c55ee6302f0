using System;
using System.IO;
using Xunit;

// The game's statics (Futile, the player loop, the managers) are shared: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh start of the game through the player, as `dotnet run --project stubs/UnityPlayer` does, with a new data
// folder; the game's log is kept in Log instead of standard error.
public sealed class GameRun : IDisposable
{
	public readonly string DataPath;
	public readonly System.Text.StringBuilder Log = new System.Text.StringBuilder();
	public readonly Player Player;

	// A new player, or (dataPath given) the same player coming back.
	public GameRun(string dataPath = null)
	{
		DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		UnityEngine.Debug.output = line => Log.AppendLine(line);
		// A new start has no dialog open and no content loaded: an earlier run's dialogs would keep every layout from
		// taking touches, and the loads it left half done would never end.
		GalriVo.UIFramework.UIDialog.DialogStack.Clear();
		ContentManager.instance.release();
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

// The player as its own process (`dotnet UnityPlayer.dll --data DIR`), for runs that must start as fresh as a new
// start of the app: it returns each `screen` the commands asked for.
public static class PlayerProcess
{
	public static string[] Screens(string dataPath, params string[][] commandLists)
	{
		string[] commands = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.SelectMany(commandLists, c => c));
		System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("dotnet");
		start.ArgumentList.Add(typeof(Player).Assembly.Location);
		start.ArgumentList.Add("--data");
		start.ArgumentList.Add(dataPath);
		start.RedirectStandardInput = true;
		start.RedirectStandardOutput = true;
		start.RedirectStandardError = true;
		using System.Diagnostics.Process process = System.Diagnostics.Process.Start(start);
		process.ErrorDataReceived += (sender, e) => { };
		process.BeginErrorReadLine();
		foreach (string command in commands)
			process.StandardInput.WriteLine(command);
		process.StandardInput.WriteLine("quit");
		string output = process.StandardOutput.ReadToEnd();
		process.WaitForExit();
		return System.Text.RegularExpressions.Regex.Split(output, "(?m)^(?=FStage)");
	}
}
