/*
 * Runs the startup loading screen. It patches content, loads game data, builds the drop tables,
 * then logs the player in and hands off to the tutorial or the main scene. Start loads the layout
 * and calls StartPatch. The patch callback NotifyPatchProgress then either waits for cloud data
 * through WaitGPGLoading or goes straight to LoadResources, whose progress LoadingProgressCallBack
 * tracks until LoadResourcesComplete builds the suit lookup and droppable lists. After that, the
 * StartTheGame UI method subscribes Update so login runs on the next frame and branches to
 * LoginSuccess or LoginFail. The patch and load phases share m_TotalFiles and the progress
 * widgets, and several steps add and remove handlers on Futile's per-frame SignalUpdate.
 */
using System;
using UnityEngine;
using GalriVo;
using P31.ContentPatching;
using System.Diagnostics;
using GalriVo.DoctorWho.Config;
using GalriVo.DoctorWho;
using GalriVo.UIFramework;
using GalriVo.Text;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Tools;
using GalriVo.Utility;
using GalriVo.Effects;
using TabtaleLogClient;
using GalriVo.Utility.MapData;
using System.Collections.Generic;
using P31RestKit;

public class LoadingScene : Scene
{
    /// <summary>
    /// Highest loading-variation index that GetLoadingVariation keeps; any roll above it falls back
    /// to 0.
    /// </summary>
    const int id_common_string_loading_variation_count = 22;
    /// <summary>
    /// Exclusive upper bound of the random roll in GetLoadingVariation, so rolls run 0 to 29. With
    /// the count of 22, the seven rolls 23 to 29 collapse to 0, which makes 0 the most frequent
    /// result.
    /// </summary>
    const int string_loading_variation_max = 30;

    /// <summary>
    /// Times the whole load from Start until LoadingProgressCallBack sees the last file, where it
    /// is stopped and set to null.
    /// </summary>
    Stopwatch sw;

    /// <summary>
    /// File total shared by both phases. StartPatch sets it to 0 and patch callbacks raise it to
    /// each nonzero total. LoadResources then resets it to -1 so the first content callback's
    /// remaining count becomes the total.
    /// </summary>
    int m_TotalFiles = -1;

    UIFrame m_LoadingFrame;

    /// <summary>
    /// Set only at the end of LoadResourcesComplete; StartTheGame ignores taps until it is true.
    /// </summary>
    bool m_LoadingComplete;

    UIText m_ProgressText;
    UIText m_PatchMessage;
    UIText m_PatchPlayerId;
    UIText m_PatchSocialId;
    UIObject m_ProgressUI;
    UISprite m_ProgressBar;

    /// <summary>
    /// Highest content-load fraction shown so far, held so the bar never moves backwards when the
    /// remaining count grows.
    /// </summary>
    float PreviousProgress;
    /// <summary>
    /// Set by EnterDoctorWhoMainMenu during Start; the progress callbacks only reveal progress
    /// items once it is true.
    /// </summary>
    bool m_FinishShowingLogo;

    /// <summary>
    /// Last variation picked by GetLoadingVariation, reused every frame until EllipsesText signals
    /// that a new one may be rolled.
    /// </summary>
    int m_LoadingVariation = 0;

    readonly Printable printable;

    /// <summary>
    /// Screen.sleepTimeout saved in Start and restored at the end of LoadResourcesComplete, so the
    /// device stays awake only while patching and loading.
    /// </summary>
    int m_previousSleepTimeout;

    public LoadingScene ()
    {
        // Registered under the same name that End unregisters, which lets UI methods such as
        // StartTheGame be bound to this instance.
        UIEventBinder.Register ("LoadingScene", this);

        m_LoadingFrame = new UIFrame ();

        // Tagged with the runtime type name for the warning and error output written later.
        printable = new Printable(this.GetType().Name);
    }

    public static void onGUI()
    {
    }

    // Use this for initialization
    public override void Start()
    {
        // Started before anything else so the measured time covers layout, patching and content
        // loading.
        sw = Stopwatch.StartNew();

        SceneManager.instance.setSceneAlign(SceneManager.SceneHorizonalAlign.Center, SceneManager.SceneVerticalAlign.Bottom);

        // Everything below, including patching, runs only when the layout file loads; otherwise
        // the scene stays empty.
        if (m_LoadingFrame != null && m_LoadingFrame.LoadFromFile("UI/LoadingMenu/LoadingMenu"))
        {
            AddChild(m_LoadingFrame);

            m_ProgressText = m_LoadingFrame.GetObjectByName("progress") as UIText;
            m_PatchMessage = m_LoadingFrame.GetObjectByName("patch_message") as UIText;
            m_PatchPlayerId = m_LoadingFrame.GetObjectByName("patch_playerid") as UIText;
            m_PatchSocialId = m_LoadingFrame.GetObjectByName("patch_socialid") as UIText;

            m_ProgressBar = m_LoadingFrame.GetObjectByPath("progress_bar.bar") as UISprite;
            m_ProgressUI = m_LoadingFrame.GetObjectByName("progress_bar");

            // Progress text, patch message and bar stay hidden until a progress callback shows
            // them.
            ShowProgressItems(false);

            UISprite start_up_wallpaper = m_LoadingFrame.GetObjectByPath("start_up.galaxy") as UISprite;
            if (start_up_wallpaper != null)
            {
                // Only heights strictly between 950 and 1136 are scaled. For example, a height of
                // 1024 gives rp = 1024 / 1136 ≈ 0.90, so a 640 by 1136 sprite becomes about 577 by
                // 1024 and keeps its aspect ratio.
                if (SceneManager.instance.deviceScreenHeight > 950f && SceneManager.instance.deviceScreenHeight < 1136f)
                {
                    float w = start_up_wallpaper.Sprite.width;
                    float h = start_up_wallpaper.Sprite.height;

                    float rp = SceneManager.instance.deviceScreenHeight / 1136f;

                    start_up_wallpaper.SetRectSize(0, 0, w * rp, h * rp);
                }
            }
            // Saved before disabling sleep so LoadResourcesComplete can put the previous setting
            // back.
            m_previousSleepTimeout = Screen.sleepTimeout;
            Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;

            // Runs before StartPatch, so m_FinishShowingLogo is already set when the patch
            // callbacks check it.
            EnterDoctorWhoMainMenu();

            StartPatch();
        }
    }

    public override void End()
    {
        // Unloads the images behind the three start-up sprites before the forced resource unload;
        // a path that is missing or not a sprite is skipped.
        UIObject logo = m_LoadingFrame.GetObjectByPath("start_up.galaxy");
        if (logo != null)
        {
            UISprite logoSprite = logo as UISprite;
            if (logoSprite != null)
            {
                Futile.atlasManager.ActuallyUnloadAtlasOrImage(logoSprite.ImageSource, false);
            }
        }
        logo = m_LoadingFrame.GetObjectByPath("start_up.game_title.title");
        if (logo != null)
        {
            UISprite logoSprite = logo as UISprite;
            if (logoSprite != null)
            {
                Futile.atlasManager.ActuallyUnloadAtlasOrImage(logoSprite.ImageSource, false);
            }
        }
        logo = m_LoadingFrame.GetObjectByPath("start_up.game_title.enter.startbg");
        if (logo != null)
        {
            UISprite logoSprite = logo as UISprite;
            if (logoSprite != null)
            {
                Futile.atlasManager.ActuallyUnloadAtlasOrImage(logoSprite.ImageSource, false);
            }
        }

        Futile.atlasManager.ForceUnloadResources();

        // Matches the registration made in the constructor.
        UIEventBinder.Unregister("LoadingScene");

        base.End();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        if (m_LoadingFrame != null)
        {
            // The touch target added here is removed in HandleRemovedFromStage, so the frame
            // receives touches only while it is on stage.
            Futile.touchManager.AddSingleTouchTarget(m_LoadingFrame);
        }
    }

    public override void HandleRemovedFromStage()
    {
        if (m_LoadingFrame != null)
        {
            Futile.touchManager.RemoveSingleTouchTarget(m_LoadingFrame);
        }

        base.HandleRemovedFromStage();
    }

    protected void StartPatch()
    {
        // Subscribed before start is called, so any progress raised from start already reaches the
        // handler.
        ContentPatchProxy.notifyProgress += NotifyPatchProgress;
        ContentPatchProxy.instance.start();
        
        // Set to 0 rather than -1 so NotifyPatchProgress can tell at completion whether any
        // nonzero total was ever reported.
        m_TotalFiles = 0;
        // OnDownloading animates the wait text every frame until the first patch callback removes
        // it; OnShowingPleaseWait records that it is subscribed.
        Futile.instance.SignalUpdate += OnDownloading;
        OnShowingPleaseWait = true;
    }

    void OnDownloading()
    {
        if (m_FinishShowingLogo)
        {
            m_ProgressText.MakeVisible();
        }

        if (m_ProgressText != null)
        {
            // Variation 0 shows the please-wait string. Any other value picks the numbered loading
            // string, so 5 gives id_common_string_loading_variation5. Both are followed by the
            // animated ellipses.
            int loadingVariation = GetLoadingVariation();
            if (loadingVariation == 0)
            {
                m_ProgressText.Text = Localization.GetString("id_common_string_please_wait") + EllipsesText.GetText();
            }
            else
            {
                m_ProgressText.Text = Localization.GetString("id_common_string_loading_variation" + loadingVariation.ToString()) + EllipsesText.GetText();
            }
        }
    }

    public void NotifyPatchProgress(int progressLoaded, int progressTotal, string file)
    {
        // A total of 0 marks completion, so only nonzero totals are remembered.
        if (progressTotal != 0)
            m_TotalFiles = progressTotal;
        // The first callback of any kind stops the per-frame wait text, because progress or
        // completion text takes over from here.
        if (OnShowingPleaseWait)
        {
            Futile.instance.SignalUpdate -= OnDownloading;
            OnShowingPleaseWait = false;
        }
        // On completion the message reads download complete only if some earlier callback had a
        // nonzero total; otherwise it is cleared. The bar is filled either way.
        if (progressTotal == 0)
        {
            if (m_TotalFiles > 0)
                m_PatchMessage.LocID = "id_loadingmenu_download_complete";
            else
                m_PatchMessage.Text = string.Empty;
            m_ProgressBar.scaleX = 1f;
            // Unsubscribed here so later patch notifications cannot start resource loading a
            // second time.
            ContentPatchProxy.notifyProgress -= NotifyPatchProgress;

            // A successful patch marks the data as latest before choosing between the cloud-save
            // and direct paths.
            if( ContentPatchProxy.instance.isCurrentPatchSuccess() )
            {
                UserData.Instance.isLatestVersion = true;
                bool enableGPGCloudSave = false;
                // Cloud loading is used only when the stored value is exactly 2; a missing key or
                // any other value goes straight to LoadResources.
                if (PlayerPrefs.HasKey("EnableGoogleCloudSave"))
                {
                    enableGPGCloudSave = (PlayerPrefs.GetInt("EnableGoogleCloudSave") == 2);
                }
                if (enableGPGCloudSave)
                {
                    // Defers LoadResources until WaitGPGLoading sees the cloud data finish or the
                    // scene is paused.
                    OnGPGAuthenticateFinished(Social.localUser.authenticated);
                } else
                {
                    LoadResources();
                }
            }
            else
            {
                // A failed patch still loads resources, but does not mark the data as latest.
                LoadResources();
            }
        }
        else
        {
            if (m_FinishShowingLogo)
                ShowProgressItems(true);
            // The localized pattern receives the loaded count and the total count as its two
            // format arguments.
            m_ProgressText.Text = String.Format(Localization.GetString("id_loadingmenu_download_progress"), progressLoaded, progressTotal) + EllipsesText.GetText();
            

            // For example, 3 of 12 files gives 0.25. A negative total skips the division and keeps
            // the bar full.
            float progress = 1;
            if (progressTotal > 0)
            {
                progress = (float)progressLoaded / progressTotal;
            }

            if (m_ProgressBar != null)
                m_ProgressBar.scaleX = progress;
        }        
    }

    protected void LoadResources()
    {
        // Achievement sign-in starts without holding up content loading. A stored don't-ask value
        // other than 0 suppresses the prompt, a missing key allows it, and an already signed-in
        // player only syncs.
        if (!GameAchievement.IsAuthenticated)
        {
            bool enableAuth = true;
            if (PlayerPrefs.HasKey("google_pgp_dont_ask_again"))
            {
                enableAuth = (PlayerPrefs.GetInt("google_pgp_dont_ask_again") == 0 ? true : false);
            }
            if (enableAuth)
            {
                GameAchievement.Authenticate((success)=>{ 
                    if (success)
                    {
                        GameAchievement.SyncAchievementServer();
                    }
                });
            }
        }  else
        {
            GameAchievement.SyncAchievementServer();
        }

        // Subscribed before queuing and load so every progress report reaches
        // LoadingProgressCallBack.
        ContentManager.notifyProgress += LoadingProgressCallBack;

        // Queues the unit of every owned doctor and companion plus the default units, then the
        // suit each doctor and companion wears; the same id can be queued more than once.
        foreach (UnitData da in UserData.Instance.data.bag_data.DoctorUnit)
        {
            ContentManager.instance.addLoadFile(da.id, ContentType.Unit, true);
        }
        foreach (UnitData dc in UserData.Instance.data.bag_data.CompanionUnit)
        {
            ContentManager.instance.addLoadFile(dc.id, ContentType.Unit, true);
        }
        foreach (uint d in UserData.Instance.data.bag_data.default_unit)
        {
            ContentManager.instance.addLoadFile(d, ContentType.Unit, true);
        }

        foreach (UnitData du in UserData.Instance.data.bag_data.DoctorUnit)
        {
            uint suitId = du.wear_suit;
            ContentManager.instance.addLoadFile(suitId, ContentType.Suit, true);
        }

        foreach (UnitData du in UserData.Instance.data.bag_data.CompanionUnit)
        {
            uint suitId = du.wear_suit;
            ContentManager.instance.addLoadFile(suitId, ContentType.Suit, true);
        }

        // Queues a unit for each fragment type; FragementType() is called again for the length and
        // the element on every pass.
        for (uint i = 0; i < UnitFragment.FragementType().Length; ++i)
        {
            ContentManager.instance.addLoadFile(UnitFragment.FragementType()[i], ContentType.Unit, true);
        }

        // Unit 45 is queued unconditionally, and LoadResourcesComplete exempts it from the unit
        // subtype filter.
        ContentManager.instance.addLoadFile(45, ContentType.Unit, true);



        // Config content types are queued by type alone, with no id.
        ContentManager.instance.addLoadFile(ContentType.LevelFlow, true);
        ContentManager.instance.addLoadFile(ContentType.Config, true);
        ContentManager.instance.addLoadFile(ContentType.PackConfig, true);
        ContentManager.instance.addLoadFile(ContentType.SeasonConfig, true);
        ContentManager.instance.addLoadFile(ContentType.LevelPackConfig, true);
        ContentManager.instance.addLoadFile(ContentType.PerkConfig, true);

        ContentManager.instance.addLoadFile(ContentType.OTBConfig, true);
        ContentManager.instance.addLoadFile(ContentType.GemsConfig, true);
        ContentManager.instance.addLoadFile(ContentType.SceneAddendaConfig, true);
        ContentManager.instance.addLoadFile(ContentType.DailyMissionConfig, true);

        string[] allSounds = SoundConfig.GetAllSounds();
        foreach (string id in allSounds)
        {
            // Each sound id must be numeric text, because uint.Parse throws on anything else.
            ContentManager.instance.addLoadFile(uint.Parse(id), ContentType.Sound, true);
        }

        // Set to -1 so the first content callback's remaining count becomes the total, replacing
        // the value left by the patch phase.
        m_TotalFiles = -1;
        ContentManager.instance.load(false, true);

        Futile.atlasManager.LoadAtlas("UI/Resources/CharacterAtlas");
        Futile.atlasManager.LoadAtlas("UI/Resources/CharacterDetailAtlas");
        Futile.atlasManager.LoadAtlas("UI/Resources/CoreAtlas");
        Futile.atlasManager.LoadAtlas("UI/Resources/Others01Atlas");
        Futile.atlasManager.LoadAtlas("UI/Resources/Others02Atlas");
    }

    /// <summary>
    /// Maps each suit id to the unit ids that list it, for units of subtype 1 or 2 whose group is
    /// 0. For example, unit 7 with suits 100 and 101 and unit 8 with suit 100 give 100 -&gt; [7, 8]
    /// and 101 -&gt; [7]. The lookup is replaced on every call.
    /// </summary>
    void CreateSuitToUnitLookup()
    {
        UserData.Instance.SuitToUnitLookup = new Dictionary<uint, List<uint>>();

        foreach(InGameContentInfo info in ContentManager.instance.ingameList)
        {
            if( info.mainType == (uint)ContentType.Unit )
            {
                if( info.subType == 1u || info.subType == 2u ) {
                    // The first test skips any nonzero group, so the second test only matters when
                    // group is 0, where it skips unit id 0.
                    if( info.group != 0 || (info.id == info.group) ) {
                        continue;
                    }

                    foreach( uint suit in info.suits )
                    {
                        if (!UserData.Instance.SuitToUnitLookup.ContainsKey(suit))
                            UserData.Instance.SuitToUnitLookup[suit] = new List<uint>();

                        // The linear check keeps each unit id once per suit, even when a unit
                        // lists the same suit twice.
                        bool found = false;
                        foreach( uint x in UserData.Instance.SuitToUnitLookup[suit] )
                        {
                            if( info.id == x ) {
                                found = true;
                                break;
                            }
                        }

                        if( !found )
                            UserData.Instance.SuitToUnitLookup[suit].Add(info.id);
                    }
                }
            }
        }
    }

    protected int GetLoadingVariation()
    {
        // A new variation is rolled only when EllipsesText signals one. CloseVariation clears that
        // signal, so the value holds until the next signal.
        if (EllipsesText.GetVariation())
        {
            m_LoadingVariation = UnityEngine.Random.Range(0, string_loading_variation_max);
            if (m_LoadingVariation > id_common_string_loading_variation_count)
            {
                m_LoadingVariation = 0;
            }
            EllipsesText.CloseVariation();
        }
        return m_LoadingVariation;
    }

    protected void LoadingProgressCallBack(int remainCount, string file)
    {
        // The total only grows: the largest remaining count seen stands in for the file total.
        if (remainCount > m_TotalFiles)
        {
            m_TotalFiles = remainCount;
        }

        // For example, a first report of 40 remaining sets the total to 40 and progress to 0, and
        // 10 remaining then gives 0.75. If the count later jumps to 45 with the total raised to
        // 50, the computed 0.1 is replaced by the held 0.75.
        float progress = 1 - ((float)remainCount / m_TotalFiles);
        if (progress < PreviousProgress)
        {
            progress = PreviousProgress;
        }
        else
        {
            PreviousProgress = progress;
        }
        
        if (m_FinishShowingLogo)
            ShowProgressItems(true);


        if (m_ProgressText != null)
        {
            // Here the key is built straight from the variation number, so 0 asks for
            // id_common_string_loading_variation0 rather than the please-wait string used by
            // OnDownloading.
            m_ProgressText.Text = Localization.GetString("id_common_string_loading_variation" + GetLoadingVariation().ToString()) + EllipsesText.GetText();
        }
        if (m_ProgressBar != null)
        {
            m_ProgressBar.scaleX = progress;
        }

        // A remaining count of zero or less ends loading. The handler unsubscribes before
        // LoadResourcesComplete so completion cannot run twice, and then the stopwatch is stopped.
        if (remainCount <= 0)
        {
            ContentManager.notifyProgress -= LoadingProgressCallBack;

            LoadResourcesComplete();

            if (sw != null)
            {
                sw.Stop();
                sw = null;
            }
            else
            {
                printable.W("Loading Stopwatch == null");
            }
        }
    }

    private void LoadResourcesComplete()
    {
        SeedSoundManager.PlayMusicResource("mainmenu", 1f);

        // Set before the drop lists are built; StartTheGame only checks it on a tap.
        m_LoadingComplete = true;

        // let logo show up
        UIObject title = m_LoadingFrame.GetObjectByPath("start_up.game_title");
        if (title != null)
        {
            title.isVisible = true;
            title.alpha = 0f;

            // Fades the title from alpha 0 to 1 over 0.8 seconds with elastic easing; the config
            // taken with PopConfig is handed back with PushConfig once the tween is created.
            var config = Factory.PopConfig().floatProp("alpha", 1.0f).setEaseType(GoEaseType.ElasticInOut);
            Factory.CreateGoTo(title, 0.8f, config);
            Factory.PushConfig(config);

            UISprite title_logo = m_LoadingFrame.GetObjectByPath("start_up.game_title.title") as UISprite;
            if (title_logo != null)
            {
                // Places the title 50 units below the device screen height.
                title_logo.SetPosition(0, SceneManager.instance.deviceScreenHeight - 50f);
            }
        }
        // Built here because ingameList is only filled once content loading has finished.
        CreateSuitToUnitLookup();

        UserData.Instance.ValidateBagData();
        UserData.Instance.droppableList = new Dictionary<string, DroppableLists>();

        DroppableLists DropList = new DroppableLists();
        DropList.enableList = new Dictionary<string, DropContentInfo>();
        DropList.disableList = new Dictionary<string, DropContentInfo>();

        // The level drop list starts with every in-game content entry and is then narrowed down.
        foreach (string key in ContentManager.instance.ingameDict.Keys)
        {
            DropContentInfo trackInfo = new DropContentInfo();
            trackInfo.id = ContentManager.instance.ingameDict[key].id;
            trackInfo.type = ContentManager.instance.ingameDict[key].mainType;
            trackInfo.info = ContentManager.instance.ingameDict[key];
            DropList.enableList.Add(key, trackInfo);
        }

        List<string> removeList = new List<string>();
        foreach (KeyValuePair<string, DropContentInfo> info in DropList.enableList)
        {
            bool removeThisItem = false;

            //  Check everything that should ignore from moving to disable list.
            if (info.Value.info.mainType == (uint)ContentType.Unit)
            {
                //  unit should be ignored if it is special.
                if (  info.Value.info.subType == 1
                   || info.Value.info.subType == 2 )
                {
                    //  bypass.
                }
                else if (info.Value.info.subType == 3)
                {
                    //  bypass
                }
                else
                {
                    // Other unit subtypes are removed, except unit 45. Subtypes 1, 2 and 3 go on
                    // to the bag checks, and so do suits.
                    removeThisItem |= (info.Value.info.id != 45);
                }
            }

            else if (info.Value.info.mainType == (uint)ContentType.Suit)
            {
                //  Not break condition.
            }
            else
            {
                // Every content type other than unit or suit is dropped from the level list.
                removeThisItem = true;
            }

            if (removeThisItem)
            {
                removeList.Add(info.Key);
                continue;
            }

            //  Check bag capacity.
            if (!UserData.Instance.data.bag_data.canPutInBagMore(info.Value.info.id, info.Value.info.mainType, false, true))
            {
                removeList.Add(info.Key);
                continue;
            }

            //  Check for suit that drop same suit more than once.
            if (info.Value.info.mainType == (uint)ContentType.Suit &&
                !UserData.Instance.data.bag_data.canGetSuit(info.Value.info.id))
            {
                // A suit the player cannot get again is removed from the enable list and also
                // recorded in the disable list.
                removeList.Add(info.Key);

                //  disableList save all the unit that suit can't drop.
                DropList.disableList.Add(info.Key, info.Value);
            }
        }

        // Removals are applied after the loop because a Dictionary cannot be modified while it is
        // being enumerated.
        foreach (string key in removeList)
        {
            DropList.enableList.Remove(key);
        }

        // Season lists are added below under each season's bind_season key, next to LevelDrop. All
        // those keys must differ, since Dictionary.Add throws on a repeated key.
        UserData.Instance.droppableList.Add("LevelDrop", DropList);

        // The cast expects the loaded SeasonConfig content. Each season's roll data is flattened
        // into a dictionary of droppable content.
        SeasonConfigContent seasonConfig = (SeasonConfigContent)ContentManager.instance.findContent(ContentType.SeasonConfig);
        foreach (SeasonConfigContent.Season season in seasonConfig.season_data)
        {
            List<List<DropData.DropInfo>> roll_data = new List<List<DropData.DropInfo>>();
            season.roll_data.getDropInfoList(roll_data, null);
            Dictionary<string, DropContentInfo> dic = new Dictionary<string, DropContentInfo>();
            ContentRule.getDropContentsInfo(roll_data, dic);
            // A season with no droppable content gets no entry at all.
            if (dic != null && dic.Count > 0)
            {
                DroppableLists newSeasonList = new DroppableLists();
                newSeasonList.enableList = dic;
                newSeasonList.disableList = new Dictionary<string, DropContentInfo>();

                removeList = new List<string>();
                foreach( KeyValuePair<string, DropContentInfo> info in dic  )
                {
                    // Season entries get the same bag and suit checks as level drops, but no type
                    // filter, and canPutInBagMore's fourth argument is false here instead of true.
                    if( !UserData.Instance.data.bag_data.canPutInBagMore(info.Value.info.id, info.Value.info.mainType, false, false) )
                    {
                        removeList.Add(info.Key);
                        continue;
                    }

                    if( info.Value.info.mainType == (uint)ContentType.Suit
                        && !UserData.Instance.data.bag_data.canGetSuit(info.Value.info.id)
                        )
                    {
                        removeList.Add( info.Key );
                        newSeasonList.disableList.Add( info.Key, info.Value );
                    }
                }

                foreach( string key in removeList )
                {
                    dic.Remove(key);
                }

                UserData.Instance.droppableList.Add(season.bind_season, newSeasonList);
            }
        }

        // Hides the progress items so the start-up title takes over the screen.
        ShowProgressItems(false);

        // Pending stage experience is given to each nonzero unit id at team index 1 and above, so
        // slot 0 and empty slots are skipped. It is then zeroed and saved so it is applied only
        // once.
        if (UserData.Instance.data.stageEarnedExp != 0)
        {
            for (int i = 1; i < UserData.Instance.data.teamUnitIds.Length; ++i)
            {
                uint companionUnitId = UserData.Instance.data.teamUnitIds[i];
                if (companionUnitId != 0)
                {
                    UnitPropertyComposor.UpdateUnitLevel(UserData.Instance.data.teamUnitIds[i], UserData.Instance.data.stageEarnedExp, null);
                }
            }
            UserData.Instance.data.stageEarnedExp = 0;
            UserData.Instance.Save(true);
        }
        // Restores the sleep setting saved in Start now that loading is done.
        Screen.sleepTimeout = m_previousSleepTimeout;
    }

    /// <summary>
    /// Shows or hides the text, patch message and bar together, skipping any that the layout lacks.
    /// </summary>
    void ShowProgressItems(bool isShown)
    {
        if (m_ProgressText != null)
        {
            m_ProgressText.MakeVisible(isShown);
        }
        if (m_PatchMessage != null)
        {
            m_PatchMessage.MakeVisible(isShown);    
        }

        if (m_ProgressUI != null)
            m_ProgressUI.MakeVisible(isShown);
    }

    private void EnterDoctorWhoMainMenu()
    {
        // The progress callbacks read this flag before revealing progress items.
        m_FinishShowingLogo = true;

        UIObject logo = m_LoadingFrame.GetObjectByName("start_up");
        if (logo != null)
        {
         
            logo.isVisible = true;
            logo.alpha = 1.0f;
        }
    }

    /// <summary>
    /// Bound through UIEventBinder under this name; taps before loading completes do nothing.
    /// </summary>
    [UIMethod("StartTheGame")]
    public void StartTheGame(UIObject receiver)
    {
        if (m_LoadingComplete)
        {
            UIWaitingMessageBox.instance.Open(string.Empty);

            EffectManager.Instance.Initialize();

            // Default units are added only when no doctor is owned, and before the fixups so those
            // fixups see them.
            if (UserData.Instance.data.bag_data.DoctorUnit.Count == 0)
            {
                UserData.Instance.data.bag_data.AddDefaultUnits();
            }

            UserData.Instance.data.bag_data.FixupDoctorCompanionLists();
            UserData.Instance.data.ValidateTeamData();

            UserData.Instance.data.levelProgressData.Fixup();
            UserData.Instance.data.levelProgressData.StartAtHighestSeason();

            if (UserData.Instance.data.ChosePerk == null)
            {
                UserData.Instance.data.ChosePerk = new ChosePerkList();
            }

            // Recomputed on every start from the current perk list.
            UserData.Instance.data.ChosePerk.UnlockNormalGroupNumber = UserData.Instance.data.ChosePerk.CalculateUnlockNormalNumber();

            if (UserData.Instance.data.newPerkRegister == null)
            {
                UserData.Instance.data.newPerkRegister = new RegisterShowPerkNew();
            }

            // The register is reinitialized whenever it has fewer entries than the total normal
            // group count.
            if (UserData.Instance.data.newPerkRegister.newListData.Count < UserData.Instance.data.newPerkRegister.CalculateTotalNormalGroupNumber())
            {
                UserData.Instance.data.newPerkRegister.InitialSetting();
            }

            UserData.Instance.ValidateBagData();
            UserData.Instance.data.bag_data.FixCompanionRankLevels();
            LogData.SendLogToServer();

            UserData.Instance.initNewLevelData();

            UserData.Instance.initDailyMissionLevelData();
            LoginManager.Instance.LogClientInfo();

            //login and download save game data.
            LogData.SendSaveGame();
            // Login runs from Update on the next frame rather than directly from this handler.
            Futile.instance.SignalUpdate += this.Update;
        }
    }

    void AskOfflineOrRetry()
    {
        // An error-code suffix is appended only when LoginManager reports a nonzero last error.
        string strCode = (LoginManager.Instance.GetLastError() != 0) ? "\nCode:" + LoginManager.Instance.GetLastErrorString() : string.Empty;
        UIMessageBox msgBox = new UIMessageBox(Localization.GetString("id_loadingmenu_force_retry_message") + strCode, UIMessageBox.ShowButton.YesNo);
        // Retry re-subscribes Update so login runs again on the next frame behind the waiting box;
        // No continues in offline mode.
        msgBox.SetOnYES(delegate(UIObject obj)
        {
            Futile.instance.SignalUpdate += this.Update;
            UIWaitingMessageBox.instance.Open(string.Empty);
        });
        msgBox.SetOnNO(delegate(UIObject obj)
        {
            LoginOfflineMode();
        });
        msgBox.Start();
        msgBox.SetButtonText(UIMessageBox.Button.No, Localization.GetString("id_msgbox_connection_required_offline_mode"));
        msgBox.SetButtonText(UIMessageBox.Button.Yes, Localization.GetString("id_common_string_retry"));
    }

    void AskRetry()
    {
        string strCode = (LoginManager.Instance.GetLastError() != 0) ? "\nCode:" + LoginManager.Instance.GetLastErrorString() : string.Empty;
        // Same prompt as AskOfflineOrRetry, but its single button only retries, with no offline
        // choice.
        UIMessageBox msgBox = new UIMessageBox(Localization.GetString("id_loadingmenu_force_retry_message") + strCode, UIMessageBox.ShowButton.Ok);
        msgBox.SetOnYES(delegate(UIObject obj)
        {
            Futile.instance.SignalUpdate += this.Update;
            UIWaitingMessageBox.instance.Open(string.Empty);
        });

        msgBox.Start();
        msgBox.SetButtonText(UIMessageBox.Button.Ok, Localization.GetString("id_common_string_retry"));
    }

    public override void Update()
    {
        // Removes itself first so each subscription runs PerformLogin once; every retry subscribes
        // it again.
        Futile.instance.SignalUpdate -= this.Update;
        LoginManager.Instance.PerformLogin(() =>
        {
            UIWaitingMessageBox.instance.Close();
            LoginSuccess();
            // On success the data is saved and entry flagged before the scene is chosen; on
            // failure the offline-or-retry prompt is shown.
            StartTutorialOrMainScene();
        }, () =>
        {
            UIWaitingMessageBox.instance.Close();
            LoginFail();
        });
    }

    protected void LoginSuccess()
    {
        UserData.Instance.Save(false);
        UIWaitingMessageBox.instance.Close();
        UserData.Instance.EnterGame = true;
    }

    protected void LoginFail()
    {
        printable.E("login failure!");
        UIWaitingMessageBox.instance.Close();
        AskOfflineOrRetry();
    }

    protected void LoginOfflineMode()
    {
        UIWaitingMessageBox.instance.Close();
        UserData.Instance.EnterGame = true;
        StartTutorialOrMainScene();
    }

    protected void EnterMainScene()
    {
        // When languages were updated, the scene switch waits until loadAvailableLanguage reports
        // completion.
        if (LanguageManager.instance.isUpdated)
        {
            LanguageManager.notifyComplete += LoadLanguageComplete;
            LanguageManager.instance.loadAvailableLanguage();
        }
        else
        {
            SceneManager.instance.goScene(new MainFrameScene());
        }
    }

    protected void LoadLanguageComplete()
    {
        // Unsubscribed before switching so the handler fires only once.
        LanguageManager.notifyComplete -= LoadLanguageComplete;
        SceneManager.instance.goScene(new MainFrameScene());
    }

    public override void Pause()
    {
        // Makes WaitGPGLoading abandon cloud loading on its next frame and load resources with the
        // local data instead.
        cancelCloudSync = true;
        base.Pause();
    }

    void StartTutorialOrMainScene()
    {
        LoginManager.Instance.EnsurePlayerID();

        // A tutorial state of 0 or 1 starts the tutorial; any higher state goes to the main scene.
        if (UserData.Instance.data.UITutorialState <= 1)
        {
            StartTutorial();
        }
        else
        {
            EnterMainScene();
        }

        // The daily bonus box and news bonus button are set up on both paths, after the scene
        // switch has been requested.
        SetupDailyBonusBox();
        NewsMenu.ShowBonusButton = true;
    }

    bool OnShowingPleaseWait;

    void StartTutorial()
    {
        // Sets up a fixed season, level and default team with the default doctor and companion for
        // the tutorial level, then marks tutorial state 1.
        UserData.Instance.data.selectedSeason = "Season 7";
        UserData.Instance.data.currentLevel = 18;
        UserData.Instance.data.team_data.TeamUnit[0] = TeamData.default_team;
        UserData.Instance.data.team_data.Index = 0;
        // teamUnitIds is refreshed from the selected team so it matches the default team assigned
        // just above.
        UserData.Instance.data.teamUnitIds = UserData.Instance.data.team_data.GetSelectTeam();

        UserData.Instance.data.bag_data.AddNewUnit(BagData.DefaultDoctorID, false, false);
        UserData.Instance.data.bag_data.AddNewUnit(BagData.DefaultCompanionID, false, false);

        UserData.Instance.data.UITutorialState = 1;

        SceneManager.instance.goScene(new LevelScene());

        UIBackButtonManager.EnableBackButton(false);

        GalriVo.SeedSoundManager.FadeOut("battlemusic01", GalriVo.SeedSoundManager.DefaultFadeOutTime, UserData.Instance.data.gameSettings.MusicVolume, true);
        GalriVo.SeedSoundManager.PlaySound("30", 1f);
    }

    void SetupDailyBonusBox()
    {
        // The box opens only when a bonus can be collected, the tutorial state is exactly 7, and
        // no box is already open.
        if (UserData.Instance.data.dailyBonus.Bonus == DailyBonusBox.DailyBonusState.CanGetBonus &&
            UserData.Instance.data.UITutorialState == 7 &&
            !DailyBonusBox.IsExist)
        {
            DailyBonusBox messageBox = new DailyBonusBox();
            messageBox.Start();
        }
    }

    bool cancelCloudSync;
    static System.Action<bool> acn;
    public void OnGPGAuthenticateFinished(bool success)
    {
        // Starts loading the cloud state and then polls each frame in WaitGPGLoading until it
        // ends.
        SSCloudSavingGoogle.Instance.LoadState();
        Futile.instance.SignalUpdate += this.WaitGPGLoading;    
    }

    /// <summary>
    /// Runs every frame until both UserData's cloud sync and the Google cloud load report finished,
    /// then reloads UserData and loads resources. A pause skips straight to LoadResources without
    /// that reload.
    /// </summary>
    void WaitGPGLoading()
    {
        m_ProgressText.Text = "Loading Cloud Data"+ EllipsesText.GetText();
        if (cancelCloudSync)
        {
            Futile.instance.SignalUpdate -= this.WaitGPGLoading;
            LoadResources();
            return;
        }

        if (!UserData.Instance.seedCloudSyncFinished)
        {
            return;
        }
        if (!SSCloudSavingGoogle.Instance.FinishLoading)
        {
            return;
        }

        Futile.instance.SignalUpdate -= this.WaitGPGLoading;
        UserData.Instance.Load();
        LoadResources();
    }
}
