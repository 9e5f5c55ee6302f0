/*
 * Holds the whole player save and keeps its team state consistent. The constructor fills in
 * new-player defaults, and teamUnitIds starts as the default team's own array. ValidateTeamData
 * repairs team_data against the units in bag_data, usually after a load, and then points
 * teamUnitIds at the selected team again. Print gathers the chosen parts of the pack list and the
 * bag into one string for DebugUtils.Log.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using GalriVo.DropFramework;
using GalriVo.Utility;

// The root of the player's save: UserData writes it as JSON (JsonFx) to PlayerPrefs["DWDATA"] and reads it back.
// A new Data is a new player's: the defaults below are the ones UserData.resetData gives.
public class Data
{
	// What Print writes.
	public class DebugPrintConfiguration
	{
		public bool printPaidPacks;
		public bool printDoctors;
		public bool printCompanions;
		public bool printSuits;
	}

	public BagData bag_data;
	public TeamData team_data;
	public uint[] teamUnitIds;
	public LevelProgress levelProgressData;
	public LoginData loginData;
	public GameSettings gameSettings;
	public List<Gift> giftdatalist;
	public List<LevelDropCrystalData> levelDropCrystalList;

	public uint currentLevel;
	public string selectedSeason;
	public string selectedSpPack;
	public int stageEarnedExp;
	public float incDropRate;

	public int UITutorialState;
	public bool PassPerkTutorial;
	public bool TutorialCrystal;
	public bool TipBuyTV;
	public bool TipDailyBonusAboutCloud;
	public bool TipOTBBuff;

	public bool IsFanAreaLocked;
	public bool IsAdventureLocked;
	public bool IsKidsLocked;
	public Dictionary<string, bool> PaidPackList;

	public bool FirstTimeFanArea;
	public bool FirstEnterAssignLevel;
	public bool FirstEnterGHOLevel;
	public bool PassSpeicalLevel;
	public string PassSpeicalLevelName;
	public bool PassKidsFreeLevel;
	public bool PassKidsLevel;
	public bool PassSonicAdventureFreeLevel;
	public bool PassSonicAdventureLevel;

	public ChosePerkList ChosePerk;
	public RegisterShowPerkNew newPerkRegister;
	public NewLevelData new_level_data;
	public DailyMissionLevelData dailyMissionLevelData;
	public int PlayDailyMissionStartDay;
	public DailyBonusBox.DailyBonusData dailyBonus;

	public BagData.UnitSortType SortType;
	public int TouchSlideNum;
	public List<uint> gemSkinData;
	public uint gemSkinIndex;

	public int LastShowRateTime;
	public int LastShowUrlLinkTime;
	public bool ShowRateMessage;
	public List<bool> ShowUrlLinkBox;

	public int NumberOfGachaPlayed;
	public int crystalPurchased;
	public double TotalPlaytime;
	public bool isCheating;
	public bool ForcePatchMode;
	public bool DidClaimSamsungGift;
	public bool DidMigrateGoogleSavedGame;

	public Data()
	{
		currentLevel = 16u;
		team_data = new TeamData();
		// GetSelectTeam returns TeamUnit[Index] itself, not a copy, so slot edits made through
		// teamUnitIds change the selected team inside team_data.
		teamUnitIds = team_data.GetSelectTeam();
		giftdatalist = new List<Gift>();
		bag_data = new BagData();
		levelProgressData = new LevelProgress();
		levelDropCrystalList = new List<LevelDropCrystalData>();
		gameSettings = new GameSettings();

		TipBuyTV = true;
		TipDailyBonusAboutCloud = true;
		TipOTBBuff = true;

		IsFanAreaLocked = true;
		IsAdventureLocked = true;
		IsKidsLocked = true;
		PaidPackList = new Dictionary<string, bool>();

		FirstEnterAssignLevel = true;
		FirstEnterGHOLevel = true;

		ChosePerk = new ChosePerkList();
		newPerkRegister = new RegisterShowPerkNew();
		new_level_data = new NewLevelData();
		dailyMissionLevelData = new DailyMissionLevelData();
		dailyBonus = new DailyBonusBox.DailyBonusData();

		SortType = BagData.UnitSortType.RANK;
		gemSkinData = new List<uint>();

		ShowRateMessage = true;
		// Three entries, all false to start.
		ShowUrlLinkBox = new List<bool>() { false, false, false };
	}

	// A saved list replaces the default one (UserData.Load gives the default back to a save without it).
	[OnDeserializing]
	void OnDeserializing(StreamingContext context)
	{
		ShowUrlLinkBox = null;
	}

	// Puts the team in use back in order: a team to use, every slot one of the player's units (0 if not), the
	// Doctor's slot holding one of the player's Doctors, and teamUnitIds the team in use.
	public void ValidateTeamData()
	{
		if (team_data == null)
		{
			team_data = new TeamData();
		}
		// A save with no teams gets one default team. default_team builds a fresh array on each
		// read, so no other team shares it.
		if (team_data.TeamUnit.Count == 0)
		{
			team_data.TeamUnit.Add(TeamData.default_team);
		}
		// An Index outside the list falls back to the first team, so the GetSelectTeam call at the
		// end cannot go out of range.
		if (team_data.Index < 0 || team_data.Index >= team_data.TeamUnit.Count)
		{
			team_data.Index = 0;
		}

		int teamSize = TeamData.default_team.Length;
		for (int t = 0; t < team_data.TeamUnit.Count; ++t)
		{
			uint[] team = team_data.TeamUnit[t];
			// Teams of another length are padded with zeros or cut to the default size. For
			// example, a 4-slot [doctor, companion, 0, 0] becomes 6 slots with two more zeros.
			// Array.Resize makes a new array, so it must be stored back into the list.
			if (team.Length != teamSize)
			{
				Array.Resize(ref team, teamSize);
				team_data.TeamUnit[t] = team;
			}

			// Slot 0 must hold a Doctor the bag owns. Otherwise it takes the bag's first Doctor,
			// or 0 when the bag has none.
			if (bag_data.GetUnitByID(BagData.UnitType.DOCTOR, team[0]) == null)
			{
				team[0] = bag_data.DoctorUnit.Count > 0 ? bag_data.DoctorUnit[0].id : 0u;
			}

			for (int i = 1; i < team.Length; ++i)
			{
				// Empty slots (0) stay as they are. A companion id the bag no longer holds is
				// cleared to 0.
				if (team[i] != 0 && bag_data.GetUnitByID(BagData.UnitType.COMPANION, team[i]) == null)
				{
					team[i] = 0;
				}
			}
		}

		// Reassigned because resizing may have replaced the selected team's array, which would
		// leave the old teamUnitIds pointing at a stale one.
		teamUnitIds = team_data.GetSelectTeam();
	}

	public void Print(string source, DebugPrintConfiguration config)
	{
		StringBuilder text = new StringBuilder();
		text.Append("[Data] ").Append(source);

		// A save without a pack list simply prints no packs.
		if (config.printPaidPacks && PaidPackList != null)
		{
			foreach (KeyValuePair<string, bool> pack in PaidPackList)
			{
				text.AppendFormat("\n  pack '{0}': {1}", pack.Key, pack.Value ? "paid" : "not paid");
			}
		}
		if (config.printDoctors)
		{
			AppendUnits(text, "doctor", bag_data.DoctorUnit);
		}
		if (config.printCompanions)
		{
			AppendUnits(text, "companion", bag_data.CompanionUnit);
		}
		if (config.printSuits)
		{
			foreach (UserSuitData suit in bag_data.UserSuitList)
			{
				text.AppendFormat("\n  suit {0}{1}", suit.id, suit.new_suit ? " (new)" : string.Empty);
			}
		}

		DebugUtils.Log(text.ToString());
	}

	static void AppendUnits(StringBuilder text, string kind, List<UnitData> units)
	{
		foreach (UnitData unit in units)
		{
			// get_point is shown as the unit's unspent ("free") attribute points, next to the
			// points already put into hp, atk and heal.
			text.AppendFormat("\n  {0} {1}: level {2}, exp {3}, suit {4}, points hp {5} atk {6} heal {7} free {8}",
				kind, unit.id, unit.level, unit.exp, unit.wear_suit, unit.add_hp, unit.add_atk, unit.add_heal, unit.get_point);
		}
	}
}
