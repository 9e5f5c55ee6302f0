using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using GalriVo.Text;
using Xunit;

// The shipped content through ContentManager; a downloaded copy in the documents path wins. The
// patch server's updates are downloaded at the first start.
public class ContentTests
{
	[Fact]
	public void LoadsShippedLevelUnitAndStringsWithTheirLinks()
	{
		using var run = new GameRun();
		// Starts with no content loaded, so each find below proves this load and not an earlier
		// one.
		ContentManager.instance.release();
		ContentManager.instance.addLoadFile(ContentType.Config, true);
		ContentManager.instance.addLoadFile(15, ContentType.Unit, true);
		ContentManager.instance.addLoadFile(18, ContentType.Level);
		// An empty error map means every queued file and each file it links to was found and read.
		Assert.Empty(Load());

		UnitContent unit = (UnitContent)ContentManager.instance.findContent(15, ContentType.Unit);
		Assert.Equal("The Wanderer", unit.name);
		Assert.Equal(1, unit.unit_type);
		LevelContent level = (LevelContent)ContentManager.instance.findContent(18, ContentType.Level);
		Assert.Equal("Arrival", level.name);
		Assert.Equal(401u, level.waves[0].scene_id);
		Assert.Equal(201u, level.enemies_mod[0].enemy_id);
		// Loaded through the links: the level's scene and enemies, the config's localisation.
		Assert.Equal("Quiet Street", ContentManager.instance.findContent(401, ContentType.Scene).name);
		Assert.Equal("Clockwork Drone", ContentManager.instance.findContent(201, ContentType.Enemy).name);
		Localization.Load(ContentManager.instance.findContent(ContentType.Localization) as LocContent, LanguageManager.Language);
		Assert.Equal("First wave", Localization.GetString("id_game_play_first_wave"));
		// The in-game infos of the catalog's units are read at the first load, loaded or not.
		Assert.Equal("The Archivist", ContentManager.instance.getUnitInfo(16).name);
	}

	[Fact]
	public void DownloadedCopyInTheDocumentsPathIsReadInsteadOfTheShippedOne()
	{
		using var run = new GameRun();
		ContentManager.instance.release();
		// As ContentLoader stores a downloaded content: encoded with its key.
		string json = File.ReadAllText(ContentHelper.getSystemPathWithJson(16, 21)).Replace("\"The Archivist\"", "\"The Patched Archivist\"");
		string path = ContentHelper.getDocumentPathWithJson(16, 21);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		// Stored encoded, as a download is, so the load must decode it to find the changed name.
		File.WriteAllText(path, ContentHelper.encodeText(json, "T21N16"));

		ContentManager.instance.addLoadFile(16, ContentType.Unit, true);
		Assert.Empty(Load());
		Assert.Equal("The Patched Archivist", ContentManager.instance.findContent(16, ContentType.Unit).name);
		// The unit info is read from the same downloaded copy.
		Assert.Equal("The Patched Archivist", ContentManager.instance.getUnitInfo(16).name);
	}

	[Fact]
	public void FirstStartDownloadsTheServersUpdatesWhichTheGameShowsAndTheNextStartDownloadsNothing()
	{
		using GameRun first = new GameRun();
		Assert.Equal(new[] { "Downloading 1 of 2", "Downloading 2 of 2", "Download complete" }, Loading(first));
		first.Do("tap 320 300", "wait 8");
		// Saved so that the next start, which uses the same data path, starts from this state.
		UserData.Instance.data.UITutorialState = 7;
		UserData.Instance.data.dailyBonus.TakeBonus(1);
		UserData.Instance.Save(false);
		first.Do("quit");

		using GameRun next = new GameRun(first.DataPath);
		Assert.Empty(Loading(next));
		// The Kids' level, changed by the update.
		next.Do("tap 320 300", "wait 3", "tap 15 480", "wait 1", "tap 120 580", "wait 2", "tap 320 710", "wait 2");
		Assert.Contains("text=\"Moonlit Playground\"", next.Screen());
	}

	// The loading screen's download messages, each once, from the logo to the title.
	static List<string> Loading(GameRun run)
	{
		List<string> shown = new List<string>();
		run.Do("wait 5");
		// After the logo, at most 90 frames of 0.034 s (about 3 s), stopping at the title screen.
		for (int frame = 0; frame < 90 && !run.Screen().Contains("Tap to start"); frame++)
		{
			run.Do("wait 0.034");
			// The capture stops at a quote or a period, so a message is kept without its trailing
			// period. A message shown over several frames is listed once, in the order first seen.
			foreach (Match message in Regex.Matches(run.Screen(), "text=\"(Download[^\".]*)"))
				if (!shown.Contains(message.Groups[1].Value))
					shown.Add(message.Groups[1].Value);
		}
		return shown;
	}

	// Loads the queued contents, running frames until notifyProgress reports none left; returns the load's errors.
	static Dictionary<string, ErrorContentInfo> Load()
	{
		// Stays -1 until the first progress report, so a load that never reports fails the assert
		// after 300 frames.
		int remain = -1;
		Dictionary<string, ErrorContentInfo> errors = null;
		ContentManager.NotifyProgress progress = (count, file) => remain = count;
		ContentManager.NotifyComplete complete = e => errors = e;
		ContentManager.notifyProgress += progress;
		ContentManager.notifyComplete += complete;
		try
		{
			ContentManager.instance.load(false, true);
			for (int frame = 0; frame < 300 && remain != 0; frame++)
				UnityEngine.PlayerLoop.Frame();
		}
		finally
		{
			// The handlers are static. Removing them keeps this test's closures out of later
			// loads.
			ContentManager.notifyProgress -= progress;
			ContentManager.notifyComplete -= complete;
		}
		Assert.Equal(0, remain);
		return errors;
	}
}
