/*
 * Holds the one in-memory player save (a Data object) and moves it between memory, PlayerPrefs and
 * merged cloud copies, and it also tracks which levels still show as new or as daily missions.
 * Save serializes data with JsonFx, wraps it with encryptSaveData and stores it under the "DWDATA"
 * key. Load reverses that, falls back to plain JSON, and then fills any null sub-objects with
 * defaults. IsConflicted decides whether two saves differ in progress, and Merge combines two
 * serialized saves field by field, usually keeping the larger progress. The level-marker methods
 * walk the LevelFlow content tree and keep NewLevelData and DailyMissionLevelData groups keyed by
 * group name, so data must be loaded or reset before they run.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using GalriVo.Net;
using GalriVo.Utility.Math;
using GalriVo.Utility;
using UnityEngine;

using JsonFx.Json;
using P31RestKit;

using ContentZlib;
using ICSharpCode.SharpZipLib.Zip;

using GalriVo.DropFramework;

/// <summary>
/// Singleton. The constructor is private, so every caller reaches the shared object through
/// Instance. The Instance getter also creates the Data and LoginData objects that the other methods
/// read without null checks.
/// </summary>
public class UserData {

    /// <summary>
    /// Backing store for Instance. It stays null until Instance is first read.
    /// </summary>
    private static UserData _instance;
    /// <summary>
    /// Logger tagged with the class name. Load, the conflict check and ValidateBagData use it for
    /// warnings and errors.
    /// </summary>
    private Printable printable;

    /// <summary>
    /// The whole persisted save. Load and Merge replace this object wholesale rather than editing
    /// it, so a reference to the old Data taken before Load no longer reflects the loaded save.
    /// </summary>
    public Data data;

    public Dictionary<uint, List<uint>> SuitToUnitLookup;

    /// <summary>
    /// Mirrored in PlayerPrefs under "ShowGear" by the EnableSpecialMode setter, and read back from
    /// there by CreateNewOrLoad.
    /// </summary>
    private bool _enableSpecialMode;
    
    /// <summary>
    /// Gate for Save and SaveOnQuit. While it is false, neither method writes anything, so the
    /// stored "DWDATA" string is left as it was.
    /// </summary>
    public bool EnterGame = false;
    public bool SyncFromCloud = false;
    public bool seedCloudSyncFinished = false;
    public bool platformCloudSyncFinished = false;
    
    public bool isSlidingMenuHidden = false;

    /// <summary>
    /// Created once in the constructor. It is not part of the serialized data, so it does not
    /// travel through Save, Load or Merge.
    /// </summary>
    public OTBSystem OTB;
    /// <summary>
    /// Source of the daily-mission server URL, the current time, the start day and the
    /// server-enabled flag used by the daily mission methods further down.
    /// </summary>
    public DailyDateTimeData dailyDateTime;
    public int EpisodeLevelDailyMissionStartDay;

    public Dictionary<string, DroppableLists> droppableList = new Dictionary<string, DroppableLists>();
    /// <summary>
    /// Set by the patch-check callbacks. Once it is false, Save(true) no longer subscribes to or
    /// starts the patch check, so the cloud SaveState call in CheckPatchSucceeded stops running for
    /// the rest of the session.
    /// </summary>
    public bool isLatestVersion = true;
    
    /// <summary>
    /// Only creates the helper objects. The Instance getter creates data itself, so calling this
    /// constructor alone leaves data null.
    /// </summary>
    private UserData(){
        printable = new Printable(this.GetType().Name);
        OTB = new OTBSystem();
        dailyDateTime = new DailyDateTimeData();
    }
    
    // This is the key for encrypting save data
    static readonly string ENCRYPT_SAVE_CODE_1 = "SAVE_DATA";
    /// <summary>
    /// Inserted as-is between the two Base64 parts of a saved string. decryptSaveData uses only its
    /// length to skip the prefix, and GetDataFromJSON searches for it to decide whether a string is
    /// wrapped.
    /// </summary>
    static readonly string ENCRYPT_SAVE_CODE_2 = "$S%5]0F#O!E=>E>!IGL_M+)E@";
    /// <summary>
    /// ShouldDisplayAds reports no ad while DelayBeforeNextAd is above zero. This default is the
    /// starting value of that countdown.
    /// </summary>
    public static readonly float DefaultDelayBeforeNextAd = 300.0f;
    public static float DelayBeforeNextAd = DefaultDelayBeforeNextAd;
	
	/// <summary>
	/// ShouldPerformCloudSaveOnPause resets DelayBeforeNextCloudSaveOnPause to this value after
	/// each trigger, whether or not a cloud save was actually started.
	/// </summary>
	public static readonly float DefaultTimeBeforeCloudSaveOnPause = 300.0f;
	public static float DelayBeforeNextCloudSaveOnPause = DefaultTimeBeforeCloudSaveOnPause;
    
    /// <summary>
    /// Lazily builds the singleton together with an empty Data and a LoginData. Because loginData
    /// is never null at this point, the first Load(string) can read a player id from it before the
    /// loaded data replaces it.
    /// </summary>
    public static UserData Instance {
        get
        {
            if (_instance == null) {
                _instance = new UserData();
                _instance.data = new Data();
                _instance.data.loginData = new LoginData();
            }
            
            return _instance;
        }
        private set
        {
        }
    }
    
    /// <summary>
    /// The setter writes "ShowGear" as 1 or 0 but does not call PlayerPrefs.Save. The value reaches
    /// disk on the next flush, for example Save(true) or SaveOnQuit.
    /// </summary>
    public bool EnableSpecialMode {
        get{ return _enableSpecialMode ; }
        set{ 
            PlayerPrefs.SetInt("ShowGear", (value == true ? 1 : 0));
            _enableSpecialMode = value ;
        }
    }
    
    // Reset Data
    public void resetData()
    {
        // Resets the existing data object in place to a fresh profile. Fields not assigned here,
        // such as loginData and TotalPlaytime, keep their current values.
        data.currentLevel = 16u;

        data.team_data = new TeamData();
		
		// Must follow the creation of team_data, because the selected team is read from the fresh
		// TeamData.
		data.teamUnitIds = data.team_data.GetSelectTeam();
        
        data.giftdatalist = new List<Gift>();

		data.bag_data = new BagData();
        
        // Runs after the bag is replaced, so the default units land in the new, empty bag rather
        // than the old one.
        data.bag_data.AddDefaultUnits();
		
		data.levelProgressData = new LevelProgress();
		data.levelDropCrystalList = new List<LevelDropCrystalData> ();
        data.NumberOfGachaPlayed = 0;
        
        // An existing GameSettings object is reset rather than replaced, so other holders of that
        // object see the reset values. ApplyVolumeSettings then pushes the volumes out in either
        // case.
        if(
            UserData.Instance.data.gameSettings == null
        )
        {
            UserData.Instance.data.gameSettings = new GameSettings();
        }
        else
        {
            UserData.Instance.data.gameSettings.Reset();
        }
        UserData.Instance.data.gameSettings.ApplyVolumeSettings();

        data.UITutorialState = 0;
        data.PassPerkTutorial = false;
        data.TutorialCrystal = false;
        data.TipBuyTV = true;
        data.TipDailyBonusAboutCloud = true;
        data.TipOTBBuff = true;

        data.IsFanAreaLocked = true;
        data.IsAdventureLocked = true;
        data.IsKidsLocked = true;
        data.PaidPackList = new Dictionary<string,bool>();
        data.TouchSlideNum = 0;
        data.ChosePerk = new ChosePerkList();
        data.newPerkRegister = new RegisterShowPerkNew();
        data.new_level_data = new NewLevelData();
        data.dailyMissionLevelData = new DailyMissionLevelData();
        data.PlayDailyMissionStartDay = 0;
        
        data.FirstTimeFanArea = false;
        data.FirstEnterAssignLevel = true;
        data.FirstEnterGHOLevel = true;
        data.PassSpeicalLevel = false;
        data.PassKidsFreeLevel = false;
        data.PassKidsLevel = false;
        data.PassSonicAdventureFreeLevel = false;
        data.PassSonicAdventureLevel = false;

        data.SortType = BagData.UnitSortType.RANK;
        
        data.LastShowRateTime = 0;
        data.LastShowUrlLinkTime = 0;
        data.ShowRateMessage = true;
        // Three slots, all false. This is the same default Load uses when the list is missing from
        // a save.
        data.ShowUrlLinkBox = new List<bool>() { false, false, false };

        // Cleared in place rather than replaced, unlike most of the fields above.
        data.gemSkinData.Clear();
        
        data.dailyBonus = new DailyBonusBox.DailyBonusData();
        NewsMenu.ShowBonusButton = false;
    }

    public UnitData getUnitByID(uint id)
    {
		// Thin wrapper. The lookup is done entirely by the bag data.
		return data.bag_data.GetUnitByID (id);
    }
    
    /// <summary>
    /// Restores the special-mode flag first, then loads the stored save only when forceCreate is
    /// false and "DWDATA" exists. With forceCreate true the current data is left untouched; this
    /// method does not reset it.
    /// </summary>
    public void CreateNewOrLoad(bool forceCreate)
    {
		if (PlayerPrefs.HasKey ("ShowGear")) {
			int v = PlayerPrefs.GetInt ("ShowGear");
			// Writes the field rather than the property so that restoring the flag does not write
			// "ShowGear" back to PlayerPrefs.
			_enableSpecialMode = (v == 0) ? false : true;
		}
        
        bool hasData = PlayerPrefs.HasKey("DWDATA");
        if(!forceCreate && hasData)
        {
            // load data here.
            Load();
        }
        
    }
	
	/// <summary>
	/// Reads "DWDATA", parses it with Load(string), merges the team stored separately in
	/// PlayerPrefs on top, and then runs Fixup. Fixup needs levelProgressData, which Load(string)
	/// guarantees unless it returned early on an empty string.
	/// </summary>
	public void Load()
	{
		if(PlayerPrefs.HasKey("DWDATA"))
		{
			string dataFromPref = PlayerPrefs.GetString("DWDATA");
			
			Load(dataFromPref);
			
			// The team kept under its own PlayerPrefs entry is merged into the freshly loaded
			// team, so team edits saved only there are not lost.
			Instance.data.team_data.Merge(TeamData.LoadFromPrefs());
            Instance.Fixup();
			
		} else {
			Instance.printable.W("No key PlayerPrefs[\"DWDATA\"]. Skipping load...");
		}
		
	}
	private void WaitForLoadFromCloud()
	{
	}

    /// <summary>
    /// Callback for a patch check started by Save(true). Both handlers are removed first so each
    /// check delivers exactly one result. If a patch is needed, isLatestVersion turns false and
    /// later saves skip the check. Otherwise a cloud save starts.
    /// </summary>
    private void CheckPatchSucceeded(bool needPatch)
    {
        GalriVo.SSCloudSavingHelper.CheckPatchSucceeded -= CheckPatchSucceeded;
        GalriVo.SSCloudSavingHelper.CheckPatchFailed -= CheckPatchFailed;

        if (needPatch)
        {
            isLatestVersion = false;
        }
        else
        {
            isLatestVersion = true;
            // Logs an analytics event when a cloud save is about to run while cloud sync is off.
            // The SaveState call below runs either way.
            if (!(GalriVo.SSCloudSavingGoogle.Instance.SyncWithCloud))
                GalriVo.FlurryBindings.LogEventParams("TrySaveWithoutLoad", "Background, Type");

            GalriVo.SSCloudSavingGoogle.Instance.SaveState(false);
        }
    }

    /// <summary>
    /// On failure, only the subscriptions are removed. isLatestVersion keeps its value, so the next
    /// Save(true) starts another check.
    /// </summary>
    private void CheckPatchFailed(string error)
    {
        GalriVo.SSCloudSavingHelper.CheckPatchSucceeded -= CheckPatchSucceeded;
        GalriVo.SSCloudSavingHelper.CheckPatchFailed -= CheckPatchFailed;
    }
    
	/// <summary>
	/// Quit-time save. It uses the same serialize-and-wrap path as Save but always flushes
	/// PlayerPrefs to disk and then merges into the seed cloud. Unlike Save, it does not run the
	/// storage-slot and doctor/companion list adjustments first.
	/// </summary>
	public static void SaveOnQuit()
	{
		
		if(!UserData.Instance.EnterGame)
		{
			return;
		}
		string json = JsonFx.Json.JsonWriter.Serialize(UserData.Instance.data) ;
		string encryptJson = encryptSaveData(json);
        SetPrefsDWData (encryptJson, true);
		
		GalriVo.SSCloudSavingSeed.MergeToSeedCloud();
	}
	
	/// <summary>
	/// With forceToDisk false, only the in-memory PlayerPrefs value is updated. With true,
	/// PlayerPrefs is flushed and, while isLatestVersion holds, a patch check starts whose success
	/// callback performs the cloud save.
	/// </summary>
	public void Save(bool forceToDisk = false)
	{
        if (!EnterGame)
            return;
        
        // fixup storage data
        if (UserData.Instance.data.bag_data.StorageSlot <= 0)
            UserData.Instance.data.bag_data.StorageSlot = BagData.StorageSlotDefaultSize;

        // fixup doctor/companion lists
        UserData.Instance.data.bag_data.FixupDoctorCompanionLists();
        
		// Serialized after the bag adjustments above, so the stored copy includes them.
		string json = JsonFx.Json.JsonWriter.Serialize(UserData.Instance.data) ;
		string encryptJson = encryptSaveData(json);

		SetPrefsDWData(encryptJson, false);
        if (forceToDisk)
        {
            PlayerPrefs.Save();

            if(isLatestVersion)
            {
                // The handlers are attached before CheckPatchVersion is called, so a result raised
                // during the call itself still reaches them.
                GalriVo.SSCloudSavingHelper.CheckPatchSucceeded += CheckPatchSucceeded;
                GalriVo.SSCloudSavingHelper.CheckPatchFailed += CheckPatchFailed;

                GalriVo.SSCloudSavingHelper.CheckPatchVersion();
            }
        }
	}
	
	/// <summary>
	/// Byte overload. It decodes UTF-8, which matches the bytes Merge returns, and then stores the
	/// result exactly like the string overload.
	/// </summary>
	public static void SetPrefsDWData(byte[] data, bool saveToDisk)
	{
		string strE=Encoding.UTF8.GetString(data);
		SetPrefsDWData(strE, saveToDisk);
	}
	
	public static void SetPrefsDWData(string data, bool saveToDisk)
	{
		// Overwrites any previous save under the same key. Without saveToDisk, the value is lost
		// if PlayerPrefs is never flushed.
		PlayerPrefs.SetString("DWDATA",data);
        
		if(saveToDisk)
		{
			PlayerPrefs.Save();
		}
	}
    
	/// <summary>
	/// Replaces Instance.data with the parsed save, then patches every sub-object the rest of the
	/// class reads without null checks. An empty input leaves the current data unchanged.
	/// </summary>
	public void Load(string json)
	{
		if (string.IsNullOrEmpty(json)) {
			printable.W("Skipping Userdata.Load() -- was given empty string.");
			return;
		}

		// The player id is captured before data is replaced. A save whose loginData is missing
		// then inherits the id from the session already in memory.
		string playerId = string.Empty;
		if (UserData.Instance.data.loginData != null && UserData.Instance.data.loginData.HasPlayerId()) {
			playerId = UserData.Instance.data.loginData.PlayerId;
		}

		try {
			// Tries the wrapped format first. Any exception there, such as a string shorter than
			// the prefix, invalid Base64 or bad JSON, falls through to parsing the input as plain
			// JSON. An exception from that second parse is not caught and leaves Load.
			string decryptedData = decryptSaveData (json);

			Instance.data = JsonReader.Deserialize<Data> (decryptedData);

		} catch (Exception e) {
			Instance.data = JsonReader.Deserialize<Data> (json);
		}

		if (Instance.data.loginData == null) {
			_instance.data.loginData = new LoginData ();

			if (!string.IsNullOrEmpty (playerId)) {
				// Copied back only when the fresh LoginData was needed and an id had been
				// captured.
				_instance.data.loginData.PlayerId = playerId;
			}
		}

        if (UserData.Instance.data.gameSettings == null)
        {
            UserData.Instance.data.gameSettings = new GameSettings();
        }
        UserData.Instance.data.gameSettings.ApplyVolumeSettings();

		// fix up any missing level progress
		if (Instance.data.levelProgressData == null) {
			// A missing progress object is created and immediately run through its own Fixup.
			_instance.data.levelProgressData = new LevelProgress();
			_instance.data.levelProgressData.Fixup ();
		}
		
		// With no team in the save, a new TeamData is created but teamUnitIds keeps whatever the
		// save held. With a team, the selection is recomputed and falls back to
		// TeamData.default_team if GetSelectTeam throws.
		if(Instance.data.team_data==null){
			
			Instance.data.team_data=new TeamData();
			
		} else {
			
			try{
				Instance.data.teamUnitIds = Instance.data.team_data.GetSelectTeam();
			} catch {
				Instance.data.teamUnitIds = TeamData.default_team;
			}
			
		}
		
        // Pending gifts never survive a load. The list is created empty or cleared, whatever the
        // save contained.
        if (Instance.data.giftdatalist == null)
        {
            Instance.data.giftdatalist = new List<Gift>();
        }
        else
        {
            Instance.data.giftdatalist.Clear();
        }
		
		if(data.ChosePerk == null){
			data.ChosePerk = new ChosePerkList();
		}

        if (data.newPerkRegister == null)
        {
            data.newPerkRegister = new RegisterShowPerkNew();
        }
		
		if(data.new_level_data == null)
		{
			data.new_level_data = new NewLevelData();
		}
		
		if(data.dailyMissionLevelData == null)
		{
			data.dailyMissionLevelData = new DailyMissionLevelData();
		}

        if (data.dailyBonus == null)
        {
            data.dailyBonus = new DailyBonusBox.DailyBonusData();
        }

        if (data.ShowUrlLinkBox == null)
        {
            data.ShowUrlLinkBox = new List<bool>() { false, false, false };
        }
		
		// The lock flags win over the pack list. If the adventure pack is unlocked but its
		// PaidPackList entry is missing or false, UpdatePaidPackList sets it to true. The kids
		// pack below is handled the same way.
		if(!data.IsAdventureLocked)
		{
			if(!data.PaidPackList.ContainsKey(LevelProgress.PACK_ADVENTURE) || !data.PaidPackList[LevelProgress.PACK_ADVENTURE])
			{
				UpdatePaidPackList(LevelProgress.PACK_ADVENTURE, true);
			}
		}
		
		if(!data.IsKidsLocked)
		{
			if(!data.PaidPackList.ContainsKey(LevelProgress.PACK_KIDS) || !data.PaidPackList[LevelProgress.PACK_KIDS])
			{
				UpdatePaidPackList(LevelProgress.PACK_KIDS, true);
			}
		}
	}

	/// <summary>
	/// Calls to this method are removed at compile time unless SEED_DEBUG is defined.
	/// </summary>
	[System.Diagnostics.Conditional("SEED_DEBUG")]
    public void Print()
    {
        string json = JsonFx.Json.JsonWriter.Serialize(Instance.data);
    }
    
    #region Bytes Data and Save/Load handling
    /// <summary>
    /// Output is Base64 of the UTF-8 bytes of ENCRYPT_SAVE_CODE_1, then ENCRYPT_SAVE_CODE_2
    /// unchanged, then Base64 of the JSON's UTF-8 bytes. For example, "SAVE_DATA" is 9 bytes and
    /// gives a 12-character first part, and the JSON "{}" gives "e30=" as the last part. No
    /// compression is applied here.
    /// </summary>
    public static string encryptSaveData(string sourceJson)
    {
        byte[] bytesData = Encoding.UTF8.GetBytes(sourceJson);
        string saveData = Convert.ToBase64String (Encoding.UTF8.GetBytes (ENCRYPT_SAVE_CODE_1))
                        + ENCRYPT_SAVE_CODE_2 
                        + Convert.ToBase64String (bytesData);
        return saveData;
    }
    
    protected static string decryptSaveData(string encryptJson)
    {
        // The prefix is skipped by length alone: 12 Base64 characters plus the length of
        // ENCRYPT_SAVE_CODE_2. Its content is not checked. A string shorter than that makes
        // Substring throw, and callers catch this to try plain JSON.
        int lenEncryptJson = Convert.ToBase64String (Encoding.UTF8.GetBytes (ENCRYPT_SAVE_CODE_1)).Length ;
        lenEncryptJson += ENCRYPT_SAVE_CODE_2.Length ;
        encryptJson = encryptJson.Substring(lenEncryptJson);
        
        byte[] bytesData = Convert.FromBase64String(encryptJson);
        
        // If decompression throws, the bytes are kept as decoded. Both zlib-compressed and
        // uncompressed payloads therefore come back as the same UTF-8 text.
        try{
            byte[] deCompressBytes = ContentZlib.CompressionHelper.DeCompress(bytesData);
            bytesData = deCompressBytes;
        } catch (Exception e){
        }
        
        return Encoding.UTF8.GetString(bytesData);
    }
    #endregion
	
	/// <summary>
	/// Returns true when the level has no content info or a crystal_limit of zero or less, which
	/// means no cap. Otherwise it checks recorded + count &lt;= limit. With limit 3 and 2 recorded,
	/// count 1 gives 3 &lt;= 3 (true) and count 2 gives 4 (false).
	/// </summary>
	public bool canDropMoreCrystal(uint level_id, int count = 1){
		InGameContentInfo info = ContentManager.instance.getLevelInfo(level_id);
		
		if(info == null){
			return true;
		}
		
		if(info.levelInfo.crystal_limit <= 0){
			return true;
		}
		
		int crystal_count = 0;
		LevelDropCrystalData levelStatus =  getLevelDropCrystalData(level_id);
		if(levelStatus != null){
			crystal_count = levelStatus.crystal;
		}
		
		if( (crystal_count + count) <= info.levelInfo.crystal_limit){
			return true;
		}
		return false;
		
	}
	
	/// <summary>
	/// All-or-nothing. If the whole crystal_count does not fit under the level's limit, nothing is
	/// recorded, and levels without a positive limit are never tracked. With limit 3 and 2
	/// recorded, dropping 2 records nothing.
	/// </summary>
	public void dropCrystalInLevel(uint level_id, int crystal_count){
		if(canDropMoreCrystal(level_id, crystal_count)){
			InGameContentInfo info = ContentManager.instance.getLevelInfo(level_id);
			if(info==null || info.levelInfo.crystal_limit <= 0){
				return;
			}
			
			LevelDropCrystalData levelStatus =  getLevelDropCrystalData(level_id);
			
			if(levelStatus == null){
				// First drop in this level: a zeroed entry is added to levelDropCrystalList, so
				// later lookups find and increment this same entry.
				levelStatus = new LevelDropCrystalData();
				levelStatus.level_id = level_id;
				levelStatus.crystal = 0;
				
				data.levelDropCrystalList.Add(levelStatus);
			}
			
			levelStatus.crystal += crystal_count;
			
		}
	}
	
	// return information about the number of crystal player dropped in that level
	public LevelDropCrystalData getLevelDropCrystalData(uint level_id){
		// A missing list is created empty here. This is why the caller's add in dropCrystalInLevel
		// can rely on the list existing.
		if(data.levelDropCrystalList==null){
			data.levelDropCrystalList = new List<LevelDropCrystalData>();
			return null;
		}
		
		
		// Linear search that returns the first entry whose level_id matches. dropCrystalInLevel
		// adds at most one entry per level, so later duplicates do not arise from that path.
		foreach(LevelDropCrystalData info in data.levelDropCrystalList){
			if(info.level_id == level_id){
				return info;
			}
		}
		return null;
	}

    /// <summary>
    /// Every gift goes into the bag the same way. Gifts with id 45 and main type CrystalCharacter
    /// are also counted so they can be charged against the current level's crystal limit.
    /// giftdatalist itself is not emptied here.
    /// </summary>
    public void AddGiftsToBag()
    {
        int numCrystals = 0;

        foreach (Gift gift in data.giftdatalist)
        {
            if (gift.GiftInfo.id == 45 && gift.GiftInfo.mainType == (uint)MainType.CrystalCharacter) 
            {
                data.bag_data.AddDroppedGift(gift.GiftInfo.mainType, gift.GiftInfo.subType, gift.GiftInfo.id);
                ++numCrystals;
            }
            else
            {
                data.bag_data.AddDroppedGift(gift.GiftInfo.mainType, gift.GiftInfo.subType, gift.GiftInfo.id);
            }
        }

        if (numCrystals > 0)
        {
            // Recorded through dropCrystalInLevel, so the count is applied only if all of it fits
            // within the current level's limit. The bag additions above have already happened
            // either way.
            UserData.Instance.dropCrystalInLevel(UserData.Instance.data.currentLevel, numCrystals);
        }
    }

    /// <summary>
    /// Shows two message boxes in sequence, each wrapped at 35 characters. The second opens when
    /// the first is destroyed. TutorialCrystal becomes true only when the second box's OK is
    /// pressed, so closing it another way lets the tutorial show again.
    /// </summary>
    public void CrystalTutorialIsHappen(string str1, string str2)
    {
        if (!data.TutorialCrystal && str1 != null)
        {
            // Nothing is shown once TutorialCrystal is set or when str1 is null.
            GalriVo.UIFramework.UIMessageBox box1 = new GalriVo.UIFramework.UIMessageBox(GalriVo.Utility.Text.WordWrap.Wrap(str1, 35), GalriVo.UIFramework.UIMessageBox.ShowButton.Ok);
            box1.SetOnDestoryCallback(delegate
            {
                GalriVo.UIFramework.UIMessageBox box2 = new GalriVo.UIFramework.UIMessageBox(GalriVo.Utility.Text.WordWrap.Wrap(str2, 35), GalriVo.UIFramework.UIMessageBox.ShowButton.Ok);
                box2.SetOnOK(delegate(GalriVo.UIFramework.UIObject obj2)
                {
                    data.TutorialCrystal = true;
                });
                box2.Start();
            });
            box1.Start();
        }
    }
    
    /// <summary>
    /// Returns true at the first difference found, cheapest checks first: list counts, then unit
    /// contents, suit ids, level progress, and finally the team's last-modified time. False means
    /// the two saves match on every compared field.
    /// </summary>
    public static bool IsConflicted(Data dataA, Data dataB)
    {
        // Check list counts.
        if( dataA.bag_data.DoctorUnit.Count != dataB.bag_data.DoctorUnit.Count 
        || dataA.bag_data.CompanionUnit.Count != dataB.bag_data.CompanionUnit.Count
        || dataA.bag_data.UserSuitList.Count != dataB.bag_data.UserSuitList.Count
        )
        {
            return true;
        }

        // Check for conflicting unit data.
        if (IsConflicted(dataA.bag_data.CompanionUnit, dataB.bag_data.CompanionUnit))
        {
            return true;
        }

        if (IsConflicted(dataA.bag_data.DoctorUnit, dataB.bag_data.DoctorUnit))
        {
            return true;
        }

        if (IsConflicted(dataA.bag_data.UserSuitList, dataB.bag_data.UserSuitList))
        {
            return true;
        }

        // Check for conflicting level progress data.
        if (LevelProgress.IsConflicted(dataA.levelProgressData, dataB.levelProgressData))
        {
            return true;
        }

        // Check for conflicting Team Data timestamps.
        if(dataA.team_data.LastModifiedTime != dataB.team_data.LastModifiedTime)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Indexes A by unit id, then requires every unit in B to be present with equal level, exp,
    /// last_attribute_modified and last_suit_modified. A missing id or any differing field counts
    /// as a conflict.
    /// </summary>
    public static bool IsConflicted(List<UnitData> dataA, List<UnitData> dataB)
    {
        if (dataA.Count != dataB.Count)
        {
            return true;
        }

        Dictionary<uint, UnitData> unitTableA = new Dictionary<uint, UnitData>();

        for (int i = 0; i < dataA.Count; ++i)
        {
            try
            {
                unitTableA.Add(dataA[i].id, dataA[i]);
            }
            catch (Exception e)
            {
                // A duplicate id in A is logged together with the entry already stored. The first
                // unit with that id stays in the table and is the one compared.
                Instance.printable.E("Trying to repeat add new:" + JsonWriter.Serialize(dataA[i]) + ", existing:" + JsonWriter.Serialize(unitTableA[dataA[i].id]));
            }
        }

        // Check for conflicts in equipment or attributes.
        for (int i = 0; i < dataB.Count; ++i)
        {
            UnitData unitA;
            
            if (unitTableA.TryGetValue(dataB[i].id, out unitA))
            {
                if (unitA.level != dataB[i].level
                || unitA.exp != dataB[i].exp
                || unitA.last_attribute_modified != dataB[i].last_attribute_modified
                || unitA.last_suit_modified != dataB[i].last_suit_modified)
                {
                    // conflict detected
                    return true;
                }
            }
            else
            {
                // conflict detected
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Order-sensitive: ids are compared position by position. A = [5, 7] and B = [7, 5] count as
    /// conflicting even though they hold the same suits.
    /// </summary>
    public static bool IsConflicted(List<UserSuitData> dataA, List<UserSuitData> dataB)
    {
        if (dataA.Count != dataB.Count)
        {
            return true;
        }

        List<uint> idsA = new List<uint>();
        for (int i = 0; i < dataA.Count; ++i)
        {
            idsA.Add(dataA[i].id);
        }

        List<uint> idsB = new List<uint>();
        for (int i = 0; i < dataB.Count; ++i)
        {
            idsB.Add(dataB[i].id);
        }

        for (int i = 0; i < idsA.Count; ++i)
        {
            if (idsA[i] != idsB[i])
            {
                return true;
            }
        }

        return false;
    }

	// compare the up-to-date value and then copy the earned values to the less up-to-date unit
    // this will fixup and decreases in level
	private static void CopyUnitData(UnitData src, ref UnitData dest)
	{
		// Equal levels keep the larger exp. A higher source level replaces id, level and exp. A
		// higher destination level leaves all three alone. For example, dest level 5 with exp 40
		// against src level 5 with exp 70 ends with exp 70.
		if (dest.level == src.level)
		{
			dest.exp = dest.exp > src.exp ? dest.exp : src.exp;
		}
        else if(src.level > dest.level)
        {
            dest.id = src.id;
            dest.level = src.level;
            dest.exp = src.exp;
        }

		// Attribute totals decide which side's stats are newer. For example, src points 4+2+3+1+2
		// = 12 against dest 10 copies src. On equal totals, the later last_attribute_modified
		// wins. get_total_bonus_points is copied but not counted in the total.
		int points = src.get_point + src.add_atk + src.add_heal + src.add_hp + src.get_bonus_point;
		int desttotal = dest.get_point + dest.add_atk + dest.add_heal + dest.add_hp + dest.get_bonus_point;
		
		// larger point value - assume more recent set of attribute data
		if ( points > desttotal || ( points == desttotal && src.last_attribute_modified > dest.last_attribute_modified) ) {
			dest.get_total_bonus_points = src.get_total_bonus_points;
			dest.get_bonus_point = src.get_bonus_point;
			dest.get_point = src.get_point;
			dest.add_hp = src.add_hp;
			dest.add_atk = src.add_atk;
			dest.add_heal = src.add_heal;
			dest.last_attribute_modified = src.last_attribute_modified;
		}
	}

    // INTEROPERABILITY
	// this function should run right after all device play data is loaded into Userdata for interop
    // this means the user's device data is always powerfully merged with the data saved in the cloud
    // this handles bringing data from a older versions up to date with the latest client if 1-2 updates were skipped
    public void Fixup()
    {
        // Only the level-progress step runs. It requires levelProgressData to be non-null, which
        // Load(string) guarantees.
        data.levelProgressData.Fixup();
        return;

	}

    /// <summary>
    /// Guarantees at least one doctor and one companion, resets any worn suit that the unit's
    /// content does not list back to that content's default suit, and removes units that
    /// ContentRule says cannot be held together. Units without content info keep their suit.
    /// </summary>
    public void ValidateBagData()
    {
        // Make sure that doctor companion have never played

        if (data.bag_data.DoctorUnit.Count == 0)
        {
            data.bag_data.AddNewUnit(BagData.DefaultDoctorID, false, false);
        }

        if (data.bag_data.CompanionUnit.Count == 0)
        {
            data.bag_data.AddNewUnit(BagData.DefaultCompanionID, false, false);
        }

        // Validate unit wear suits
        for (int i = 0; i < data.bag_data.DoctorUnit.Count; ++i)
        {
            UnitData unit = data.bag_data.DoctorUnit[i];

            InGameContentInfo unitContentInfo = ContentManager.instance.getContentInfo(unit.id, (uint)ContentType.Unit);

            if (unitContentInfo == null)
            {
                continue;
            }

            if (unitContentInfo.suits.Contains(unit.wear_suit) == false)
            {
                unit.WearSuit = unitContentInfo.defaultSuit;
            }
        }

        for (int i = 0; i < data.bag_data.CompanionUnit.Count; ++i)
        {
            UnitData unit = data.bag_data.CompanionUnit[i];

            InGameContentInfo unitContentInfo = ContentManager.instance.getContentInfo(unit.id, (uint)ContentType.Unit);

            if (unitContentInfo == null)
            {
                continue;
            }

            if (unitContentInfo.suits.Contains(unit.wear_suit) == false)
            {
                unit.WearSuit = unitContentInfo.defaultSuit;
            }
        }

        // Runs before the duplicate pass, so ChooseHighestRanked sees lists already adjusted by
        // the bag itself.
        data.bag_data.FixupDoctorCompanionLists();
        
        // Validate Doctor and Companion List to see if there is duplication.
        {
            List<UnitData> highestUnits = new List<UnitData>();
            // Builds a new list rather than filtering in place. The old and new counts are logged
            // before the bag's list is replaced.
            ChooseHighestRanked(data.bag_data.DoctorUnit,ref highestUnits);
            printable.W(string.Format("VALIDATE BAG: Old Doctor count {0}, new count {1}",data.bag_data.DoctorUnit.Count,highestUnits.Count));
            data.bag_data.DoctorUnit = highestUnits;
        }

        {
            List<UnitData> highestUnits = new List<UnitData>();
            ChooseHighestRanked(data.bag_data.CompanionUnit, ref highestUnits);
            printable.W(string.Format("VALIDATE BAG: Old companion count {0}, new count {1}", data.bag_data.CompanionUnit.Count, highestUnits.Count));
            data.bag_data.CompanionUnit = highestUnits;
        }
    }
    
    /// <summary>
    /// Merges the data from mergedata into basedata.
    /// Returns the encrypted byte data to be saved back into disk.
    /// </summary>
    /// <param name="basedata">Original data.</param>
    /// <param name="mergedata">Data to merge in.</param>
    /// <param name="mergeEncrypted">If set to <c>true</c> merge encrypted, else merge unencrypted.</param>
    public static byte[] Merge(byte[] basedata, byte[] mergedata, bool mergeEncrypted = true)
    {
        // Both inputs are UTF-8 strings in either the wrapped format or plain JSON. Any parse
        // failure yields null for that side instead of throwing.
        Printable printable = new Printable("[UserData.Merge]");

        string basestr = null;
        string mergestr = null;

        if (basedata != null)
        {
            basestr = Encoding.UTF8.GetString(basedata);
        }

        if (mergedata != null)
        {
            mergestr = Encoding.UTF8.GetString(mergedata);
        }
		
		Data basedataobj = null;
		Data mergedataobj = null;
		
		if (basestr != null)
		{
			try {
				string decryptedData = decryptSaveData(basestr);

				basedataobj = JsonReader.Deserialize<Data>(decryptedData);

			}catch(Exception e) {

				try {
					basedataobj = JsonReader.Deserialize<Data>(basestr);
				} catch {
					basedataobj = null;
				}
			}
		}

		if (mergestr != null)
		{
			// With mergeEncrypted false, the merge input is read only as plain JSON, and the
			// wrapped-format attempt is skipped.
			if(mergeEncrypted){
				try {
					string decryptedDataMerge = decryptSaveData(mergestr);
	
					mergedataobj = JsonReader.Deserialize<Data>(decryptedDataMerge);
	
				}catch(Exception e) {
	
					try {
						mergedataobj = JsonReader.Deserialize<Data>(mergestr);
					}catch(Exception e1){
						mergedataobj = null;
					}
				}
			}else{
				
				try {
					mergedataobj = JsonReader.Deserialize<Data>(mergestr);
				}catch(Exception e1){
					mergedataobj = null;
				}
				
			}
		}
        
        // merging failed, just return basedata since it has parse errors.
        if (mergedataobj == null)
        {
            // Without usable merge data, the base bytes are returned exactly as given, even when
            // they are null or unparsable.
            return basedata;
        }
		
        // base data could not be parsed, use the merge data as it is.
		if(basedataobj == null)
        {
			// the cloud merge json has no dailybonus 
			if(mergedataobj.dailyBonus == null)
			{
				mergedataobj.dailyBonus = new DailyBonusBox.DailyBonusData();	
			}
        	
            // Only reached when the base could not be parsed. The merge data is re-wrapped as it
            // stands, so the returned bytes always use the wrapped format.
            string mergedJson = JsonWriter.Serialize(mergedataobj);
            string encryptJson = encryptSaveData(mergedJson);
            
            return Encoding.UTF8.GetBytes(encryptJson);
        }
		
		if(basedataobj.loginData == null || !basedataobj.loginData.HasPlayerId())
		{
			// A base save without a player id takes the whole LoginData from the merge side.
			basedataobj.loginData = mergedataobj.loginData; 
		}

		// Merge in Doctors
        mergedataobj.bag_data.FixupDoctorCompanionLists();
        basedataobj.bag_data.FixupDoctorCompanionLists();

        foreach(UnitData mergeUnit in mergedataobj.bag_data.DoctorUnit)
        {
            // Merge units with no content info are skipped, so they are neither matched nor added.
            InGameContentInfo mergeContent = ContentManager.instance.getContentInfo(mergeUnit.id, (uint)ContentType.Unit);

            if(mergeContent == null)
            {
                continue;
            }

            bool foundSameQuality = false;

            for (int i = 0; i < basedataobj.bag_data.DoctorUnit.Count; ++i)
            {
                UnitData baseUnit = basedataobj.bag_data.DoctorUnit[i];
                InGameContentInfo baseContent = ContentManager.instance.getContentInfo(baseUnit.id, (uint)ContentType.Unit);

                if (baseContent == null)
                {
                    continue;
                }

                // canGetSameOne returning false marks the two units as mutually exclusive, and the
                // merge unit is folded into that base unit. A merge unit that matches no base unit
                // is appended.
                if (ContentRule.canGetSameOne(mergeContent, baseContent, false) == false)
                {
                    // For doctors, stats are taken over only when the merge unit's id is greater
                    // than the base unit's id. Otherwise only the suit below can change.
                    if(mergeUnit.id > baseUnit.id)
                    {
                        CopyUnitData(mergeUnit, ref baseUnit);
                    }

                    // Suit choice is independent of the stat choice. The newer last_suit_modified
                    // wins on either side.
                    if (mergeUnit.last_suit_modified > baseUnit.last_suit_modified)
                    {
                        baseUnit.WearSuit = mergeUnit.wear_suit;
                        baseUnit.last_suit_modified = mergeUnit.last_suit_modified;
                    }

                    foundSameQuality = true;
                    break;
                }
            }

            if (!foundSameQuality)
            {
                basedataobj.bag_data.DoctorUnit.Add(mergeUnit);
            }
        }

        foreach (UnitData mergeUnit in mergedataobj.bag_data.CompanionUnit)
        {
            InGameContentInfo mergeContent = ContentManager.instance.getContentInfo(mergeUnit.id, (uint)ContentType.Unit);

            if (mergeContent == null)
            {
                continue;
            }

            bool foundSameQuality = false;

            for (int i = 0; i < basedataobj.bag_data.CompanionUnit.Count; ++i)
            {
                UnitData baseUnit = basedataobj.bag_data.CompanionUnit[i];
                InGameContentInfo baseContent = ContentManager.instance.getContentInfo(baseUnit.id, (uint)ContentType.Unit);

                if (ContentRule.canGetSameOne(mergeContent, baseContent, false) == false)
                {
                    // For companions, the rule is level rather than id: stats are taken over when
                    // the merge unit's level is equal or higher.
                    if (mergeUnit.level >= baseUnit.level)
                    {
                        CopyUnitData(mergeUnit, ref baseUnit);
                    }

                    if (mergeUnit.last_suit_modified > baseUnit.last_suit_modified)
                    {
                        baseUnit.WearSuit = mergeUnit.wear_suit;
                        baseUnit.last_suit_modified = mergeUnit.last_suit_modified;
                    }

                    foundSameQuality = true;
                    break;
                }
            }

            if (!foundSameQuality)
            {
                basedataobj.bag_data.CompanionUnit.Add(mergeUnit);
            }
        }

        // Merge in Suits
        foreach(UserSuitData usd in mergedataobj.bag_data.UserSuitList)
        {
            // A suit from the merge side is appended only when the base bag reports room for it,
            // so limits on suits are enforced against the base bag.
            if (basedataobj.bag_data.canPutInBagMore(usd.id, (uint)ContentType.Suit, false, false) == true)
            {
                basedataobj.bag_data.UserSuitList.Add(usd);
            }
        }

        // Merge Tutorial State
        if (basedataobj.UITutorialState < mergedataobj.UITutorialState)
        {
		    basedataobj.UITutorialState = mergedataobj.UITutorialState;
        }
		
	    // Merge Tutorial State
        basedataobj.PassPerkTutorial |= mergedataobj.PassPerkTutorial; 
		
		if(basedataobj.team_data==null){
			basedataobj.team_data = new TeamData();
		}
		// A missing base team is created first, so the merge always has a target.
		basedataobj.team_data.Merge(mergedataobj.team_data);

        // Play time keeps the larger of the two values.
        if (basedataobj.TotalPlaytime < mergedataobj.TotalPlaytime)
        {
            basedataobj.TotalPlaytime = mergedataobj.TotalPlaytime;
        }

		// Runs after the team merge, so validation sees the combined team.
		basedataobj.ValidateTeamData();
		

        // Merge Level Progress
        basedataobj.levelProgressData = LevelProgress.Merge(basedataobj.levelProgressData, mergedataobj.levelProgressData);
        
        // Merge Paid Pack List ------------------------------------------------------
        // Dictionary "PaidPackList" is created since v1.1.1
        // Old data (v1.1.0) didn't have this dictionary.
        // Old version confused free pack and paid pack, init dictionary before merge.
        {
            //!------------------------------------FULL SAVED GAME COPY FROM GOOGLE PLAY -----------------------------------
            if (!basedataobj.PaidPackList.ContainsKey(LevelProgress.PACK_ADVENTURE))
            {
                // Old saves without entries are seeded from their lock flags before the OR merge
                // below. An unlocked pack with no entry therefore counts as paid.
                basedataobj.PaidPackList.Add(LevelProgress.PACK_ADVENTURE, !basedataobj.IsAdventureLocked);
            }

            if (!basedataobj.PaidPackList.ContainsKey(LevelProgress.PACK_KIDS))
            {
                basedataobj.PaidPackList.Add(LevelProgress.PACK_KIDS, !basedataobj.IsKidsLocked);
            }
            
            if (!mergedataobj.PaidPackList.ContainsKey(LevelProgress.PACK_ADVENTURE))
            {
                mergedataobj.PaidPackList.Add(LevelProgress.PACK_ADVENTURE, !mergedataobj.IsAdventureLocked);
            }

            if (!mergedataobj.PaidPackList.ContainsKey(LevelProgress.PACK_KIDS))
            {
                mergedataobj.PaidPackList.Add(LevelProgress.PACK_KIDS, !mergedataobj.IsKidsLocked);
            }
            
            // Lock flags are ANDed, so a pack unlocked on either side stays unlocked. For example,
            // base locked with merge unlocked gives unlocked.
            basedataobj.IsFanAreaLocked = basedataobj.IsFanAreaLocked && mergedataobj.IsFanAreaLocked;
            basedataobj.IsAdventureLocked = basedataobj.IsAdventureLocked && mergedataobj.IsAdventureLocked;
            basedataobj.IsKidsLocked = basedataobj.IsKidsLocked && mergedataobj.IsKidsLocked;
            
            //!------------------------------------------------------------------------------------ 
            foreach (KeyValuePair<string,bool> paidPackData in mergedataobj.PaidPackList)
            {
                if (basedataobj.PaidPackList.ContainsKey(paidPackData.Key))
                {
                    // Paid flags are ORed. A pack paid on either side stays paid, and entries
                    // present only on the merge side are added.
                    basedataobj.PaidPackList[paidPackData.Key] = basedataobj.PaidPackList[paidPackData.Key] | paidPackData.Value;
                }
                else
                {
                    basedataobj.PaidPackList.Add(paidPackData.Key, paidPackData.Value);
                }
            }
        }
        
        // Both one-time flags are ORed, so a migration or claim recorded on either side stays
        // recorded.
        basedataobj.DidMigrateGoogleSavedGame = basedataobj.DidMigrateGoogleSavedGame || mergedataobj.DidMigrateGoogleSavedGame;

		basedataobj.DidClaimSamsungGift = basedataobj.DidClaimSamsungGift || mergedataobj.DidClaimSamsungGift;
		
		// Merge in saved buyPowerList Data
		if (basedataobj.ChosePerk == null)
			basedataobj.ChosePerk = new ChosePerkList();

		if (mergedataobj.ChosePerk != null)
		{
			foreach(ChosePerkList.SavePerkData purchPower in mergedataobj.ChosePerk.UseCrystalBuyGroup)
			{
				// Perk purchases are unioned. A merge entry is added only when the base has none
				// with the same TypeID and GroupID.
				if(!basedataobj.ChosePerk.HaveSameInCrystalGroup(purchPower.TypeID, purchPower.GroupID))
				{
					basedataobj.ChosePerk.UseCrystalBuyGroup.Add(purchPower);
				}
			}
		}


        // Merge in New level data
        if (basedataobj.new_level_data == null)
            basedataobj.new_level_data = new NewLevelData();

         
        // The new-level and daily-mission data are only ensured to exist. The base side's values
        // are kept and the merge side's are not combined.
        if (basedataobj.dailyMissionLevelData == null)
        {
			basedataobj.dailyMissionLevelData = new DailyMissionLevelData();
        }

		// The team stored in this device's PlayerPrefs is merged last, so local team edits also
		// reach the returned save.
		basedataobj.team_data.Merge(TeamData.LoadFromPrefs());
        
        // The result is wrapped with encryptSaveData, matching what Load and the byte overload of
        // SetPrefsDWData expect.
        string finalJson = JsonWriter.Serialize(basedataobj);
        string encFinalJson = encryptSaveData(finalJson);
				
        return Encoding.UTF8.GetBytes(encFinalJson);
    }
    
    // Update pack after buying a pack
    public bool UpdatePaidPackList(string packName, bool isPaid)
    {
        // Returns false and changes nothing when the list is null. Otherwise it sets or adds the
        // entry, prints the paid-pack list for debugging, and returns true.
        if(null ==  data.PaidPackList)
        {
            return false;
        }
        
        if (data.PaidPackList.ContainsKey(packName))
        {
            data.PaidPackList[packName] = isPaid;
        }
        else 
        {
            data.PaidPackList.Add(packName, isPaid);
        }
        
        Data.DebugPrintConfiguration config;
        config = new Data.DebugPrintConfiguration();
        config.printPaidPacks = true;
        
        data.Print("UpdatePaidPackList", config);
        
        return true;
    }
    
    /// <summary>
    /// Looking up an unknown pack name adds a false entry for it. The lookup therefore changes
    /// data, and that entry is written on the next Save.
    /// </summary>
    public bool IsPaidPackByName(string packName)
    {
        if (null == data.PaidPackList)
        {
            return false;
        }
        
        if (data.PaidPackList.ContainsKey(packName))
        {
            return data.PaidPackList[packName];
        }
        
        data.PaidPackList.Add(packName, false);
        
        return data.PaidPackList[packName];
    }

    public static void Print(byte[] bytes, string source)
    {
    }

    /// <summary>
    /// Compiled out unless SEED_DEBUG is defined. GetDataFromJSON is called without a try block, so
    /// bad input throws here.
    /// </summary>
    [System.Diagnostics.Conditional("SEED_DEBUG")]
	public static void Print(string s, string source)
	{
		Data userData = GetDataFromJSON(s);
        if(userData != null)
        {
            Data.DebugPrintConfiguration config;
            config = new Data.DebugPrintConfiguration();
            config.printDoctors = true;
            config.printCompanions = true;
            config.printSuits = true;
            userData.Print(source, config);
        }
        else
        {
            Instance.printable.W("Could not decrypt UserData...");
        }
	}
	
	/// <summary>
	/// Idempotent. It finds or creates the group named after level.name, then adds an entry for
	/// each child id (as a string) that is not already present. Existing entries and their looked
	/// flags are left untouched.
	/// </summary>
	public void setupNewLevelGroup(LevelFlowContent.Level level)
	{
		NewLevelData newSeason = GetSeasonLevel(level.name);
		
		if(newSeason == null)
		{
			newSeason = new NewLevelData();
			newSeason.id = level.name;
			
			data.new_level_data.levels.Add(newSeason);
		}
		
		List<LevelFlowContent.Level> childLevels = level.getAllChildLevels();
		
		foreach(LevelFlowContent.Level childLevel in childLevels)
		{
			if(newSeason.levels.Find((NewLevelData lvl) => lvl.id == childLevel.id.ToString())==null)
			{
				NewLevelData newLevel = new NewLevelData();
                newLevel.id = childLevel.id.ToString();
				
				newSeason.levels.Add(newLevel);
			}
		}
	}
	
	/// <summary>
	/// Walks the top-level groups of LevelFlow content 1 and, for each, creates marker entries and
	/// marks already-seen levels as looked, dispatching on the group name's prefix. Group names
	/// built here, such as "Special Level##&lt;name&gt;", must match the names later passed to the
	/// lookup methods.
	/// </summary>
	public void initNewLevelData()
	{
        if (data.new_level_data == null)
        {
            data.new_level_data = new NewLevelData();
        }
        
		LevelFlowContent levelContentBase = (LevelFlowContent)ContentManager.instance.findContent(1,ContentType.LevelFlow);
        
        if(levelContentBase!=null && levelContentBase.level_flow!= null && levelContentBase.level_flow.levels != null)
        {
			
			foreach(LevelFlowContent.Level baseLvl in levelContentBase.level_flow.levels)
			{
				
				// Season groups: every unlocked level except the last is marked looked. The last
				// one is marked looked only when hasNextSeasonLevelProgressData finds unlocked
				// data for the previous season.
				if(baseLvl.name.StartsWith("Season"))
				{
					setupNewLevelGroup(baseLvl);
					NewLevelData newSeason = GetSeasonLevel(baseLvl.name);
					List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevels(baseLvl.name);
					
					if(unlockedLevels!=null && newSeason != null)
					{
						foreach(LevelFlowContent.Level childLevel in unlockedLevels)
						{
							
							NewLevelData newLevel = newSeason.levels.Find((NewLevelData lvl) => lvl.id == childLevel.id.ToString());
							
							if(newLevel != null && !newLevel.looked)
							{
								if(unlockedLevels[(unlockedLevels.Count-1)].id == childLevel.id)
								{
									if(hasNextSeasonLevelProgressData(baseLvl.name))
									{
										newLevel.looked = true;
									}
								}else{
									newLevel.looked = true;
								}
							}
							
						}
					}
					
					
				}else if(baseLvl.name.StartsWith("Special Level"))
				{
					foreach(LevelFlowContent.Level childLevel in baseLvl.levels)
					{
						
						LevelFlowContent.Level subSpecialLevel = new LevelFlowContent.Level();
						subSpecialLevel.id = childLevel.id;
						subSpecialLevel.name = childLevel.name;
						subSpecialLevel.selected = childLevel.selected;
						subSpecialLevel.levels = childLevel.levels;
						// Special-level children are stored as their own groups, named "Special
						// Level##" followed by the child's name. This is also the name matched
						// against the pack config's bind field.
						subSpecialLevel.name = "Special Level" + "##" + subSpecialLevel.name;
						
						setupNewLevelGroup(subSpecialLevel);
						
						NewLevelData newSpecialLevel = GetSeasonLevel(subSpecialLevel.name);
						
						LevelPackConfigContent packConfigContent = (LevelPackConfigContent)ContentManager.instance.findContent(ContentType.LevelPackConfig);
				        
			            if(packConfigContent == null)
			            {
							continue;
			            }
						
						LevelPackConfigContent.LevelPackData playPackData = packConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == LevelProgress.SPECIAL_LEVELS);
						
						if(playPackData == null)
						{
							continue;
						}
						
						LevelPackConfigContent.LevelPack_Data playArc = playPackData.packArc.Find((LevelPackConfigContent.LevelPack_Data n) => n.bind == subSpecialLevel.name);
						
						if(playArc == null)
						{
							continue;
						}
						
						// open_all == 1 marks every level in the group as looked. Otherwise, if
						// the group has not been played, the first unlocked level and the group
						// itself are set back to not looked.
						if(playArc.open_all == 1)
						{
							newSpecialLevel.levels.ForEach(
				                delegate(NewLevelData n)
				                {
				                    n.looked = true;
				                });
						}else{
							
							if(!data.levelProgressData.isSpecialPlayed(subSpecialLevel.name))
							{
								List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevelsWithSpecial(subSpecialLevel.name);
								
								if(unlockedLevels != null && unlockedLevels.Count>0)
								{
									NewLevelData unlockedLevel = GetNewLevelByID(subSpecialLevel.name, unlockedLevels[0].id.ToString());
									
									if(unlockedLevel != null)
									{
										newSpecialLevel.looked = false;
										unlockedLevel.looked = false;
									}
								}
								
							}
							
						}
						
						
					}
				}
				else if(baseLvl.name.StartsWith("Fan Levels"))
				{
					setupNewLevelGroup(baseLvl);	
					// Fan levels are processed only on the first pass. If the area is already
					// unlocked, all of its levels are marked looked. FirstTimeFanArea is set
					// either way, so later calls skip this branch.
					if(!data.FirstTimeFanArea)
					{
						if(!data.IsFanAreaLocked)
						{
							SetupFanAreaLevelLooked(LevelProgress.FAN_LEVELS);
						}
						data.FirstTimeFanArea = true;
					}
				}else if(baseLvl.name.StartsWith(LevelProgress.PREMIUM) || baseLvl.name.StartsWith(LevelProgress.KIDS))
				{
					
					string suffix = string.Empty;
					LevelPackConfigContent packConfigContent = (LevelPackConfigContent)ContentManager.instance.findContent(ContentType.LevelPackConfig);
			        
		            if(packConfigContent == null)
		            {
						// A missing pack config skips the whole group. The loop moves on to the
						// next top-level group.
						continue;
		            }
					
					
					List<LevelPackConfigContent.LevelPack_Data> packList = null;
					
					if(baseLvl.name.StartsWith(LevelProgress.PREMIUM))
					{
						// suffix is prepended to each child's name, giving group names like
						// "<PREMIUM>##<child name>" that must equal the pack entries' bind values.
						suffix = LevelProgress.PREMIUM + "##";
						LevelPackConfigContent.LevelPackData playPackData = packConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == LevelProgress.PREMIUM);
						if(playPackData == null)
						{
							continue;
						}
						packList = playPackData.packArc;
					}else{
						suffix = LevelProgress.KIDS + "##";
						LevelPackConfigContent.LevelPackData playPackData = packConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == LevelProgress.KIDS);
						if(playPackData == null)
						{
							continue;
						}
						packList = playPackData.packArc;
					}
					
					foreach(LevelFlowContent.Level childLevel in baseLvl.levels)
					{
						
						LevelFlowContent.Level subLevel = new LevelFlowContent.Level();
						subLevel.id = childLevel.id;
						subLevel.name = childLevel.name;
						subLevel.selected = childLevel.selected;
						subLevel.levels = childLevel.levels;
						subLevel.name = suffix + subLevel.name;
						
						setupNewLevelGroup(subLevel);
						
						NewLevelData newSubLevel = GetSeasonLevel(subLevel.name);
						
						LevelPackConfigContent.LevelPack_Data packArc = packList.Find((LevelPackConfigContent.LevelPack_Data n) => n.bind == subLevel.name);
						
						if(packArc == null)
						{
							continue;
						}
						
						if(packArc.open_all == 1)
						{
							newSubLevel.levels.ForEach(
				                delegate(NewLevelData n)
				                {
				                    n.looked = true;
				                });
						}else{
							if(!data.levelProgressData.isSpecialPlayed(subLevel.name))
							{
								List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevelsByData(subLevel.name, packList);
								
								if(unlockedLevels != null && unlockedLevels.Count>0)
								{
									NewLevelData unlockedLevel = GetNewLevelByID(subLevel.name, unlockedLevels[0].id.ToString());
									
									if(unlockedLevel != null)
									{
										newSubLevel.looked = false;
										unlockedLevel.looked = false;
									}
								}
								
							}
						}
						
					}
					
				}
			}   
		}
	}
	
	/// <summary>
	/// Despite the wording, this checks the previous season. "Season 3" splits into "Season" and 3,
	/// and the method returns true when GetUnlockedLevels("Season 2") is not null. Any name not of
	/// the form "Season &lt;int&gt;" returns false.
	/// </summary>
	private bool hasNextSeasonLevelProgressData(string seasonName)
	{
	    string[] seasons = seasonName.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
	    int outp = 0;
	    
	    if (seasons.Length == 2 && string.Compare(seasons[0], "Season") == 0 && int.TryParse(seasons[1], out outp)
	        && data.levelProgressData.GetUnlockedLevels(seasons[0] + " " + (outp-1)) != null)
	    {
	        
	        return true;
	    }
	    return false;
	}
	
	/// <summary>
	/// Linear search by group id that returns null when nothing matches. It reads
	/// data.new_level_data without a null check, so initNewLevelData or Load must have created it.
	/// </summary>
	public NewLevelData GetSeasonLevel(string season)
	{
		foreach(NewLevelData item in data.new_level_data.levels)
		{
			if(item.id == season)
			{
				return item;
			}
		}
		
		return null;
	}
	
	public NewLevelData GetNewLevelByID(string levelGroup, string levelID)
	{
		NewLevelData season = GetSeasonLevel(levelGroup);
		
		if(season != null)
		{
			// Level ids are stored as strings, so callers pass level.id.ToString() to match.
			return season.levels.Find((NewLevelData lvl) => lvl.id == levelID);
		}
		
		return null;
	}
	
	public void UpdateNewSeasonLevelLooked(string levelGroup)
	{
		NewLevelData newSeasonInfo = GetSeasonLevel(levelGroup);
		
		if(newSeasonInfo != null)
		{
			if(!newSeasonInfo.looked)
			{
				newSeasonInfo.looked = true;
			}
		}
	}
	
	/// <summary>
	/// Marks one level as looked. Once no unlocked level in the group is still new, the group
	/// itself is marked looked too.
	/// </summary>
	public void RemoveNewLevelByID(string levelGroup, string levelID)
	{
		NewLevelData level = GetNewLevelByID(levelGroup,  levelID);

		if(level != null)
		{
			if(!level.looked)
			{
				level.looked = true;
			}
		}
		
		if(!HasNewSeasonLevel(levelGroup))
		{
			UpdateNewSeasonLevelLooked(levelGroup);
		}

	}
	
	/// <summary>
	/// True if any unlocked level in the group has an entry not yet looked. The entry with id 18 is
	/// skipped, and int.Parse throws on any non-numeric id.
	/// </summary>
	public bool HasNewSeasonLevel(string levelGroup)
	{
        List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevels(levelGroup);
		
		if(unlockedLevels!=null)
		{
			foreach(LevelFlowContent.Level level in unlockedLevels)
			{
				NewLevelData levelData = GetNewLevelByID(levelGroup, level.id.ToString());
				
				if(levelData != null)
				{
					if(!levelData.looked &&  int.Parse(levelData.id) != 18)
					{
						return true;
					}
				}
				
			}
		}
		return false;
    }
    
	
	/// <summary>
	/// Same check as HasNewSeasonLevel, but it uses the special-level unlock list and has no id
	/// exception.
	/// </summary>
	public bool HasNewSeasonLevelWithSpecial(string levelGroup)
	{
        List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevelsWithSpecial(levelGroup);
		
		if(unlockedLevels!=null)
		{
			foreach(LevelFlowContent.Level level in unlockedLevels)
			{
				NewLevelData levelData = GetNewLevelByID(levelGroup, level.id.ToString());
				if(levelData != null)
				{
					if(!levelData.looked)
					{
						return true;
					}
				}
				
			}
		}
		
		return false;
    }
	
	/// <summary>
	/// type must equal PREMIUM or KIDS exactly, otherwise the result is false. The unlocked list
	/// comes from that pack's arcs, and the result is true if any of those levels is still not
	/// looked.
	/// </summary>
	public bool HasNewWithPremiumOrKids(string levelGroup, string type)
	{
		
		LevelPackConfigContent packConfigContent = (LevelPackConfigContent)ContentManager.instance.findContent(ContentType.LevelPackConfig);
        
        if(packConfigContent == null)
        {
			return false;
        }
        
        List<LevelFlowContent.Level> unlockedLevels = null;
        
		if(type.CompareTo(LevelProgress.PREMIUM) == 0)
		{
			LevelPackConfigContent.LevelPackData playPackData = packConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == LevelProgress.PREMIUM);
			if(playPackData == null)
			{
				return false;
			}
			unlockedLevels = data.levelProgressData.GetUnlockedLevelsByData(levelGroup, playPackData.packArc);
		}else if(type.CompareTo(LevelProgress.KIDS) == 0)
		{
			LevelPackConfigContent.LevelPackData playPackData = packConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == LevelProgress.KIDS);
			if(playPackData == null)
			{
				return false;
			}
			unlockedLevels = data.levelProgressData.GetUnlockedLevelsByData(levelGroup, playPackData.packArc);
		}else{
			return false;
		}
		
		if(unlockedLevels!=null)
		{
			foreach(LevelFlowContent.Level level in unlockedLevels)
			{
				NewLevelData levelData = GetNewLevelByID(levelGroup, level.id.ToString());
				if(levelData != null)
				{
					if(!levelData.looked)
					{
						return true;
					}
				}
				
			}
		}
		
		return false;
    }

	/// <summary>
	/// Marks every level in a fan-area group as looked. Names not starting with "Fan Levels" and
	/// unknown groups are ignored.
	/// </summary>
	public void SetupFanAreaLevelLooked(string season)
	{
		if(!season.StartsWith("Fan Levels"))
		{
			return;
		}
		
		NewLevelData newSeason = GetSeasonLevel(season);
		
		if(newSeason==null)
		{
			return;
		}
		
		foreach(NewLevelData item in newSeason.levels)
		{
			item.looked = true;
		}


	}
	
	// Daily mission functions
	
	public string GetDailyMissionServer()
	{
		return dailyDateTime.DailyMissionServerURL;
	}
	
	public int GetDailyMissionNowTime()
	{
		return dailyDateTime.getNowTimeSecounds();
	}
	
	public int GetDailyMissionStartTime()
	{
		return dailyDateTime.getDailyMissionStartTimeSeconds();
	}
	
	/// <summary>
	/// The read has side effects. When the server reports a positive day that differs from the
	/// stored one, the day is stored, every dailylooked flag is reset, and the markers are rebuilt.
	/// The day is stored before the rebuild, so the nested calls inside initDailyMissionLevelData
	/// see an unchanged day and do not start the rebuild again.
	/// </summary>
	public int GetDailyMissionStartDay()
	{
		int startDay = dailyDateTime.getDailyMissionStartDay();
		if(data.PlayDailyMissionStartDay != startDay &&  startDay > 0)
		{
			data.PlayDailyMissionStartDay = startDay;
			data.dailyMissionLevelData.ResetDailyLookedAllLevel();
			initDailyMissionLevelData();
		}
		return startDay;
	}

	public bool IsDailyMissionServerEnable()
	{
		return dailyDateTime.DailyMissionServerEnable;
	}
	
	/// <summary>
	/// Called with the server's answer. It sets the flag and the current time that later daily
	/// checks read.
	/// </summary>
	public void SetDailyMissionServerEnable(bool enable, int seconds)
	{
		dailyDateTime.DailyMissionServerEnable = enable;
		dailyDateTime.nowTimeSeconds = seconds;
	}
	
	/// <summary>
	/// Requires both the content's daily_mission_enable flag and the server flag. If either is
	/// missing or false, daily missions are off.
	/// </summary>
	public bool IsDailyMissionEnable()
	{
		DailyMissionConfigContent DMC = ContentManager.instance.findContent(ContentType.DailyMissionConfig) as DailyMissionConfigContent;
		if(DMC != null && DMC.daily_mission_enable && IsDailyMissionServerEnable())
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Looks up today's daily entry for level_id. The out value is null whenever the result is
	/// false, including when daily missions are disabled. This call can trigger the start-day reset
	/// in GetDailyMissionStartDay.
	/// </summary>
	public bool GetDailyLevelDataByLevelID(int level_id, out DailyMissionConfigContent.DailyLevelData daily_level_data)
	{	
		daily_level_data = null;
		DailyMissionConfigContent DMC = ContentManager.instance.findContent(ContentType.DailyMissionConfig) as DailyMissionConfigContent;
		if(DMC != null && DMC.daily_mission_enable && IsDailyMissionServerEnable())
		{
			DailyMissionConfigContent.DailyLevelData dailyLevelData = null;
			int startDay = GetDailyMissionStartDay();
			if(DMC.getDailyLevelDataByLevelID(startDay, level_id, out dailyLevelData))
			{
				daily_level_data = dailyLevelData;
				return true;
			}
		}
		
		return false;
	}
	
	public bool IsDailyLevelWithEnable(int level_id)
	{
		if(IsDailyMissionEnable())
		{
			DailyMissionConfigContent.DailyLevelData dailyLevelData = null;
			if(GetDailyLevelDataByLevelID(level_id, out dailyLevelData))
			{
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Daily-mission counterpart of setupNewLevelGroup. It finds or creates the group, then adds
	/// missing child entries by string id.
	/// </summary>
	public void createDailyMissionLevelGroup(LevelFlowContent.Level level)
	{
		DailyMissionLevelData newSeason = GetSeasonLevelFromDailyMissionData(level.name);
		
		if(newSeason == null)
		{
			newSeason = new DailyMissionLevelData();
			newSeason.id = level.name;
			
			data.dailyMissionLevelData.levels.Add(newSeason);
		}
		
		List<LevelFlowContent.Level> childLevels = level.getAllChildLevels();
		
		foreach(LevelFlowContent.Level childLevel in childLevels)
		{
			if(newSeason.levels.Find((DailyMissionLevelData lvl) => lvl.id == childLevel.id.ToString())==null)
			{
				DailyMissionLevelData newLevel = new DailyMissionLevelData();
                newLevel.id = childLevel.id.ToString();
				newSeason.levels.Add(newLevel);
			}
		}
	}
	
	/// <summary>
	/// Does nothing while daily missions are disabled. Otherwise it mirrors initNewLevelData but
	/// sets dailylooked, marking as looked only unlocked levels that are not daily levels today.
	/// Today's daily levels therefore stay highlighted.
	/// </summary>
	public void initDailyMissionLevelData()
	{
		if(!IsDailyMissionEnable())
		{
			return;
		}
		if (data.dailyMissionLevelData == null)
        {
            data.dailyMissionLevelData = new DailyMissionLevelData();
        }
        
		LevelFlowContent levelContentBase = (LevelFlowContent)ContentManager.instance.findContent(1,ContentType.LevelFlow);
        
        if(levelContentBase!=null && levelContentBase.level_flow!= null && levelContentBase.level_flow.levels != null)
        {
			
			foreach(LevelFlowContent.Level baseLvl in levelContentBase.level_flow.levels)
			{
				
				if(baseLvl.name.StartsWith("Season"))
				{
					createDailyMissionLevelGroup(baseLvl);
					DailyMissionLevelData newSeason = GetSeasonLevelFromDailyMissionData(baseLvl.name);
					List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevels(baseLvl.name);
					
					if(unlockedLevels!=null && newSeason != null)
					{
						foreach(LevelFlowContent.Level childLevel in unlockedLevels)
						{
							
							DailyMissionLevelData newLevel = newSeason.levels.Find((DailyMissionLevelData lvl) => lvl.id == childLevel.id.ToString());
							
							if(newLevel != null && !newLevel.dailylooked)
							{
                                if (!IsDailyLevelWithEnable((int)childLevel.id))
                                {
                                    newLevel.dailylooked = true;
                                }
							}
								
							
						}
					}
					
					
				}else if(baseLvl.name.StartsWith("Special Level"))
				{
					foreach(LevelFlowContent.Level childLevel in baseLvl.levels)
					{
						
						LevelFlowContent.Level subSpecialLevel = new LevelFlowContent.Level();
						subSpecialLevel.id = childLevel.id;
						subSpecialLevel.name = childLevel.name;
						subSpecialLevel.selected = childLevel.selected;
						subSpecialLevel.levels = childLevel.levels;
						subSpecialLevel.name = "Special Level" + "##" + subSpecialLevel.name;
						
						createDailyMissionLevelGroup(subSpecialLevel);
						
						DailyMissionLevelData newSpecialLevel = GetSeasonLevelFromDailyMissionData(subSpecialLevel.name);
						
						LevelPackConfigContent packConfigContent = (LevelPackConfigContent)ContentManager.instance.findContent(ContentType.LevelPackConfig);
				        
			            if(packConfigContent == null)
			            {
							continue;
			            }
						
						LevelPackConfigContent.LevelPackData playPackData = packConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == LevelProgress.SPECIAL_LEVELS);
						
						if(playPackData == null)
						{
							continue;
						}
						
						LevelPackConfigContent.LevelPack_Data playArc = playPackData.packArc.Find((LevelPackConfigContent.LevelPack_Data n) => n.bind == subSpecialLevel.name);
						
						if(playArc == null)
						{
							continue;
						}
						
						if(playArc.open_all == 1)
						{
							// With open_all, every non-daily level in the group is marked looked,
							// whether or not it is unlocked.
							foreach(DailyMissionLevelData lvl in newSpecialLevel.levels)
							{
								if(!IsDailyLevelWithEnable(int.Parse(lvl.id)))
								{
									lvl.dailylooked = true;
								}
							}
						}else{
							
							// The played and not-played branches below perform the same marking,
							// so for the daily flags the played state does not change the result.
							if(!data.levelProgressData.isSpecialPlayed(subSpecialLevel.name))
							{
								List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevelsWithSpecial(subSpecialLevel.name);
								
								if(unlockedLevels != null && unlockedLevels.Count>0)
								{
									foreach(LevelFlowContent.Level unlockedChild in unlockedLevels)
									{
										DailyMissionLevelData newLevel = newSpecialLevel.levels.Find((DailyMissionLevelData lvl) => lvl.id == unlockedChild.id.ToString());
										if(newLevel != null && !newLevel.dailylooked && !IsDailyLevelWithEnable((int)unlockedChild.id))
										{
											newLevel.dailylooked = true;
										}
									}
									
									DailyMissionLevelData dailyMissionLevel = GetDailyMissionLevelByID(subSpecialLevel.name, unlockedLevels[0].id.ToString());
									
									if(dailyMissionLevel != null && IsDailyLevelWithEnable(int.Parse(dailyMissionLevel.id)))
									{
									}
								}
								
							}else{
								
								List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevelsWithSpecial(subSpecialLevel.name);
								
								if(unlockedLevels != null && unlockedLevels.Count>0)
								{
									foreach(LevelFlowContent.Level unlockedChild in unlockedLevels)
									{
										DailyMissionLevelData newLevel = newSpecialLevel.levels.Find((DailyMissionLevelData lvl) => lvl.id == unlockedChild.id.ToString());
										if(newLevel != null && !newLevel.dailylooked && !IsDailyLevelWithEnable((int)unlockedChild.id))
										{
											newLevel.dailylooked = true;
										}
									}
									
									DailyMissionLevelData dailyMissionLevel = GetDailyMissionLevelByID(subSpecialLevel.name, unlockedLevels[0].id.ToString());
									if(dailyMissionLevel != null && IsDailyLevelWithEnable(int.Parse(dailyMissionLevel.id)))
									{
									}
								}
							}
							
						}
						
						
					}
				}
				else if(baseLvl.name.StartsWith("Fan Levels"))
				{
					// Unlike initNewLevelData, this fan-area step is not limited to the first run.
					// It repeats on every call while the area is unlocked.
					createDailyMissionLevelGroup(baseLvl);	
					if(!data.IsFanAreaLocked)
					{
						SetupFanAreaLevelDailyMissionLooked(LevelProgress.FAN_LEVELS);
					}
				}else if(baseLvl.name.StartsWith(LevelProgress.PREMIUM) || baseLvl.name.StartsWith(LevelProgress.KIDS))
				{
					
					string suffix = string.Empty;
					LevelPackConfigContent packConfigContent = (LevelPackConfigContent)ContentManager.instance.findContent(ContentType.LevelPackConfig);
			        
		            if(packConfigContent == null)
		            {
						continue;
		            }
					
					
					List<LevelPackConfigContent.LevelPack_Data> packList = null;
					
					if(baseLvl.name.StartsWith(LevelProgress.PREMIUM))
					{
						suffix = LevelProgress.PREMIUM + "##";
						LevelPackConfigContent.LevelPackData playPackData = packConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == LevelProgress.PREMIUM);
						if(playPackData == null)
						{
							continue;
						}
						packList = playPackData.packArc;
					}else{
						suffix = LevelProgress.KIDS + "##";
						LevelPackConfigContent.LevelPackData playPackData = packConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == LevelProgress.KIDS);
						if(playPackData == null)
						{
							continue;
						}
						packList = playPackData.packArc;
					}
					
					foreach(LevelFlowContent.Level childLevel in baseLvl.levels)
					{
						
						LevelFlowContent.Level subLevel = new LevelFlowContent.Level();
						subLevel.id = childLevel.id;
						subLevel.name = childLevel.name;
						subLevel.selected = childLevel.selected;
						subLevel.levels = childLevel.levels;
						subLevel.name = suffix + subLevel.name;
						
						createDailyMissionLevelGroup(subLevel);
						
						DailyMissionLevelData newSubLevel = GetSeasonLevelFromDailyMissionData(subLevel.name);
						
						LevelPackConfigContent.LevelPack_Data packArc = packList.Find((LevelPackConfigContent.LevelPack_Data n) => n.bind == subLevel.name);
						
						if(packArc == null)
						{
							continue;
						}
						
						// Same handling as the special-level branch, using the premium or kids
						// pack arcs to find unlocked levels.
						if(packArc.open_all == 1)
						{
							foreach(DailyMissionLevelData lvl in newSubLevel.levels)
							{
								if(!IsDailyLevelWithEnable(int.Parse(lvl.id)))
								{
									lvl.dailylooked = true;
								}
							}
						}else{
							if(!data.levelProgressData.isSpecialPlayed(subLevel.name))
							{
								List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevelsByData(subLevel.name, packList);
								
								if(unlockedLevels != null && unlockedLevels.Count>0)
								{
									foreach(LevelFlowContent.Level unlockedChild in unlockedLevels)
									{
										DailyMissionLevelData newLevel = newSubLevel.levels.Find((DailyMissionLevelData lvl) => lvl.id == unlockedChild.id.ToString());
										if(newLevel != null && !newLevel.dailylooked && !IsDailyLevelWithEnable((int)unlockedChild.id))
										{
											newLevel.dailylooked = true;
										}
									}
									
									DailyMissionLevelData dailyMissionLevel = GetDailyMissionLevelByID(subLevel.name, unlockedLevels[0].id.ToString());
									if(dailyMissionLevel != null && IsDailyLevelWithEnable(int.Parse(dailyMissionLevel.id)))
									{
									}
								}
								
							}else{
								
								List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevelsByData(subLevel.name, packList);
								
								if(unlockedLevels != null && unlockedLevels.Count>0)
								{
									foreach(LevelFlowContent.Level unlockedChild in unlockedLevels)
									{
										DailyMissionLevelData newLevel = newSubLevel.levels.Find((DailyMissionLevelData lvl) => lvl.id == unlockedChild.id.ToString());
										if(newLevel != null && !newLevel.dailylooked && !IsDailyLevelWithEnable((int)unlockedChild.id))
										{
											newLevel.dailylooked = true;
										}
									}
									
									DailyMissionLevelData dailyMissionLevel = GetDailyMissionLevelByID(subLevel.name, unlockedLevels[0].id.ToString());
									if(dailyMissionLevel != null && IsDailyLevelWithEnable(int.Parse(dailyMissionLevel.id)))
									{
									}
								}
							}
							
						}
						
					}
					
				}
			}   
		}
	}
	
	/// <summary>
	/// Linear search by group id over data.dailyMissionLevelData, which must already exist. Returns
	/// null when nothing matches.
	/// </summary>
	public DailyMissionLevelData GetSeasonLevelFromDailyMissionData(string season)
	{
		foreach(DailyMissionLevelData item in data.dailyMissionLevelData.levels)
		{
			if(item.id == season)
			{
				return item;
			}
		}
		
		return null;
	}
	
	public DailyMissionLevelData GetDailyMissionLevelByID(string levelGroup, string levelID)
	{
		DailyMissionLevelData season = GetSeasonLevelFromDailyMissionData(levelGroup);
		
		if(season != null)
		{
			return season.levels.Find((DailyMissionLevelData lvl) => lvl.id == levelID);
		}
		
		return null;
	}
	
	public void UpdateDailyMissionSeasonLevelLooked(string levelGroup)
	{
		DailyMissionLevelData newSeasonInfo = GetSeasonLevelFromDailyMissionData(levelGroup);
		
		if(newSeasonInfo != null)
		{
			if(!newSeasonInfo.dailylooked)
			{
				newSeasonInfo.dailylooked = true;
			}
		}
	}
	
	/// <summary>
	/// Only today's daily levels can be marked looked here, because other levels were already
	/// marked by the init pass. Once none of the group's unlocked levels remain unmarked, the group
	/// itself is marked.
	/// </summary>
	public void RemoveDailyMissionLevelByID(string levelGroup, string levelID)
	{
		if(!IsDailyMissionEnable())
		{
			return;
		}
		DailyMissionLevelData level = GetDailyMissionLevelByID(levelGroup, levelID);

		if(level != null)
		{
			if(!level.dailylooked)
			{
                // int.Parse assumes numeric level ids, as created by createDailyMissionLevelGroup
                // from level.id.
                if(IsDailyLevelWithEnable(int.Parse(levelID)))
                {
                    level.dailylooked = true;
                }
			}
		}
		
		if(!HasDailyMissionSeasonLevel(levelGroup))
		{
			UpdateDailyMissionSeasonLevelLooked(levelGroup);
		}

	}
	
	/// <summary>
	/// True while any unlocked level in the group still has dailylooked false.
	/// </summary>
	public bool HasDailyMissionSeasonLevel(string levelGroup)
	{
        List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevels(levelGroup);
		
		if(unlockedLevels!=null)
		{
			foreach(LevelFlowContent.Level level in unlockedLevels)
			{
				DailyMissionLevelData levelData = GetDailyMissionLevelByID(levelGroup, level.id.ToString());
				if(levelData != null)
				{
					if(!levelData.dailylooked)
					{
						return true;
					}
				}
				
			}
		}

		return false;
    }
    
	
	public bool HasDailyMissionSeasonLevelWithSpecial(string levelGroup)
	{
        List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevelsWithSpecial(levelGroup);
		
		if(unlockedLevels!=null)
		{
			foreach(LevelFlowContent.Level level in unlockedLevels)
			{
				DailyMissionLevelData levelData = GetDailyMissionLevelByID(levelGroup, level.id.ToString());
				if(levelData != null)
				{
					if(!levelData.dailylooked)
					{
						return true;
					}
				}
				
			}
		}
		
		return false;
    }
	
	public bool HasDailyMissionWithPremiumOrKids(string levelGroup, string type)
	{
		
		LevelPackConfigContent packConfigContent = (LevelPackConfigContent)ContentManager.instance.findContent(ContentType.LevelPackConfig);
        
        if(packConfigContent == null)
        {
			return false;
        }
        
        List<LevelFlowContent.Level> unlockedLevels = null;
        
		if(type.CompareTo(LevelProgress.PREMIUM) == 0)
		{
			LevelPackConfigContent.LevelPackData playPackData = packConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == LevelProgress.PREMIUM);
			if(playPackData == null)
			{
				return false;
			}
			unlockedLevels = data.levelProgressData.GetUnlockedLevelsByData(levelGroup, playPackData.packArc);
		}else if(type.CompareTo(LevelProgress.KIDS) == 0)
		{
			LevelPackConfigContent.LevelPackData playPackData = packConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == LevelProgress.KIDS);
			if(playPackData == null)
			{
				return false;
			}
			unlockedLevels = data.levelProgressData.GetUnlockedLevelsByData(levelGroup, playPackData.packArc);
		}else{
			return false;
		}
		
		if(unlockedLevels!=null)
		{
			foreach(LevelFlowContent.Level level in unlockedLevels)
			{
				DailyMissionLevelData levelData = GetDailyMissionLevelByID(levelGroup, level.id.ToString());
				if(levelData != null)
				{
					if(!levelData.dailylooked)
					{
						return true;
					}
				}
				
			}
		}
		
		return false;
    }
	
	public void SetupFanAreaLevelDailyMissionLooked(string season)
	{
		if(!season.StartsWith("Fan Levels"))
		{
			return;
		}
		
		DailyMissionLevelData newSeason = GetSeasonLevelFromDailyMissionData(season);
		
		if(newSeason==null)
		{
			return;
		}
		
		foreach(DailyMissionLevelData item in newSeason.levels)
		{
			if(!IsDailyLevelWithEnable(int.Parse(item.id)))
            {
                item.dailylooked = true;
            }
		}


	}
	
	/// <summary>
	/// Ignores the dailylooked flags. It returns true if any unlocked level in the group has a
	/// daily entry for today's start day. Reading the start day can reset and rebuild the daily
	/// markers.
	/// </summary>
	public bool HasDailySeasonLevel(string levelGroup)
	{
		DailyMissionConfigContent DMC = ContentManager.instance.findContent(ContentType.DailyMissionConfig) as DailyMissionConfigContent;
		if(DMC != null && DMC.daily_mission_enable && IsDailyMissionServerEnable())
		{
			{
				List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevels(levelGroup);
				if(unlockedLevels!=null)
				{
					DailyMissionConfigContent.DailyLevelData dailyLevelData = null;
					int startDay = GetDailyMissionStartDay();
					foreach(LevelFlowContent.Level level in unlockedLevels)
					{
						if(DMC.getDailyLevelDataByLevelID(startDay, (int)level.id, out dailyLevelData))
						{
							return true;
						}
					}
				}
			}
		}
		return false;
    }
    
	
	public bool HasDailySeasonLevelWithSpecial(string levelGroup)
	{
		DailyMissionConfigContent DMC = ContentManager.instance.findContent(ContentType.DailyMissionConfig) as DailyMissionConfigContent;
		if(DMC != null && DMC.daily_mission_enable && IsDailyMissionServerEnable())
		{
			{
				List<LevelFlowContent.Level> unlockedLevels = data.levelProgressData.GetUnlockedLevelsWithSpecial(levelGroup);
				if(unlockedLevels!=null)
				{
					DailyMissionConfigContent.DailyLevelData dailyLevelData = null;
					int startDay = GetDailyMissionStartDay();
					foreach(LevelFlowContent.Level level in unlockedLevels)
					{
						if(DMC.getDailyLevelDataByLevelID(startDay, (int)level.id, out dailyLevelData))
						{
							return true;
						}
					}
				}
			}
		}
		
		return false;
    }
	
	/// <summary>
	/// Same question as HasDailySeasonLevel, for a premium or kids group. type must equal PREMIUM
	/// or KIDS exactly, and the unlocked levels come from that pack's arcs.
	/// </summary>
	public bool HasDailyWithPremiumOrKids(string levelGroup, string type)
	{
		
		if(!IsDailyMissionServerEnable())
		{
			return false;
		}
		
		DailyMissionConfigContent DMC = ContentManager.instance.findContent(ContentType.DailyMissionConfig) as DailyMissionConfigContent;
		if(DMC == null || !DMC.daily_mission_enable)
		{
			return false;
		}
		
		LevelPackConfigContent packConfigContent = (LevelPackConfigContent)ContentManager.instance.findContent(ContentType.LevelPackConfig);
        
        if(packConfigContent == null)
        {
			return false;
        }
        
        List<LevelFlowContent.Level> unlockedLevels = null;
        
		if(type.CompareTo(LevelProgress.PREMIUM) == 0)
		{
			LevelPackConfigContent.LevelPackData playPackData = packConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == LevelProgress.PREMIUM);
			if(playPackData == null)
			{
				return false;
			}
			unlockedLevels = data.levelProgressData.GetUnlockedLevelsByData(levelGroup, playPackData.packArc);
		}else if(type.CompareTo(LevelProgress.KIDS) == 0)
		{
			LevelPackConfigContent.LevelPackData playPackData = packConfigContent.level_pack_list.Find((LevelPackConfigContent.LevelPackData n) => n.level_pack_name == LevelProgress.KIDS);
			if(playPackData == null)
			{
				return false;
			}
			unlockedLevels = data.levelProgressData.GetUnlockedLevelsByData(levelGroup, playPackData.packArc);
		}else{
			return false;
		}
		
		if(unlockedLevels!=null && IsDailyMissionServerEnable())
		{
			DailyMissionConfigContent.DailyLevelData dailyLevelData = null;
			int startDay = GetDailyMissionStartDay();
			foreach(LevelFlowContent.Level level in unlockedLevels)
			{
				if(DMC.getDailyLevelDataByLevelID(startDay, (int)level.id, out dailyLevelData))
				{
					return true;
				}
			}
		}

		return false;
    }

    /// <summary>
    /// Chooses the format by searching for ENCRYPT_SAVE_CODE_2. A hit after index 0, which is where
    /// the 12-character prefix puts it, means wrapped. Anything else is read as plain JSON. Parse
    /// errors are not caught, and the full input is written to the log.
    /// </summary>
    public static Data GetDataFromJSON(string json)
    {
        Debug.Log("Json:" + json);
        bool jsonUsed = json.IndexOf(ENCRYPT_SAVE_CODE_2) > 0 ? true : false;
        
        Data userData = null;
        
        if(jsonUsed) {
            userData = JsonReader.Deserialize<Data>(decryptSaveData(json));
        } else {
            userData = JsonReader.Deserialize<Data>(json);
        }
        
        return userData;
    }

    /// <summary>
    /// No ad while the delay countdown is positive. Also no ad when the fan area is unlocked and
    /// AdsDisplay is off. Every other case returns true.
    /// </summary>
    public static bool ShouldDisplayAds()
    {
        if (UserData.DelayBeforeNextAd > 0)
            return false;

        if (UserData.Instance == null || UserData.Instance.data == null)
            return false;

        if (!UserData.Instance.data.IsFanAreaLocked && !UserData.Instance.data.gameSettings.AdsDisplay) 
        {
            return false;
        }


        return true;
    }
    
    /// <summary>
    /// Use this after a successful purchase (get reward)
    /// save the IAP key into user data before to protect data
    /// </summary>
    /// <returns><c>true</c>, if paid pack was unlocked, <c>false</c> otherwise.</returns>
    /// <param name="sku">Sku.</param>
    public static bool UnlockPaidLevelPack(string sku)
    {
        // Delegates entirely to IAPLevelKeyData. The return value is that method's result.
        return IAPLevelKeyData.UnlockPaidLevelPack(sku);
    }

    // This function re-orders the incoming lists. It will ensure there are no cases where a low quality unit is added
    // just ahead of it's superior counterpart
    //
    // Example:
    // [1] will become [1]
    // [1,2,3] will become [3]
    // [3,2,1] will become [3]
    // [1,6,2,5,3,4] wwill become [3,4,6]
    private static void ChooseHighestRanked(IEnumerable<UnitData> units, ref List<UnitData> highestUnits)
    {
        // For each unit, compares against every unit already kept. When ContentRule.canGetSameOne
        // is false, the higher-level unit's progress is copied into the kept unit with
        // CopyUnitData and the new unit is not added. Units clashing with nothing are appended.
        // Kept units keep their list positions.
        foreach (UnitData unit in units)
        {
            InGameContentInfo unitInfo = ContentManager.instance.getContentInfo(unit.id, (uint)ContentType.Unit);

            bool addNew = true;

            for (int j = 0; j < highestUnits.Count; ++j)
            {
                UnitData otherUnit = highestUnits[j];
                InGameContentInfo otherUnitInfo = ContentManager.instance.getContentInfo(otherUnit.id, (uint)ContentType.Unit);

                // These cannot have the same [doctor ranking or companion position]
                if (ContentRule.canGetSameOne(unitInfo, otherUnitInfo) == false)
                {
                    if (otherUnit.level < unit.level)
                    {
                        Instance.printable.W(string.Format("Could not have src.id {0} and highest.id {1} together. Choosing higher source {0}", unit.id, otherUnit.id, unit.id));

                        CopyUnitData(unit, ref otherUnit);
                    }
                    else
                    {
                        Instance.printable.W(string.Format("Could not have src.id {0} and highest.id {1}. Keeping existing already highest ranked {1}", unit.id, otherUnit.id, otherUnit.id));
                    }

                    addNew = false;
                }
            }

            if (addNew == true)
            {
                highestUnits.Add(unit);
            }
        }
    }

	/// <summary>
	/// When the countdown has reached zero, a cloud save starts if the player is authenticated, and
	/// the countdown is then restarted from the default whether or not a save ran.
	/// </summary>
	public static void ShouldPerformCloudSaveOnPause()
	{
		if(UserData.DelayBeforeNextCloudSaveOnPause <= 0)
		{
			if(GalriVo.SSCloudSavingGoogle.Instance.IsAuthenticated)
		    {
				GalriVo.SSCloudSavingGoogle.Instance.SaveState(true);
			}
			UserData.DelayBeforeNextCloudSaveOnPause = UserData.DefaultTimeBeforeCloudSaveOnPause;
		}
	}
}
