using System;
using System.Text.RegularExpressions;
using Xunit;

// The collection reached from the team hub (drawer "Team"): doctors, companions and items, upgrades,
// attribute and bonus points, profile and outfit, perks. Each job runs through the player's taps.
public class CollectionTests
{
	// Drawer, "Team", then the hub's "Collection" or "Perks".
	static readonly string[] ToTeamHub = { "tap 15 480", "wait 2", "tap 120 680", "wait 2" };
	/// <summary>
	/// The team hub path of ToTeamHub, then a tap on the hub's "Collection".
	/// </summary>
	static readonly string[] ToCollection = { "tap 15 480", "wait 2", "tap 120 680", "wait 2", "tap 320 380", "wait 2" };

	/// <summary>
	/// Takes id, count pairs. Items(data, 37, 5, 1311, 2) adds item 37 five times and item 1311
	/// twice. An odd number of arguments throws on the last id.
	/// </summary>
	static void Items(Data data, params int[] idCounts)
	{
		for (int i = 0; i < idCounts.Length; i += 2)
			data.bag_data.ItemList.Add(new ItemData { id = (uint)idCounts[i], count = idCounts[i + 1] });
	}

	/// <summary>
	/// An id the bag does not hold counts as 0, so a spent-out item and a removed one read the
	/// same.
	/// </summary>
	static int Count(uint id)
	{
		ItemData item = UserData.Instance.data.bag_data.GetItemByID(id);
		return item == null ? 0 : item.count;
	}

	// The lines of the first node named name in a screen: the node and everything indented under it.
	static string Node(string screen, string name)
	{
		// Group 1 is the node line's indentation. The lines after it are kept while they are
		// indented deeper than that, so the match ends at the next sibling. Every kept line must
		// end in a newline.
		Match node = Regex.Match(screen, "(?m)^( *)\\S+ \"" + Regex.Escape(name) + "\".*\\n(\\1 .*\\n)*");
		// A missing node fails here under its own name, not as an unclear Contains failure later.
		Assert.True(node.Success, name + " is not on the screen");
		return node.Value;
	}

	static string Label(string text)
	{
		// The text is matched as the screen dump writes it, so a line break is given as backslash
		// and n, not as a real newline.
		return "text=\"" + text + "\"";
	}

	static Type View()
	{
		// Throws if the current scene is not the main frame.
		return ((MainFrameScene)SceneManager.instance.currentScene).GetContentViewType();
	}

	[Fact]
	public void BagListsDoctorsCompanionsAndItemsAndAboutShowsAnItemsText()
	{
		using GameRun run = MainFrameTests.MainFrame(7, data => Items(data, 37, 5, 1311, 2));
		run.Do(ToCollection);
		string doctors = run.Screen();
		Assert.Contains("BagDoctorMenu", doctors);
		Assert.Contains(Label("Collected Doctors : 1 / 2"), doctors);
		Assert.Contains(Label("The Wanderer"), doctors);
		Assert.Contains(Label("Temporal Surge"), doctors);

		run.Do("tap 320 860", "wait 1");
		string companions = run.Screen();
		Assert.Contains(Label("Collected Companions : 1 / 2"), companions);
		Assert.Contains(Label("Mira Holt"), companions);
		Assert.Contains(Label("Lv 1"), companions);

		run.Do("tap 510 860", "wait 1");
		string items = run.Screen();
		Assert.Contains(Label("You can hold at most 99.\\n"), items);
		Assert.Contains(Label("5"), Node(items, "listitem01"));
		Assert.Contains(Label("0"), Node(items, "listitem02"));
		Assert.Contains(Label("2"), Node(items, "listitem11"));

		run.Do("tap 100 700", "wait 1");
		Assert.Contains(Label("Red time fragments strengthen\\nred characters.\\n"), run.Screen());
	}

	[Fact]
	public void UnitsUpgradeWithFragmentsOrWithCrystalsAndTooFewCrystalsLeadToTheShop()
	{
		using GameRun run = MainFrameTests.MainFrame(7, data => Items(data, 37, 5, 38, 3, 39, 3, 45, 7));
		run.Do(ToCollection);
		// The doctor's detail, "Upgrade": his recipe is there.
		run.Do("tap 500 560", "wait 2");
		string recipe = run.Screen();
		Assert.Contains("UpgradeAttributeMenu", recipe);
		Assert.Contains(Label("5 of 3"), recipe);
		Assert.Contains(Label("3 of 2"), recipe);
		// Upgrade with the fragments: the doctor of the next rank takes his place, in the team too.
		run.Do("tap 160 560", "wait 1");
		Assert.Contains(Label("Upgrade?"), run.Screen());
		// The "Yes" of the "Upgrade?" box.
		run.Do("tap 190 360", "wait 15");
		Assert.Contains("\"rank2\"", Node(run.Screen(), "detail_panel"));
		Assert.Equal(17u, UserData.Instance.data.bag_data.DoctorUnit[0].id);
		Assert.Equal(17u, UserData.Instance.data.team_data.TeamUnit[0][0]);
		// The recipe's counts are taken, 5 - 3 = 2 and 3 - 2 = 1. The crystals (45) stay at 7.
		Assert.Equal(new[] { 2, 1, 7 }, new[] { Count(37), Count(38), Count(45) });

		// Back to the bag, the companion: at level 1 she reaches her highest level for 2 crystals.
		run.Do("tap 100 50", "wait 2", "tap 320 860", "wait 1", "tap 500 560", "wait 2");
		string companion = run.Screen();
		Assert.Contains(Label("Max now"), companion);
		Assert.Contains(Label("60"), Node(companion, "row_0"));
		run.Do("tap 460 560", "wait 1");
		Assert.Contains("UICrystalMessageBox", run.Screen());
		run.Do("tap 190 360", "wait 3");
		Assert.Contains(Label("Highest level reached!"), run.Screen());
		run.Do("tap 320 360", "wait 1");
		string maxed = run.Screen();
		Assert.Contains(Label("168"), Node(maxed, "row_0"));
		Assert.Contains(Label("9"), Node(maxed, "point_left"));
		// The Max spend alone sets her level; her points wait on the screen until they are
		// confirmed.
		Assert.Equal(10, UserData.Instance.data.bag_data.CompanionUnit[0].level);
		// At her highest level she upgrades instantly for her 5 crystals.
		Assert.Contains(Label("Instant upgrade"), maxed);
		run.Do("tap 460 560", "wait 1", "tap 190 360", "wait 15");
		Assert.Equal(31u, UserData.Instance.data.bag_data.CompanionUnit[0].id);
		// 7 crystals - 2 for Max - 5 for the upgrade = 0.
		Assert.Equal(0, Count(45));

		// No crystal left: the next spend is refused and its "Yes" goes to the shop's crystals.
		run.Do("tap 460 560", "wait 1");
		Assert.Contains(Label("Spend 2 crystals?"), run.Screen());
		run.Do("tap 190 360", "wait 1");
		Assert.Equal(typeof(InAppPurchaseMenu), View());
		// The refused spend changed nothing. The upgraded companion is still at level 1.
		Assert.Equal(1, UserData.Instance.data.bag_data.CompanionUnit[0].level);

		// Rereads the save, so the asserts below prove that each change was stored and not only
		// held in memory.
		UserData.Instance.Load();
		Assert.Equal(17u, UserData.Instance.data.bag_data.DoctorUnit[0].id);
		Assert.Equal(31u, UserData.Instance.data.bag_data.CompanionUnit[0].id);
		// Item 39 was never spent and keeps its 3.
		Assert.Equal(new[] { 2, 1, 3, 0 }, new[] { Count(37), Count(38), Count(39), Count(45) });
	}

	[Fact]
	public void AttributeAndBonusPointsAreSpentWithinTheirLimitsConfirmedAndReset()
	{
		using GameRun run = MainFrameTests.MainFrame(7, data =>
		{
			// Set in the save before the start, so she opens at level 10 with her 9 points.
			data.bag_data.CompanionUnit[0].level = 10;
			Items(data, 45, 2, 498, 12);
		});
		run.Do(ToCollection);
		run.Do("tap 320 860", "wait 1", "tap 500 560", "wait 2");
		// Level 10 brings 9 points; HP takes 10 taps of "+" but only 9 points, gives back 4, ATK takes 3.
		Assert.Contains(Label("9"), Node(run.Screen(), "point_left"));
		for (int i = 0; i < 10; i++)
			run.Do("tap 570 422");
		string spent = run.Screen();
		Assert.Contains(Label("9"), Node(Node(spent, "row_0"), "point_nums"));
		Assert.Contains(Label("0"), Node(spent, "point_left"));
		Assert.Contains("button_add_off", Node(spent, "row_1"));
		run.Do("tap 430 422", "tap 430 422", "tap 430 422", "tap 430 422", "tap 570 334", "tap 570 334", "tap 570 334");
		// 9 points, 5 kept on HP and 3 on ATK, leave 1.
		Assert.Contains(Label("1"), Node(run.Screen(), "point_left"));
		UnitData mira = UserData.Instance.data.bag_data.CompanionUnit[0];
		// The points are still only on the screen. The confirm at 510,50 writes them to the unit.
		Assert.Equal(0, mira.add_hp);
		run.Do("tap 510 50", "wait 1");
		Assert.Equal(new[] { 5, 3, 0, 1 }, new[] { mira.add_hp, mira.add_atk, mira.add_heal, mira.get_point });

		// Reset, for a crystal: every point comes back.
		run.Do("tap 320 158", "wait 1");
		Assert.Contains("Spend 1 crystals to reset the", Node(run.Screen(), "CrystalMessageBox"));
		run.Do("tap 190 360", "wait 1");
		Assert.Equal(new[] { 0, 0, 9 }, new[] { mira.add_hp, mira.add_atk, mira.get_point });
		// 2 crystals - 1 for the reset = 1.
		Assert.Equal(1, Count(45));

		// Bonus points: 12 fragments would give 12, but a rank 1 companion holds at most 10.
		run.Do("tap 480 495", "wait 1");
		string box = Node(run.Screen(), "BonusPointBox");
		Assert.Contains(Label("12"), Node(box, "point_left"));
		for (int i = 0; i < 12; i++)
			run.Do("tap 550 412");
		string full = Node(run.Screen(), "BonusPointBox");
		Assert.Contains(Label("10 / 10"), Node(full, "point_maximum"));
		// 12 fragments - 10 taken = 2 left in the box.
		Assert.Contains(Label("2"), Node(full, "point_left"));
		run.Do("tap 450 250", "wait 3");
		Assert.DoesNotContain("BonusPointBox", run.Screen());
		// 9 attribute points + 10 bonus points = 19.
		Assert.Contains(Label("19"), Node(run.Screen(), "point_left"));

		UserData.Instance.Load();
		mira = UserData.Instance.data.bag_data.CompanionUnit[0];
		Assert.Equal(new[] { 9, 10, 10 }, new[] { mira.get_point, mira.get_bonus_point, mira.get_total_bonus_points });
		// Only the 10 fragments that became points are used up: 12 - 10 = 2.
		Assert.Equal(2, Count(498));
	}

	[Fact]
	public void ProfileShowsTheUnitAndChangeOutfitPutsOnAnOwnedSuit()
	{
		using GameRun run = MainFrameTests.MainFrame(7, data => data.bag_data.UserSuitList.Add(new UserSuitData { id = 105, new_suit = true }));
		run.Do(ToCollection);
		run.Do("tap 500 560", "wait 2", "tap 320 860", "wait 1");
		string profile = Node(run.Screen(), "BagDoctorInfoView");
		Assert.Contains(Label("The Wanderer"), profile);
		foreach (string line in new[] { "Race", "Traveller", "Origin", "A drifting city", "First Episode", "Arrival" })
			Assert.Contains(Label(line), Node(profile, "intro_content"));
		Assert.Contains(Label("Temporal Surge"), profile);
		Assert.Contains("T25N101/image.png", Node(profile, "character_image"));
		run.Do("tap 600 450", "wait 0.5");
		string more = Node(run.Screen(), "intro_content");
		Assert.Contains(Label("Notable Associates"), more);
		Assert.Contains(Label("Mira Holt"), more);

		// The doctor's own suits that the bag holds: his default one, worn, and the new one.
		run.Do("tap 490 150", "wait 1");
		string box = Node(run.Screen(), "BagChangeOutfitBox");
		Assert.Contains("T25N101/square_icon.png", Node(box, "item_0"));
		Assert.Contains("unit_focus", Node(box, "item_0"));
		Assert.Contains("T25N105/square_icon.png", Node(box, "item_1"));
		run.Do("tap 250 560", "wait 0.5");
		Assert.Contains("unit_focus", Node(Node(run.Screen(), "BagChangeOutfitBox"), "item_1"));
		run.Do("tap 450 330", "wait 1");
		string worn = run.Screen();
		Assert.DoesNotContain("BagChangeOutfitBox", worn);
		Assert.Contains("T25N105/image.png", Node(worn, "character_image"));

		UserData.Instance.Load();
		Assert.Equal(105u, UserData.Instance.data.bag_data.DoctorUnit[0].wear_suit);
	}

	[Fact]
	public void PerksAreChosenAfterTheTutorialUnlockedWithCrystalsSummedUpAndPlayedInTheNextLevel()
	{
		using GameRun run = MainFrameTests.MainFrame(7, data => Items(data, 45, 3));
		run.Do(ToTeamHub);
		// The 2 stars of the bag open "Vitality": the hub marks the perks new.
		Assert.Contains("icon_new", Node(run.Screen(), "perk_select"));
		run.Do("tap 320 540", "wait 2");
		// First visit: the perk tutorial leads through the groups, a perk, its confirmation and the S-Perks.
		string first = run.Screen();
		Assert.Contains("PerkSkillMenu", first);
		Assert.Contains(Label("Perks help your team in every\\nlevel.\\n"), Node(first, "ui_tutorial"));
		for (int i = 0; i < 5; i++)
			run.Do("tap 320 170", "wait 0.5");
		Assert.Contains(Label("Perks come in groups.\\n"), Node(run.Screen(), "ui_tutorial"));
		run.Do("tap 510 50", "wait 1");
		Assert.Equal(typeof(PerkSkillMenu), View());
		run.Do("tap 250 745", "wait 2", "tap 380 680", "wait 0.5", "tap 500 120", "wait 2");
		Assert.Equal(typeof(PerkSkillMenu), View());
		run.Do("tap 490 945", "wait 1", "tap 320 320", "wait 0.5", "tap 320 520", "wait 0.5", "tap 320 320", "wait 0.5");
		// The final tap of the S-Perks step ends the tutorial and stores it as passed.
		Assert.True(UserData.Instance.data.PassPerkTutorial);
		Assert.DoesNotContain("PerkTutorial", run.Screen());

		// Back at the first perks: "Fortune" needs 5 stars (the bag has 2); its 3 crystals open it.
		run.Do("tap 85 930", "wait 1");
		Assert.Contains(Label("Locked"), Node(run.Screen(), "row_1"));
		run.Do("tap 250 625", "wait 2", "tap 320 250", "wait 1");
		Assert.Contains(Label("Spend 3 crystals on Fortune?"), Node(run.Screen(), "CrystalMessageBox"));
		run.Do("tap 190 360", "wait 1");
		Assert.Contains(Label("Unlocked"), Node(run.Screen(), "detail"));
		// 3 crystals - 3 for Fortune = 0.
		Assert.Equal(0, Count(45));
		run.Do("tap 500 120", "wait 2", "tap 510 50", "wait 2");
		string summary = Node(run.Screen(), "PerkSummaryMenu");
		Assert.Contains(Label("Your team has 50% more HP.\\n"), summary);
		Assert.Contains(Label("Your team heals 10% more.\\n"), summary);

		// The S-Perks' group costs 10 crystals: refused, its "Yes" goes to the shop.
		run.Do("tap 100 50", "wait 2", "tap 490 945", "wait 1", "tap 250 745", "wait 2", "tap 320 250", "wait 1");
		Assert.Contains(Label("Spend 10 crystals?"), run.Screen());
		run.Do("tap 190 360", "wait 1");
		Assert.Equal(typeof(InAppPurchaseMenu), View());

		UserData.Instance.Load();
		ChosePerkList chosen = UserData.Instance.data.ChosePerk;
		// Each chosen perk as TypeID-GroupID-SkillID.
		Assert.Equal(new[] { "1-0-1", "1-1-1" }, chosen.ListData.ConvertAll(p => p.TypeID + "-" + p.GroupID + "-" + p.SkillID));
		Assert.True(chosen.HaveSameInCrystalGroup(1, 1));
		Assert.False(chosen.HaveSameInCrystalGroup(0, 0));
		Assert.Equal(2, UserData.Instance.data.newPerkRegister.SearchByID(1, 0).IsNew);

		// The next level (as the team menu's Play starts it): "Tough" gives the team (HP 120 + 60) half again.
		SceneManager.instance.goScene(new LevelScene());
		run.Do("wait 8");
		// (120 + 60) x 1.5 = 270.
		Assert.Equal(270, ((LevelScene)SceneManager.instance.currentScene).playMaxHp);
	}
}
