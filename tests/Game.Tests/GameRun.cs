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

	// Through the logo and the loading to the title, and a tap on it: the game signs in and goes on to the tutorial
	// battle or the main frame.
	public static readonly string[] SignIn = { "wait 7", "tap 320 300", "wait 0.1" };

	// The same start without network (new GameRun(offline: true), the player's --offline): the sign-in fails, and
	// "Play offline" in the message box goes on.
	public static readonly string[] PlayOffline = { "wait 7", "tap 320 300", "wait 1", "tap 450 360" };

	// A new player, or (dataPath given) the same player coming back; offline, the phone has no network. The game's
	// statics start as in a new process: the scene an earlier run left going is ended (its managers released), and no
	// player's data (UserData makes it so when first asked), content, open dialog or box, queued notification, sign-in,
	// cloud save, achievement progress or coroutine host is in memory yet.
	public GameRun(string dataPath = null, bool offline = false)
	{
		// A folder of its own for each run unless one is given; Dispose deletes it either way.
		DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		UnityEngine.Debug.output = line => Log.AppendLine(line);
		// The scene is ended before the statics below are reset, so it releases the managers it
		// still holds.
		EndScene();
		Reset(typeof(UserData), "_instance", null);
		Reset(typeof(GalriVo.Text.Localization), "m_Strings", null);
		// The content load of an earlier run: its requests belonged to that run's frames and would hold up every later load.
		ContentManager.instance.release();
		// So would the resource loads of an earlier run, still waiting on that run's frames.
		Reset(typeof(ResourceManager), "s_Instance", null);
		DownloadWorker.workList.Clear();
		DownloadWorker.executeList.Clear();
		GalriVo.UIFramework.UIDialog.DialogStack.Clear();
		Reset(typeof(GalriVo.UIFramework.UIBackButtonManager), "m_IsEnable", true);
		Reset(typeof(GalriVo.UIFramework.UIBackButtonManager), "OnBackButtonUp", null);
		Reset(typeof(GalriVo.UIFramework.UIWaitingMessageBox), "m_Instance", null);
		Reset(typeof(GalriVo.UIFramework.PopupMessageManager), "m_Instance", null);
		Reset(typeof(DailyBonusBox), "s_IsExist", false);
		Reset(typeof(SkillStateBox), "skill_state", null);
		Reset(typeof(NotificationManager), "s_Instance", null);
		Reset(typeof(LoginManager), "s_Instance", null);
		Reset(typeof(GalriVo.SSCloudSavingGoogle), "s_Instance", null);
		Reset(typeof(Main), "s_Scheduler", null);
		Reset(typeof(GalriVo.DoctorWho.GameAchievement), "s_Progress", null);
		// Back to the default, in case an earlier run changed it.
		UserData.DelayBeforeNextCloudSaveOnPause = UserData.DefaultTimeBeforeCloudSaveOnPause;
		NewsMenu.ShowBonusButton = false;
		// The pages' tabs and scroll positions kept for the next visit.
		EpisodeEntryMenu.SelectEnteryMenu = 0;
		EpisodeEntryMenu.KidsEpisode = false;
		EpisodeEntryMenu.ScrollValue = 0;
		BagDoctorMenu.ScrollValue = 0;
		Reset(typeof(PerkSkillMenu), "tab_type", PerkData.PerkKind.PERK_1);
		Reset(typeof(PerkSkillMenu), "ScrollValue", 0f);
		// Made last, once every static above is back to its start.
		Player = new Player(DataPath, offline);
	}

	/// <summary>
	/// Only non-public static fields. GetField gives null for a name that does not match, and the
	/// call then throws, so a renamed field fails here.
	/// </summary>
	static void Reset(Type type, string field, object value)
	{
		type.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, value);
	}

	// The scene still running is ended and taken off the stage as a scene change would, so that it releases the
	// game's managers (statics that outlive a run in one process).
	static void EndScene()
	{
		Scene scene = SceneManager.instance == null ? null : SceneManager.instance.currentScene;
		// Nothing to end without a scene manager or scene, or with a scene already off the stage.
		if (scene == null || scene.container == null)
			return;
		try
		{
			scene.End();
		}
		finally
		{
			// Taken off the stage even when End throws.
			scene.RemoveFromContainer();
		}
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

	/// <summary>
	/// The folder is deleted even when the caller passed it in; one that cannot be deleted is left
	/// behind rather than failing the test.
	/// </summary>
	public void Dispose()
	{
		EndScene();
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
		// The lists run in the order given, as one stream of commands.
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
		// Standard error is drained and thrown away, so the child never blocks on a full pipe.
		process.BeginErrorReadLine();
		foreach (string command in commands)
			process.StandardInput.WriteLine(command);
		// Without quit the child never exits and ReadToEnd never returns.
		process.StandardInput.WriteLine("quit");
		// Read to the end before waiting, or a full output pipe would hold up both processes.
		string output = process.StandardOutput.ReadToEnd();
		process.WaitForExit();
		// Each piece starts at an FStage line; the first holds whatever came before the first
		// screen and may be empty.
		return System.Text.RegularExpressions.Regex.Split(output, "(?m)^(?=FStage)");
	}
}
