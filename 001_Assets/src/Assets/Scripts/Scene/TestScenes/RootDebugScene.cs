/*
 * Debug menu scene whose buttons act directly on the saved player state, level progress, purchased
 * packs and the automated test player's settings. A layout file is loaded in Start, and its
 * buttons call the [UIMethod] handlers below by name. Most handlers play a click sound first, then
 * either change UserData.Instance straight away or wait for a Yes/OK in a UIMessageBox before
 * doing so. Handlers that persist their changes end with UserData.Instance.Save. Three named
 * button groups in the layout share one screen, and ShowGroup keeps only one of them visible at a
 * time.
 */
using UnityEngine;
using GalriVo;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.UIFramework;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using JsonFx.Json;
using P31RestKit;
using GalriVo.MonkeyFramework;

/**
 * Root debug scene provide direct access to debuging function
 */ 
public class RootDebugScene : Scene
{
	/// <summary>
	/// Names of the layout objects that ShowGroup switches between; each must match a node name in
	/// the loaded layout to be shown or hidden.
	/// </summary>
	private readonly string[] groupNames = new string[]{ "group1", "group2", "groupios" };
	private UIFrame mainFrame;

	public RootDebugScene() : base()
	{
		mainFrame = new UIFrame();
		// Registers this instance under the scene's name with UIEventBinder; this happens in the
		// constructor, before Start has loaded the layout.
		UIEventBinder.Register("RootDebugScene", this);
	}

	public override void HandleAddedToStage()
	{
		if(mainFrame != null)
		{
			// The frame is registered for touches only while the scene is on stage;
			// HandleRemovedFromStage undoes this, so the two calls stay paired.
			Futile.touchManager.AddSingleTouchTarget(mainFrame);
		}

		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		if(mainFrame != null)
		{
			Futile.touchManager.RemoveSingleTouchTarget(mainFrame);
		}

		base.HandleRemovedFromStage();
	}

	public override void Start()
	{
		// If the layout fails to load, the frame is never added as a child and no group is shown,
		// leaving the scene empty.
		if(mainFrame == null || !mainFrame.LoadFromFile("UI/TestScenes/RootDebug/RootDebugLayout", false))
		{
			return;
		}
		
		AddChild(mainFrame);
		UIText text = mainFrame.GetObjectByPath("playerid") as UIText;
		// Shows the server-assigned player id when login data has one, otherwise a placeholder
		// text.
		if(UserData.Instance.data.loginData.HasPlayerId())
		{
			text.Text = UserData.Instance.data.loginData.PlayerId;
		}
		else
		{
			text.Text = "No server assigned player id";
		}

        // Gives later level-progress handlers a season to work with when none has been chosen yet.
        if (UserData.Instance.data.selectedSeason == null)
            UserData.Instance.data.selectedSeason = "Season 7";

        // Starts with the first button group visible and the other two hidden.
        ShowGroup("group1");
	}

	/// <summary>
	/// Shared click sound played at the top of almost every handler.
	/// </summary>
	protected static void PlayButtonClick()
	{
		SeedSoundManager.PlaySound("35", 1f);
	}

	[UIMethod("LevelSelectClicked")]
	public void LevelSelectClicked(UIObject receiver)
	{
		PlayButtonClick();
		SceneManager.instance.goScene(new SelectLevelScene());
	}

	[UIMethod("PatchClicked")]
	public void PatchClicked(UIObject receiver)
	{
		PlayButtonClick();
		// PatchConfigScene reads this static field to know where to go next, so it must be set
		// before the scene switch.
		PatchConfigScene.nextScene = new MainFrameScene();
		SceneManager.instance.goScene(new PatchConfigScene());
	}

	[UIMethod("BlankClicked")]
	public void BlankClicked(UIObject receiver)
	{
		PlayButtonClick();
        // Adds 50 of item 45 to the bag and confirms it with an OK-only dialog.
        UserData.Instance.data.bag_data.AddItem(45u, 50, false);
        UIMessageBox messageDialog = new UIMessageBox("Crystals Given!", UIMessageBox.ShowButton.Ok);
		messageDialog.Start(false);
	}

	[UIMethod("PromotionCodeClicked")]
	public void PromotionCodeClicked(UIObject receiver)
	{
		PlayButtonClick();
		SceneManager.instance.goScene(new PromotionCodeTestScene());
	}

	[UIMethod("QuitApp")]
	public void QuitAppClicked(UIObject receiver)
	{
		PlayButtonClick();
		UIMessageBox messageDialog = new UIMessageBox("Quit app?", UIMessageBox.ShowButton.YesNo);
		// The app quits only on Yes; No just closes the dialog.
		messageDialog.SetOnYES((UIObject obj) =>
			{
				Application.Quit();
			});
		messageDialog.Start(false);
	}

	[UIMethod("MainMenuClicked")]
	public void MainMenuClicked(UIObject receiver)
	{
		PlayButtonClick();
		SceneManager.instance.goScene(new MainFrameScene());
	}

	[UIMethod("ResetUserDataClicked")]
	public void ResetUserDataClicked(UIObject receiver)
	{
		PlayButtonClick();
		UIMessageBox messageDialog = new UIMessageBox("This action will reset all saved data!", UIMessageBox.ShowButton.YesNo);
		messageDialog.SetOnYES((UIObject obj) =>
			{
				// Wipes the data first, then starts the default, fan and special seasons so the
				// fresh progress has playable seasons, and only then saves.
				UserData.Instance.resetData();
                UserData.Instance.data.levelProgressData.StartSeason("Season 7", true);
				UserData.Instance.data.levelProgressData.StartSeason(LevelProgress.FAN_LEVELS, true);
				UserData.Instance.data.levelProgressData.StartSeason(LevelProgress.SPECIAL_LEVELS, true);
				UserData.Instance.Save(true);
				// receiver is the button that was clicked, captured by the lambda, so its own
				// "text" child shows the result.
				UIText text = receiver.GetObjectByName("text") as UIText;
				text.Text = "Data Reset!";
				PopupMessageManager.instance.Reset();
			});
		messageDialog.Start(false);
	}

	[UIMethod("GiveMeItemsClicked")]
	public void GiveMeItemsClicked(UIObject receiver)
	{
		PlayButtonClick();

        // For each id, adds 50 to the first matching bag entry, or appends a new entry with count
        // 50 when none exists.
        uint[] consumables = new uint[] { 37,38,39,40,41,42,496,497,498,814,1311,1312 };
		
		foreach (uint id in consumables)
		{
			bool exist = false;
			foreach (ItemData itemData in UserData.Instance.data.bag_data.ItemList)
			{
				if (itemData.id == id)
				{
					itemData.count += 50;
					exist = true;
					break;
				}
			}

			if (!exist)
			{
				ItemData newItem = new ItemData();
				newItem.id = id;
				newItem.count = 50;
				UserData.Instance.data.bag_data.ItemList.Add(newItem);
			}
		}

        UserData.Instance.data.bag_data.AddItem(45u, 50, false);

		// Raises each companion and doctor whose unit content is found to that content's max_level
		// with zero exp; units without content stay unchanged.
		foreach (UnitData companion in UserData.Instance.data.bag_data.CompanionUnit)
		{
			UnitContent uc = ContentManager.instance.findContent(companion.id, ContentType.Unit) as UnitContent;
			if (uc != null)
			{
				companion.level = uc.max_level;
				companion.exp = 0;
			}
		}

		foreach (UnitData companion in UserData.Instance.data.bag_data.DoctorUnit)
		{
			UnitContent uc = ContentManager.instance.findContent(companion.id, ContentType.Unit) as UnitContent;
			if (uc != null)
			{
				companion.level = uc.max_level;
				companion.exp = 0;
			}
		}

		// Saved with false here, while the reset handlers above pass true.
		UserData.Instance.Save(false);
	}

	[UIMethod("ResetLevelProgress")]
	public void ResetLevelProgress(UIObject receiver)
	{
		PlayButtonClick();
		UIMessageBox messageDialog = new UIMessageBox("Reset Level Progress?", UIMessageBox.ShowButton.YesNo);
		messageDialog.SetOnYES((UIObject obj) =>
			{
				// Replaces the whole progress object, then starts the default season and unlocks
				// its next level, before starting the fan and special seasons.
				UserData.Instance.data.levelProgressData = new LevelProgress();
                UserData.Instance.data.levelProgressData.StartSeason("Season 7", true);
                UserData.Instance.data.levelProgressData.UnlockNext("Season 7");
				UserData.Instance.data.levelProgressData.StartSeason(LevelProgress.FAN_LEVELS, true);
				UserData.Instance.data.levelProgressData.StartSeason(LevelProgress.SPECIAL_LEVELS, true);
				UserData.Instance.Save(false);
				UIText text = receiver.GetObjectByName("text") as UIText;
				text.Text = "Progress reset!";
			});
		messageDialog.Start(false);
	}

    [UIMethod("UnlockAllLevels")]
	public void UnlockAllLevels(UIObject receiver)
	{
		PlayButtonClick();
			// The prompt and the unlock both use CurrentSeason, so the season named in the dialog
			// is the one that gets finished.
			UIMessageBox messageDialog = new UIMessageBox("Unlock All Levels of " + UserData.Instance.data.levelProgressData.ReNameSaesonName(UserData.Instance.data.levelProgressData.CurrentSeason)+ "??", UIMessageBox.ShowButton.YesNo);
			messageDialog.SetOnYES((UIObject obj) =>
				{
					UserData.Instance.data.levelProgressData.FinishSeasonDebug(UserData.Instance.data.levelProgressData.CurrentSeason);
					// After finishing the season, CheckNextSeason is run before saving.
					UserData.Instance.data.levelProgressData.CheckNextSeason();
					UserData.Instance.Save(false);
					UIText text = receiver.GetObjectByName("text") as UIText;
					text.Text = "Levels Unlocked!";
				});
			messageDialog.Start(false);
	}

	[UIMethod("MonkeyRandomDoctor")]
	public void MonkeyRandomDoctor(UIObject receiver)
	{
		PlayButtonClick();
		UIMessageBox messageDialog = new UIMessageBox("Let Monkey Randomize Doctors?", UIMessageBox.ShowButton.YesNo);
		// Yes turns the setting on and No turns it off, so answering either way sets the flag; the
		// same pattern is used by the next two handlers.
		messageDialog.SetOnYES((UIObject obj) =>
			{
				MonkeyController.RandomizeDoctors = true;
			});
		messageDialog.SetOnNO((UIObject obj) =>
			{
				MonkeyController.RandomizeDoctors = false;
			});
		messageDialog.Start(false);
	}

	[UIMethod("MonkeyRandomCompanion")]
	public void MonkeyRandomCompanion(UIObject receiver)
	{
		PlayButtonClick();
		UIMessageBox messageDialog = new UIMessageBox("Let Monkey Randomize Companions?", UIMessageBox.ShowButton.YesNo);
		messageDialog.SetOnYES((UIObject obj) =>
			{
				MonkeyController.RandomizeCompanions = true;
			});
		messageDialog.SetOnNO((UIObject obj) =>
			{
				MonkeyController.RandomizeCompanions = false;
			});
		messageDialog.Start(false);
	}

	[UIMethod("MonkeyPlaySameLevel")]
	public void MonkeyPlaySameLevel(UIObject receiver)
	{
		PlayButtonClick();
		UIMessageBox messageDialog = new UIMessageBox("Let Monkey Play Same Level Forever?", UIMessageBox.ShowButton.YesNo);
		messageDialog.SetOnYES((UIObject obj) =>
			{
				MonkeyController.PlaySameLevel = true;
			});
		messageDialog.SetOnNO((UIObject obj) =>
			{
				MonkeyController.PlaySameLevel = false;
			});
		messageDialog.Start(false);
	}

	/// <summary>
	/// Returns the text after the first "##", e.g. "abc##pack1": IndexOf gives 3, Substring starts
	/// at 5 with length 10 - 5 = 5, giving "pack1". A null name or one without "##" gives an empty
	/// string.
	/// </summary>
	public static string GetPackName(string name)
	{
		if (name == null)
			return string.Empty;

		int startIndex = name.IndexOf("##");

		if(startIndex == -1)
		{
			return string.Empty;
		}

		return name.Substring(startIndex + 2, name.Length - (startIndex + 2));
	}

    [UIMethod("UnlockFanArea")]
    public void UnlockFanArea(UIObject receiver)
    {
        PlayButtonClick();

        //unlock all IAPs
        LevelPackConfigContent content = (LevelPackConfigContent)ContentManager.instance.findContent(ContentType.LevelPackConfig);

        if (content == null)
            return;

        foreach (LevelPackConfigContent.LevelPackData levelPackData in content.level_pack_list)
        {
            // A null packArc leaves the method at once, so the flag change, save and dialog below
            // are not reached.
            if (levelPackData.packArc == null)
                return;

            foreach (LevelPackConfigContent.LevelPack_Data levelPackConfigData in levelPackData.packArc)
            {
                // A pack counts only when bind and paid_pack have the same non-empty name after
                // "##"; two empty names are skipped by the length check.
                if (GetPackName(levelPackConfigData.bind).Equals(GetPackName(levelPackConfigData.paid_pack)) && GetPackName(levelPackConfigData.paid_pack).Length > 0)
                {
                    UserData.UnlockPaidLevelPack(levelPackConfigData.purchase);
                }
            }
        }

        // The fan-area flag is cleared only after every pack list has been walked.
        UserData.Instance.data.IsFanAreaLocked = false;
        UserData.Instance.Save(true);

        //show completion message
        UIMessageBox messageDialog = new UIMessageBox("Unlock Fan Area Sonic Kids!", UIMessageBox.ShowButton.Ok);
        messageDialog.Start(false);
    }

    [UIMethod("LockKidsArea")]
	public void LockKidsArea(UIObject receiver)
	{
		PlayButtonClick();

        //lock all IAPs
		LevelPackConfigContent content = (LevelPackConfigContent)ContentManager.instance.findContent(ContentType.LevelPackConfig);

        if (content == null)
            return;

		foreach (LevelPackConfigContent.LevelPackData levelPackData in content.level_pack_list)
		{
			// As in UnlockFanArea, a null packArc ends the method before the save.
			if (levelPackData.packArc == null)
				return;

			foreach (LevelPackConfigContent.LevelPack_Data levelPackConfigData in levelPackData.packArc)
			{
				if (GetPackName(levelPackConfigData.bind).Equals(GetPackName(levelPackConfigData.paid_pack)) && GetPackName(levelPackConfigData.paid_pack).Length > 0)
				{
					// Marks each matching pack as not paid by its name after "##"; IsFanAreaLocked
					// is left as it is.
					UserData.Instance.UpdatePaidPackList(GetPackName(levelPackConfigData.bind), false);
				}
			}
		}

        UserData.Instance.Save(true);

        //show completion message
        UIMessageBox messageDialog = new UIMessageBox("Lock Sonic, Kids!", UIMessageBox.ShowButton.Ok);
        messageDialog.Start(false);
	}

	private InAppPurcahseHelper mIAPHelper = null;

	/// <summary>
	/// Creates the purchase helper on first use and reuses that same instance on every later call.
	/// </summary>
	private InAppPurcahseHelper IAPHelper
	{
		get
		{
			if (mIAPHelper == null)
			{
				mIAPHelper = InAppPurcahseHelper.CreateHelper();
			}
			return mIAPHelper;
		}
	}

	[UIMethod("ConsumeLevels")]
	public void ConsumeLevels(UIObject receiver)
	{
		PlayButtonClick();

		// The callbacks are set before ConsumeProducts is called, so its results are routed to
		// OnConsumeCompleted and OnConsumeFailed.
		IAPHelper.DoOnConsumeComplete = OnConsumeCompleted;
		IAPHelper.DoOnConsumeFailed = OnConsumeFailed;

		IAPHelper.ConsumeProducts(IAPLevelKeyData.PurchaseLevelPack);
	}

	private void OnConsumeCompleted(string sku)
	{
		DebugUtils.Log("ooooooooo OnConsumeCompleted : " + sku);
		// Each consumed sku has its level locked again.
		IAPLevelKeyData.LockLevel(sku);
	}

	private void OnConsumeFailed(string sku)
	{
		DebugUtils.Log("xxxxxxxxx OnConsumeFailed : " + sku);
	}

	[UIMethod("ToggleFPS")]
	public void ToggleFPS(UIObject receiver)
	{
		PlayButtonClick();
	}

	/// <summary>
	/// Shows only the group named toshow and hides the others. A name not in groupNames hides all
	/// three, and groups missing from the layout are skipped.
	/// </summary>
	private void ShowGroup(string toshow)
	{
		for(int i = 0;  i < groupNames.Length; i++)
		{
			UIObject obj = mainFrame.GetObjectByName(groupNames[i]);
			if(obj != null)
			{
				obj.MakeVisible( (groupNames[i] == toshow)?true:false );
			}
		}
	}

	[UIMethod("GroupOnePressed")]
	public void GroupOnePressed(UIObject receiver)
	{
		PlayButtonClick();
		ShowGroup("group1");
	}

	[UIMethod("GroupTwoPressed")]
	public void GroupTwoPressed(UIObject receiver)
	{
		PlayButtonClick();
		ShowGroup("group2");
	}

	[UIMethod("GroupIOSPressed")]
	public void GroupIOSPressed(UIObject receiver)
	{
		PlayButtonClick();
		ShowGroup("groupios");
	}

	[UIMethod("GiveAllDoctors")]
	public void GiveAllDoctors(UIObject receiver)
	{
		PlayButtonClick();
		// Replaces the doctor list with every doctor unit in content and leaves companions alone.
		// Pressing OK reloads through LoadingScene.
		GiveAllUnits(true, false);
		UIMessageBox messageDialog = new UIMessageBox("All Doctor's Given. Press OK to reload.", UIMessageBox.ShowButton.Ok);
		messageDialog.SetOnOK((UIObject obj) =>
			{
				SceneManager.instance.goScene(new LoadingScene());
			});
		messageDialog.Start(false);
	}

	[UIMethod("GiveAllCompanions")]
	public void GiveAllCompanions(UIObject receiver)
	{
		PlayButtonClick();
		GiveAllUnits(false, true);
		UIMessageBox messageDialog = new UIMessageBox("All Companions Given. Press OK to reload.", UIMessageBox.ShowButton.Ok);
		messageDialog.SetOnOK((UIObject obj) =>
			{
				SceneManager.instance.goScene(new LoadingScene());
			});
		messageDialog.Start(false);
	}

	/// <summary>
	/// Rebuilds the chosen unit lists from ContentManager.instance.ingameList. Each selected unit
	/// starts at its initLevel with zero exp.
	/// </summary>
	private void GiveAllUnits(bool giveDoctors, bool giveCompanions)
	{
		// Selected lists are replaced with empty ones first, so units already owned are dropped,
		// not merged.
		if(giveDoctors)
			UserData.Instance.data.bag_data.DoctorUnit = new List<UnitData>();

		if(giveCompanions)
			UserData.Instance.data.bag_data.CompanionUnit = new List<UnitData>();

		foreach(InGameContentInfo info in ContentManager.instance.ingameList)
		{
			if(info.mainType != (uint)ContentType.Unit)
				continue;
			
			// Inside this switch, continue moves on to the next content entry. Unit subtypes other
			// than doctor or companion, and kinds not asked for, never reach the code below.
			switch(info.subType)
			{
			case (uint)BagData.UnitType.DOCTOR:
				if(!giveDoctors)
					continue;
				break;

			case (uint)BagData.UnitType.COMPANION:
				if(!giveCompanions)
					continue;
				break;

			default:
				continue;
			}
				UnitData newUnit = new UnitData();
				newUnit.id = info.id;
				newUnit.level = info.initLevel;
				newUnit.exp = 0;
					
				if (info.subType == (uint)BagData.UnitType.DOCTOR)
					UserData.Instance.data.bag_data.DoctorUnit.Add(newUnit);
				else
					UserData.Instance.data.bag_data.CompanionUnit.Add(newUnit);

				// A positive defaultSuit is also added to the bag's suits.
				if (info.defaultSuit > 0)
				{
					UserData.Instance.data.bag_data.AddNewSuit(info.defaultSuit);
				}
		}
	}

    [UIMethod("TimingNoValidation")]
    public void TimingNoValidation(UIObject receiver)
    {
        PlayButtonClick();

        // Builds a separate Data object holding every doctor and companion unit, so the timing
        // never touches the player's real save.
        Data data = new Data();

        foreach (InGameContentInfo info in ContentManager.instance.ingameList)
        {
            if (info.mainType != (uint)ContentType.Unit)
                continue;

            if (info.subType != (uint)BagData.UnitType.DOCTOR && info.subType != (uint)BagData.UnitType.COMPANION)
                continue;

            UnitData newUnit = new UnitData();
            newUnit.id = info.id;
            newUnit.level = info.initLevel;
            newUnit.exp = 0;

            if (info.subType == (uint)BagData.UnitType.DOCTOR)
                data.bag_data.DoctorUnit.Add(newUnit);
            else
                data.bag_data.CompanionUnit.Add(newUnit);

            if (info.defaultSuit > 0)
            {
                data.bag_data.AddNewSuit(info.defaultSuit);
            }
        }

        // Only the ten serializations are timed; building the data above is left out, and the JSON
        // strings are discarded.
        Stopwatch stopwatch = Stopwatch.StartNew();

        for(int i = 0; i< 10; i++)
        {
            string jsonString = JsonWriter.Serialize(data);
        }
        
        stopwatch.Stop();


        // Shows the total for all ten runs in milliseconds, not the time per run.
        UIMessageBox messageDialog = new UIMessageBox("TimingNoValidation : " + stopwatch.ElapsedMilliseconds, UIMessageBox.ShowButton.Ok);
        messageDialog.Start(false);
    }

    [UIMethod("TimingWithValidation")]
    public void TimingWithValidation(UIObject receiver)
    {
        PlayButtonClick();

        Data data = new Data();

        // Fills the data the same way as TimingNoValidation, but walks the list by index.
        for(int i = 0; i < ContentManager.instance.ingameList.Count; i++)
        {
            InGameContentInfo info = ContentManager.instance.ingameList[i];

            if (info.mainType != (uint)ContentType.Unit)
                continue;

            if (info.subType != (uint)BagData.UnitType.DOCTOR && info.subType != (uint)BagData.UnitType.COMPANION)
                continue;

            UnitData newUnit = new UnitData();
            newUnit.id = info.id;
            newUnit.level = info.initLevel;
            newUnit.exp = 0;

            if (info.subType == (uint)BagData.UnitType.DOCTOR)
                data.bag_data.DoctorUnit.Add(newUnit);
            else
                data.bag_data.CompanionUnit.Add(newUnit);

            if (info.defaultSuit > 0)
            {
                data.bag_data.AddNewSuit(info.defaultSuit);
            }
        }

        Stopwatch stopwatch = Stopwatch.StartNew();
        for (int i = 0; i < 10; i++)
        {
            string jsonString = JsonWriter.Serialize(data);
        }
        stopwatch.Stop();

        UIMessageBox messageDialog = new UIMessageBox("TimingWithValidation : " + stopwatch.ElapsedMilliseconds, UIMessageBox.ShowButton.Ok);
        messageDialog.Start(false);
    }

    [UIMethod("ToggleFanAreaUnlock")]
    public void ToggleFanAreaUnlock(UIObject receiver)
    {
        bool LOCKED = true;

        PlayButtonClick();
        // XOR with true flips the flag on each press. The change is not saved here, so it stays
        // only in memory.
        UserData.Instance.data.IsFanAreaLocked ^= LOCKED;

        UIMessageBox messageDialog = new UIMessageBox("Fan Area is now " + (UserData.Instance.data.IsFanAreaLocked ?"LOCKED":"UNLOCKED"), UIMessageBox.ShowButton.Ok);
        messageDialog.Start(false);
    }

	[UIMethod("iCloudStatusCheck")]
	public void iCloudStatusCheck(UIObject receiver)
	{
		PlayButtonClick();

		string message = string.Empty;

		// Always shows the not-available message.
		message = "This feature is not available for this platform.";

		UIMessageBox messageDialog = new UIMessageBox(message, UIMessageBox.ShowButton.Ok);
		messageDialog.Start(false);
	}

	[UIMethod("DeleteP31CloudFile")]
	public void DeleteP31CloudFile(UIObject receiver)
	{

		PlayButtonClick();

		UIMessageBox messageDialog = new UIMessageBox("This feature is not available on this platform.", UIMessageBox.ShowButton.Ok);
		messageDialog.Start(false);
	}

	[UIMethod("DeleteDWDATA")]
	public void DeleteDWDATA(UIObject receiver)
	{
		PlayButtonClick();
		UIMessageBox messageDialog = new UIMessageBox("Delete PlayerPrefs['DWDATA']?", UIMessageBox.ShowButton.YesNo);
		messageDialog.SetOnYES((UIObject obj) =>
			{
				// Removes only the PlayerPrefs key; the data already loaded in UserData.Instance
				// is not changed here.
				PlayerPrefs.DeleteKey("DWDATA");
			});
		messageDialog.Start(false);
	}

	[UIMethod("DeleteDWDATABACKUP")]
	public void DeleteDWDATABACKUP(UIObject receiver)
	{
		PlayButtonClick();
		UIMessageBox messageDialog = new UIMessageBox("Delete PlayerPrefs['DWDATABACKUP']?", UIMessageBox.ShowButton.YesNo);
		messageDialog.SetOnYES((UIObject obj) =>
			{
				// As above, only the backup key is deleted, and only after Yes.
				PlayerPrefs.DeleteKey("DWDATABACKUP");
			});
		messageDialog.Start(false);
	}
}
