using System.Collections.Generic;
using System.Linq;
using GalriVo.DropFramework;
using GalriVo.Utility;
using JsonFx.Json;
using UnityEngine;
using Xunit;

// The player's save through UserData (PlayerPrefs "DWDATA", read back at the next start of the game by
// SceneManager's CreateNewOrLoad), and drops rolled through DropBuilder's cards and DropSys.
public class SaveDataTests
{
	// A start of the game on a new data folder, with the shipped contents a save and a drop need loaded into
	// ContentManager as LoadingScene.LoadResources loads them.
	static GameRun Start()
	{
		GameRun run = new GameRun();
		// Contents from earlier runs are dropped, so only the ones listed here are loaded.
		ContentManager.instance.release();
		foreach (uint unit in new uint[] { 15, 16, 29, 30, 37, 45 })
			ContentManager.instance.addLoadFile(unit, ContentType.Unit, true);
		ContentManager.instance.addLoadFile(ContentType.LevelFlow, true);
		ContentManager.instance.addLoadFile(ContentType.SeasonConfig, true);
		ContentManager.instance.load(false, true);
		run.Do("wait 1");
		// A new player's data, not yet in the game. The save itself is made once EnterGame is set.
		UserData.Instance.EnterGame = false;
		UserData.Instance.data = new Data();
		return run;
	}

	// The game started again on the same data folder; the data in memory is a new player's until the save loads.
	static void Restart(GameRun run)
	{
		PlayerPrefs.Save(); // as the application does when it quits
		UserData.Instance.data = new Data();
		// A new Player on the same folder is the next start, which loads the save.
		new Player(run.DataPath);
	}

	static string Saved(Data data)
	{
		// The parts under test as one JSON string, so any difference shows in the text.
		return JsonWriter.Serialize(new object[] { data.bag_data, data.team_data, data.teamUnitIds, data.levelProgressData });
	}

	[Fact]
	public void NewPlayersSaveLoadsBackWithBagTeamAndProgress()
	{
		using GameRun run = Start();
		Data data = UserData.Instance.data;
		data.bag_data.AddNewUnit(BagData.DefaultDoctorID, false, true);
		data.bag_data.AddNewUnit(BagData.DefaultCompanionID, false, true);
		// True means a unit new to the bag was added.
		Assert.True(data.bag_data.AddNewUnit(16, false, true));
		Assert.True(data.bag_data.AddNewUnit(30, false, true));
		Assert.True(data.bag_data.AddItem(45, 3));
		Assert.True(data.bag_data.AddItem(37, 2));
		data.team_data.TeamUnit[0] = new uint[] { 16, 29, 30, 0, 0, 0 };
		data.teamUnitIds = data.team_data.GetSelectTeam();
		data.levelProgressData.StartSeason("Season 7", true);
		data.levelProgressData.UnlockNext("Season 7");
		UserData.Instance.EnterGame = true;
		UserData.Instance.Save(true);
		string saved = Saved(data);

		Restart(run);
		Data loaded = UserData.Instance.data;
		// A new object, so any equality can only come from reading the save back.
		Assert.NotSame(data, loaded);
		Assert.Equal(saved, Saved(loaded));
		// The default doctor and companion come first, then 16 and 30, in the order they were
		// added.
		Assert.Equal(new uint[] { 15, 16 }, loaded.bag_data.DoctorUnit.Select(u => u.id));
		Assert.Equal(new uint[] { 29, 30 }, loaded.bag_data.CompanionUnit.Select(u => u.id));
		Assert.Equal(new uint[] { 16, 29, 30, 0, 0, 0 }, loaded.teamUnitIds);
		Assert.Equal(new[] { 0, 1 }, loaded.levelProgressData.progress["Season 7"]);
		Assert.Equal("Season 7", loaded.levelProgressData.CurrentSeason);
	}

	// A save that doesn't decrypt is read as plain JSON; one that isn't JSON either leaves the data in use (a new
	// player's) as it was: Load throws.
	[Fact]
	public void DamagedSaveFallsBackToPlainJsonElseKeepsTheDataInUse()
	{
		using GameRun run = Start();
		Data plain = new Data();
		plain.bag_data.AddNewUnit(16, false, true);
		plain.team_data.TeamUnit[0] = new uint[] { 16, 0, 0, 0, 0, 0 };
		// Written as plain JSON, without the encryption.
		PlayerPrefs.SetString("DWDATA", JsonWriter.Serialize(plain));
		Restart(run);
		Assert.Equal(new uint[] { 16 }, UserData.Instance.data.bag_data.DoctorUnit.Select(u => u.id));
		Assert.Equal(new uint[] { 16, 0, 0, 0, 0, 0 }, UserData.Instance.data.teamUnitIds);
		// A plain save without a season is given the default one.
		Assert.True(UserData.Instance.data.levelProgressData.HasSeason(LevelProgress.DEFAULT_SEASON));

		// "garbage" is not JSON. The second one decrypts but is cut short. Both leave the new
		// player's data as it was.
		foreach (string damaged in new[] { "garbage", UserData.encryptSaveData("{\"bag_data\": [1, ") })
		{
			PlayerPrefs.SetString("DWDATA", damaged);
			Restart(run);
			Assert.Empty(UserData.Instance.data.bag_data.DoctorUnit);
			Assert.Equal(TeamData.default_team, UserData.Instance.data.teamUnitIds);
		}
	}

	[Fact]
	public void DropRollsGiveWhatTheCardsRatesSay()
	{
		using GameRun run = Start();
		// Releasing both clears cards built by earlier tests under ids 1 to 4.
		DropBuilder.Instance.Release();
		DropSys.Instance.Release();
		SeasonConfigContent seasons = (SeasonConfigContent)ContentManager.instance.findContent(ContentType.SeasonConfig);
		DropData season7 = seasons.season_data.Single(s => s.bind_season == "Season 7").roll_data;

		// The chances the shop's roll list is built with (LoadingScene.LoadResourcesComplete).
		var chains = new List<List<DropData.DropInfo>>();
		season7.getDropInfoList(chains, null);
		var contents = new Dictionary<string, DropContentInfo>();
		ContentRule.getDropContentsInfo(chains, contents);
		// Each key is the id, "##" and the main type, matching the gifts rolled below.
		Assert.Equal(new[] { "16##21", "30##21" }, contents.Keys.OrderBy(k => k));
		Assert.All(contents.Values, c => Assert.Equal(0.5f, c.chance));

		// Season 7's roll: unit 16 or 30, half the rolls each.
		Random.seed = 7;
		DropBuilder.Instance.buildDropCard(1, season7);
		var counts = new Dictionary<uint, int>();
		for (int i = 0; i < 2000; i++)
		{
			Gift gift = DropSys.Instance.RollByID(1);
			Assert.Equal(gift.GiftParameters["id"], gift.GiftInfo.id.ToString());
			Assert.Equal(21u, gift.GiftInfo.mainType);
			counts[gift.GiftInfo.id] = counts.TryGetValue(gift.GiftInfo.id, out int n) ? n + 1 : 1;
		}
		Assert.Equal(new uint[] { 16, 30 }, counts.Keys.OrderBy(k => k));
		Assert.InRange(counts[16], 900, 1100);

		// 100 and 0: always the first row; a row's next card decides on; rates of 0 drop nothing.
		DropBuilder.Instance.buildDropCard(2, Card("multi", Row(100, "id,16"), Row(0, "id,30")));
		DropData then30 = Card("multi", Row(0, "id,16"), Row(100, "id,30"));
		// The winning row passes the roll to its next card, which gives id 30. The row's own
		// "type,21" stays on the gift.
		DropBuilder.Instance.buildDropCard(3, Card("single", Row(0, "id,16"), Row(100, "type,21", then30)));
		// With every rate at 0, RollByID returns null.
		DropBuilder.Instance.buildDropCard(4, Card("single", Row(0, "id,16"), Row(0, "id,30")));
		// A hundred rolls each, so the outcomes can't come from chance.
		for (int i = 0; i < 100; i++)
		{
			Assert.Equal(16u, DropSys.Instance.RollByID(2).GiftInfo.id);
			Gift chained = DropSys.Instance.RollByID(3);
			Assert.Equal(30u, chained.GiftInfo.id);
			Assert.Equal("21", chained.GiftParameters["type"]);
			Assert.Null(DropSys.Instance.RollByID(4));
		}
	}

	static DropData Card(string type, params DropData.DropRowData[] rows)
	{
		return new DropData { type = type, rows = rows.ToList() };
	}

	static DropData.DropRowData Row(int rate, string gift, DropData next = null)
	{
		return new DropData.DropRowData { rate = rate, gift = gift, check = "", next = next };
	}
}
