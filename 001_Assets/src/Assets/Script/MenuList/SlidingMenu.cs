/*
 * Drives the side navigation panel of the main frame. Each tagged button handler swaps the parent
 * scene's content view, skipping the swap when that view type is already active. It then
 * re-enables and hides the panel and clears the button's pressed highlight. While the panel is on
 * stage, an update hook polls a flag set by a background timer, so holding the tardis object for
 * three seconds toggles special mode on the game loop. Update refreshes the daily bonus notice,
 * the Show*New methods light "new" badges from saved user data, and End stops the looping fan area
 * tween.
 */
using UnityEngine;
using System;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.UITutorial;
using GalriVo.UIFramework;
using System.Timers;
using GalriVo.Utility.GoKitTween;
using GalriVo.Text;

public class SlidingMenu : ContentView
{
    /// <summary>
    /// Created on the first touch of the tardis object and disposed on release, so it is null
    /// whenever no touch is being held.
    /// </summary>
    Timer m_Timer;
    /// <summary>
    /// Fixed address handed to SSToolkit.OpenURL by LegalDelegator.
    /// </summary>
    readonly string m_Legal = "https://www.licensor.example/home/mobile-apps/";
    /// <summary>
    /// Set by TimerElapsed on the timer's thread, then read and cleared by
    /// OnSwitchSpecialModeLookup on the update loop; this flag is the only hand-off between the
    /// two.
    /// </summary>
    bool m_TimerTriggered = false;

	// Add alpha mask
	UIColorSprite	m_contentAlphaMask;
	
	// Control UISprite animation
	bool fan_text_ani = false;

    /// <summary>
    /// Hold interval in milliseconds: 3000.0 means the touch must last three seconds before special
    /// mode toggles.
    /// </summary>
    private double m_SwitchToSpecialModeWaitingTime = 3000.0;
	/// <summary>
	/// Initializes a new instance of the <see cref="SlidingMenu"/> class.
	/// </summary>
    public SlidingMenu(MainFrameScene parent):base(parent)
	{
		// Registers this instance with UIEventBinder under the name SlidingMenu before Start loads
		// any layout.
		UIEventBinder.Register("SlidingMenu", this);
	}

	/// <summary>
	/// Sets the alpha of content mask.
	/// </summary>
	/// <param name='alpha'>
	/// Alpha.
	/// </param>
	public void SetAlphaOfContentMask(float alpha)
	{
		// m_contentAlphaMask is set only in Start after the layout loads; calling this earlier,
		// after a failed load, or when the object is not a UIColorSprite dereferences null.
		m_contentAlphaMask.alpha = alpha;
	}

    /// <summary>
    /// Loads the sliding menu layout.
    /// </summary>
    public override bool Start()
	{
        // On load failure this returns false and skips all setup below, which leaves
        // m_contentAlphaMask null.
        if (LoadFromFile("UI/SlidingMenu/SlidingMenuLayout", false))
		{
            SetGooglePlayJoypadVisible(true);

			// Update button and lock icon
			UpdateFanArea();
			// The store button always starts unlocked: false shows the store icon and hides the
			// lock.
			SetStoreButtonState (false);

			m_contentAlphaMask = GetObjectByPath("ContentViewAlphaMask") as UIColorSprite;
            return true;
        }
        return false;
    }
	
	/// <summary>
	/// Clean object when finishing
	/// </summary>
	public override void End ()
	{
		// The fan area effect may carry an endlessly repeating alpha tween started by
		// UpdateFanArea; killing it here keeps the tween from running after the view ends.
		UIObject uiobj = GetObjectByPath("button_group.fan_area.effect");
		
		if (uiobj != null) 
		{
			Go.killAllTweensWithTarget (uiobj);	
		}
		
		base.End ();
	}

    /// <summary>
    /// Handles the added to stage.
    /// </summary>
    public override void HandleAddedToStage()
	{
		// Subscribed here and removed in HandleRemovedFromStage, so the hold-to-toggle check runs
		// only while the panel is on stage; the two must stay paired or the handler stacks on each
		// re-add.
		Futile.instance.SignalUpdate += OnSwitchSpecialModeLookup;
        // When the options view is the active content, its text entry keyboard would otherwise
        // stay visible while the panel opens.
        if(m_Parent.GetContentViewType() == typeof(OptionsMenu) && UITextbox.SeedKeyboard != null)
        {/* make sure the key board is invisible. */
            UITextbox.SeedKeyboard.SetVisible(false);
        }

        // Lock state can change while the panel is off stage, so the fan area and store icons are
        // refreshed each time it is shown.
        UpdateFanArea();
        SetStoreButtonState(false);

        base.HandleAddedToStage();
    }

	/// <summary>
	/// Handles the removed from stage.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		Futile.instance.SignalUpdate -= OnSwitchSpecialModeLookup;
		base.HandleRemovedFromStage();
	}

	/// <summary>
	/// Polled each frame. It does nothing unless the tutorial state is PlayLevel and no daily bonus
	/// box exists, so otherwise the notice keeps its last state.
	/// </summary>
	public override void Update()
	{
        DailyBonusBox.DailyBonusData data = UserData.Instance.data.dailyBonus;
        if (UserData.Instance.data.UITutorialState == (int)UITutorialState.PlayLevel && DailyBonusBox.IsExist == false)
        {
            string str;
            TimeSpan gapTime = TimeSpan.FromSeconds(Time.realtimeSinceStartup);
            TimeSpan loginTime = TimeSpan.FromSeconds(LoginManager.Instance.loginTimeByPlaytime);
            // Time left is the refresh time minus the real seconds since login. Example: refresh
            // 3600 s, login at 100 s, now 1000 s gives 3600 − (1000 − 100) = 2700 s left, so the
            // notice stays hidden unless the bonus state is already CanGetBonus.
            TimeSpan duration = data.RefeshTime - (gapTime - loginTime);
            UISprite dailyNotice = GetObjectByPath("news_buton.notice") as UISprite;

            if (dailyNotice != null)
            {
                // Even when the wait is over or the bonus can be claimed, the notice shows only if
                // CheckDays also returns true; its out text is not used here.
                if (duration.TotalSeconds <= 0 || data.Bonus == DailyBonusBox.DailyBonusState.CanGetBonus)
                {
                    if (data.CheckDays(out str))
                        dailyNotice.MakeVisible(true);
                    else
                        dailyNotice.MakeVisible(false);
                }
                else
                    dailyNotice.MakeVisible(false);
            }
        }
    }
	
	/// <summary>
	/// Shows the pressed highlight; unlike OnSlidingMenuButtonUp it does not check receiver for
	/// null.
	/// </summary>
	[UIMethod("OnSlidingMenuButtonDown")]
	public void OnSlidingMenuButtonDown(UIObject receiver)
	{	
		UIObject img_eff = receiver.GetObjectByName("img_eff");
		if (img_eff != null) {
			img_eff.MakeVisible (true);
		}
	}
	
	[UIMethod("OnSlidingMenuButtonCancelled")]
	public void OnSlidingMenuButtonCancelled(UIObject receiver)
	{
		UIObject img_eff = receiver.GetObjectByName("img_eff");
		if (img_eff != null) {
			img_eff.MakeVisible (false);
		}
	}

    /// <summary>
    /// Not tagged with UIMethod. Every navigation handler except NewsDelegator and LegalDelegator
    /// calls it to clear the highlight, and it tolerates a null receiver.
    /// </summary>
    public void OnSlidingMenuButtonUp(UIObject receiver)
    {
		if (receiver != null) 
		{
			UIObject img_eff = receiver.GetObjectByName ("img_eff");
			if (img_eff != null) {
				img_eff.MakeVisible (false);
			}
		}
    }
	
	/// <summary>
	/// Handles a play episoded button pressed.
	/// </summary>
	/// <param name="receiver">Receiver.</param>
	[UIMethod("GoToPlayEpisode")]
	public void PlayEpisodeDelegator(UIObject receiver)
	{
        // The as cast yields null whenever the active view is not an EpisodeEntryMenu, and that
        // null selects building a new one.
        ContentView currentContentView = m_Parent.GetActiveContentView() as EpisodeEntryMenu;
        if(currentContentView == null)
        {
            // KidsEpisode is a static flag that must be set before the view is built; the play
            // button always selects the regular list.
            EpisodeEntryMenu.KidsEpisode = false;
            MainFrameSceneSwitchToView(new EpisodeEntryMenu(m_Parent));
        }
        else
        {
            // If the regular list is already showing, nothing is rebuilt; only a switch out of
            // kids mode refreshes it in place.
            if(EpisodeEntryMenu.KidsEpisode == true)
            {
                EpisodeEntryMenu.KidsEpisode = false;
                ((EpisodeEntryMenu)currentContentView).RefreshView();
            }
        }
		m_Parent.EnableSlidingMenu(true);
	    m_Parent.HideSlidingMenu();
		OnSlidingMenuButtonUp(receiver);

        // Runs on every press, including when the view was not switched.
        UserData.Instance.initDailyMissionLevelData();
	}
	
	/// <summary>
	/// Handles the team button pressed.
	/// </summary>
	/// <param name="receiver">Receiver.</param>
	[UIMethod("GoToTeam")]
	public void TeamDelegator(UIObject receiver)
	{
		// Pressing the button of the view already shown does not rebuild it, yet the panel is
		// still closed below.
		if (m_Parent.GetContentViewType() != typeof(TeamEnterSelectManu))
		{
            MainFrameSceneSwitchToView(new TeamEnterSelectManu(m_Parent));
		}

		m_Parent.EnableSlidingMenu(true);
	    m_Parent.HideSlidingMenu();
		OnSlidingMenuButtonUp(receiver);
	}
	
	/// <summary>
	/// Handles the kids button pressed.
	/// </summary>
	/// <param name="receiver">Receiver.</param>
	[UIMethod("GoToKids")]
	public void KidsDelegator(UIObject receiver)
	{
        // Mirror of PlayEpisodeDelegator with KidsEpisode true: a new EpisodeEntryMenu when none
        // is active, otherwise a refresh only if it was in regular mode.
        ContentView currentContentView = m_Parent.GetActiveContentView() as EpisodeEntryMenu;
        if (currentContentView == null)
        {
            EpisodeEntryMenu.KidsEpisode = true;
            MainFrameSceneSwitchToView(new EpisodeEntryMenu(m_Parent));
        }
        else
        {
            if (EpisodeEntryMenu.KidsEpisode == false)
            {
                EpisodeEntryMenu.KidsEpisode = true;
                ((EpisodeEntryMenu)currentContentView).RefreshView();
            }
        }

		m_Parent.EnableSlidingMenu(true);
	    m_Parent.HideSlidingMenu();
		OnSlidingMenuButtonUp(receiver);
	}
	
	/// <summary>
	/// Handles the store button pressed.
	/// </summary>
	/// <param name="receiver">Receiver.</param>
	[UIMethod("GoToStore")]
	public void StoreDelegator(UIObject receiver)
	{
        DebugUtils.Log("Go To Store!");

        if (m_Parent.GetContentViewType() != typeof(InAppPurchaseMenu))
		{
			// The purchase menu opens on its character page.
			InAppPurchaseMenu iapMenu = new InAppPurchaseMenu(m_Parent, InAppPurchaseMenu.IAP_PAGE.IAP_PAGE_CHARACTER);
            MainFrameSceneSwitchToView(iapMenu);
		}

		m_Parent.EnableSlidingMenu(true);
	    m_Parent.HideSlidingMenu();
		OnSlidingMenuButtonUp(receiver);
	}
	
	/// <summary>
	/// Handles the option button pressed.
	/// </summary>
	/// <param name="receiver">Receiver.</param>
	[UIMethod("GoToOption")]
	public void OptionDelegator(UIObject receiver)
	{
		if (m_Parent.GetContentViewType() != typeof(OptionsMenu))
		{
			OptionsMenu optionsMenu = new OptionsMenu(m_Parent);
			// Garbage collection is requested for the next update just before the options view
			// replaces the current one.
			Futile.instance.ForceGarbageCollectionNextUpdate ();
            MainFrameSceneSwitchToView(optionsMenu);
		}

        m_Parent.EnableSlidingMenu(true);
	    m_Parent.HideSlidingMenu();
		OnSlidingMenuButtonUp(receiver);
	}
	
	/// <summary>
	/// Handles the fan area button pressed.
	/// </summary>
	/// <param name="receiver">Receiver.</param>
	[UIMethod("GoToFanArea")]
	public void FanAreaDelegator(UIObject receiver)
	{
		// While locked, the view stays as it is and the panel is not closed; a localized message
		// box is shown instead.
		if (UserData.Instance.data.IsFanAreaLocked == false)
		{
			// The fan level season is selected before EpisodeMenu is built. Unlike the other
			// buttons, this switch goes straight through SwitchContentView with true.
			UserData.Instance.data.selectedSeason = LevelProgress.FAN_LEVELS;
			if (m_Parent != null)
			{
				m_Parent.SwitchContentView(new EpisodeMenu(m_Parent), true);
			}
			m_Parent.EnableSlidingMenu(true);
		    m_Parent.HideSlidingMenu();
		}
		else
		{
			UIMessageBox l_messageBox = new UIMessageBox(Localization.GetString("id_slidingmenu_unlock_fan_area"), UIMessageBox.ShowButton.Ok);
			l_messageBox.Start(false, false);
		}
		
		OnSlidingMenuButtonUp(receiver);
	}

	/// <summary>
	/// Handles the legal button pressed.
	/// </summary>
	/// <param name="receiver">Receiver.</param>
	[UIMethod("GoToLegal")]
	public void LegalDelegator(UIObject receiver)
	{
        // Neither hides nor re-enables the panel, and clears no highlight.
        SSToolkit.OpenURL(m_Legal);
	}

	/// <summary>
	/// Handles the news button pressed.
	/// </summary>
	/// <param name="receiver">Receiver.</param>
	[UIMethod("GoToNews")]
	public void NewsDelegator(UIObject receiver)
	{
		if (m_Parent.GetContentViewType() != typeof(NewsMenu))
		{
			// The fade animation is chosen before the switch; the button highlight is not cleared
			// here.
			m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.ALPHA_FADE;
            MainFrameSceneSwitchToView(new NewsMenu(m_Parent));
		}

		m_Parent.EnableSlidingMenu(true);
	    m_Parent.HideSlidingMenu();
	}
	
	/// <summary>
	/// Each touch clears any stale trigger and arms a one-shot timer. If the touch ends before the
	/// interval, OnTardisTouchEnded disposes the timer and the flag never gets set.
	/// </summary>
	[UIMethod("OnTardisTouchBegan")]
	public void OnTardisTouchBegan(UIObject receiver, UIMouseEvent uiEvent)
	{
		m_TimerTriggered = false;

		if (m_Timer == null)
        {
            // Elapsed of a System.Timers.Timer runs on a thread-pool thread, which is why
            // TimerElapsed only sets a flag.
            m_Timer = new Timer(m_SwitchToSpecialModeWaitingTime);
        }
		if (m_Timer != null)
		{
			m_Timer.Elapsed += TimerElapsed;
			m_Timer.Enabled = true;
			// AutoReset false makes the timer fire at most once per touch.
			m_Timer.AutoReset = false;
		}
	}
	
	[UIMethod("OnTardisTouchEnded")]
	public void OnTardisTouchEnded(UIObject receiver, UIMouseEvent uiEvent)
	{
		// Stop, unsubscribe, dispose and null, in that order, so the next touch builds a fresh
		// timer with a single handler.
		if (m_Timer != null)
		{
			m_Timer.Stop();		
			m_Timer.Elapsed -= TimerElapsed;	
			m_Timer.Dispose();		
			m_Timer = null;
		}
	}
	
    /// <summary>
    /// Indexes 0 to 3 are bag types. The doctor bag is skipped, a bag tied to a season counts only
    /// once that season is finished, and among bags without a season only the companion counts. The
    /// badge is hidden first, and ShowTardisNew hides and sets the same badge, so when both run the
    /// later call alone decides it.
    /// </summary>
    public void ShowPerkNew()
    {
        GetObjectByPath("button_group.team.new").MakeVisible(false);

        for (int i = 0; i < 4; i++)
        {
            if (i == (int)PerkBagData.BAG_TYPE.DOCTOR)
                continue;

            // An empty season string marks a bag that is not tied to a season.
            string season = PerkData.GetSeasonString(i);

            if (season != string.Empty)
            {
                if (UserData.Instance.data.levelProgressData.IsFinishedSeason(season))
                {
                    if (UserData.Instance.data.newPerkRegister.CheckPerkHaveNew(i))
                    {
                        GetObjectByPath("button_group.team.new").MakeVisible(true);
                        break;
                    }
                }
            }
            else 
            {
                if (i == (int)PerkBagData.BAG_TYPE.COMPANION)
                {
                    if (UserData.Instance.data.newPerkRegister.CheckPerkHaveNew(i))
                    {
                        GetObjectByPath("button_group.team.new").MakeVisible(true);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The badge lights for the first season with available_play 1 whose level info exists, is not
    /// looked at, is in the progress data and has a new level.
    /// </summary>
    public void ShowPlayEpisodeNew()
    {
        GetObjectByPath("button_group.play_episode.new").MakeVisible(false);

        SeasonConfigContent l_config = (SeasonConfigContent)ContentManager.instance.findContent(ContentType.SeasonConfig);
        foreach (SeasonConfigContent.Season data in l_config.season_data)
        {
            if (data.available_play == 1)
            {
                NewLevelData l_info = UserData.Instance.GetSeasonLevel(data.bind_season);
                if (l_info != null && 
                    l_info.looked == false &&  
                    UserData.Instance.data.levelProgressData.HasSeason(data.bind_season) &&
                    UserData.Instance.HasNewSeasonLevel(data.bind_season))
                {
                    GetObjectByPath("button_group.play_episode.new").MakeVisible(true);
                    break;
                }   
            }
        }
    }

    /// <summary>
    /// Scans only the pack list named KIDS and only packs available for the current bundle version.
    /// The break leaves just the inner loop, so other outer entries are still checked, but after
    /// the first hide the badge is only ever turned on.
    /// </summary>
    public void ShowKidsNew()
    {
        GetObjectByPath("button_group.kids_area.new").MakeVisible(false);

        LevelPackConfigContent l_content = (LevelPackConfigContent)ContentManager.instance.findContent(ContentType.LevelPackConfig);
        foreach (LevelPackConfigContent.LevelPackData l_pack in l_content.level_pack_list)
        {
            if (l_pack.level_pack_name.Equals(LevelProgress.KIDS))
            {
                foreach (LevelPackConfigContent.LevelPack_Data l_data in l_pack.packArc)
                {
                    if (l_data.isAvailablePack(CurrentBundleVersion.Version))
                    {
                        NewLevelData l_info = UserData.Instance.GetSeasonLevel(l_data.bind);

                        if (l_info != null && l_info.looked == false && UserData.Instance.data.levelProgressData.HasSeason(l_data.bind) && UserData.Instance.HasNewWithPremiumOrKids(l_data.bind, LevelProgress.KIDS))
                        {
                            GetObjectByPath("button_group.kids_area.new").MakeVisible(true);
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks doctor units first, then companion units, and returns at the first unit carrying the
    /// new tardis mark.
    /// </summary>
    public void ShowTardisNew()
    {
        GetObjectByPath("button_group.team.new").MakeVisible(false);

        foreach (UnitData l_unit in UserData.Instance.data.bag_data.DoctorUnit)
        {
            if (l_unit.new_logo_data.new_tardis_unit)
            {
                GetObjectByPath("button_group.team.new").MakeVisible(true);
                return;
            }
        }

        foreach (UnitData l_unit in UserData.Instance.data.bag_data.CompanionUnit)
        {
            if (l_unit.new_logo_data.new_tardis_unit)
            {
                GetObjectByPath("button_group.team.new").MakeVisible(true);
                return;
            }
        }
    }
	
	/// <summary>
	/// Toggles EnableSpecialMode once per completed hold and clears the flag so the toggle does not
	/// repeat on later frames.
	/// </summary>
	protected void OnSwitchSpecialModeLookup()
	{
		if (m_TimerTriggered)
		{
			UserData.Instance.EnableSpecialMode = !UserData.Instance.EnableSpecialMode;
			m_TimerTriggered = false;
			// Both calls are Conditional on SEED_ENABLE_DEBUG_MENU; without that symbol they are
			// removed and only the flag toggles.
			UpdateTardisColor();
			GoToSpecialMode();
		}
	}
	
	/// <summary>
	/// Tints the tardis sprite red while special mode is on and white otherwise, skipping a missing
	/// or non-UISprite object.
	/// </summary>
	[System.Diagnostics.Conditional("SEED_ENABLE_DEBUG_MENU")]
	private void UpdateTardisColor()
	{
		if (UserData.Instance.EnableSpecialMode)
		{
			UISprite ui = GetObjectByPath("tardis0.tardis1") as UISprite;
			if (ui != null)
			{
				ui.color = Color.red;
			}
		}
		else
		{
			UISprite ui = GetObjectByPath("tardis0.tardis1") as UISprite;
			if (ui != null)
			{
				ui.color = Color.white;
			}
		}
	}
	
	public void ShowLegalButton(bool isVisible)
	{
		UIObject legalView = GetObjectByPath("legalview");
		if (legalView != null)
		    legalView.isVisible = isVisible;
	}

	/// <summary>
	/// Shows the fan area icon or its lock depending on IsFanAreaLocked; nothing changes unless
	/// both images are found.
	/// </summary>
	public void UpdateFanArea()
	{
		UIObject fanAreaTexture = GetObjectByPath ("button_group.fan_area.img_fan_area");
		UIObject lockTexture = GetObjectByPath ("button_group.fan_area.img_lock");
		UIObject ui_text_effect = GetObjectByPath ("button_group.fan_area.effect");
		
		if (fanAreaTexture != null && lockTexture != null) 
		{
			if (UserData.Instance.data.IsFanAreaLocked)
			{
				fanAreaTexture.isVisible = false;
				lockTexture.isVisible = true;

				if (ui_text_effect != null)
				{
					// fan_text_ani records that the pulse is running, so repeated calls while
					// locked do not stack tweens; the pulse only starts in the PlayLevel tutorial
					// state.
					if (fan_text_ani == false && UserData.Instance.data.UITutorialState == (int)UITutorialState.PlayLevel)
					{
						fan_text_ani = true;
						GoTweenConfig tempscaleTweenConfig;

						ui_text_effect.MakeVisible (true);

						ui_text_effect.SetAlpha (0.3f); 
						
						tempscaleTweenConfig = Factory.PopConfig();
						// Tweens alpha from 0.3 to 1.0 over one second. With -1 iterations and
						// PingPong looping it fades up and down until it is killed.
						Factory.CreateGoTo(ui_text_effect, (float)1, tempscaleTweenConfig.floatProp("alpha", 1.0f, false)
						                                             .setEaseType(GoEaseType.QuadInOut)
						                                             .setIterations(-1, GoLoopType.PingPong));
						// The config taken by PopConfig is handed back with PushConfig once the
						// tween is created.
						Factory.PushConfig(tempscaleTweenConfig);	
					}
				}
			}
			else
			{
				fanAreaTexture.isVisible = true;
				lockTexture.isVisible = false;

				if(ui_text_effect != null)
				{
					// Stops the pulse only if this instance started it, then hides the effect at
					// alpha 0.
					if(fan_text_ani == true)
					{
						fan_text_ani = false;
						
						Go.killAllTweensWithTarget (ui_text_effect);	
						ui_text_effect.SetAlpha (0.0f);
						ui_text_effect.MakeVisible (false);
					}
				}
			}
		}
	}

	/// <summary>
	/// true shows the lock and hides the store icon, false does the reverse; nothing changes if
	/// either image is missing.
	/// </summary>
	public void SetStoreButtonState(bool isLocked)
	{
        UIObject l_obj = GetObjectByPath("button_group.store.img_store");
        UIObject l_lock = GetObjectByPath("button_group.store.img_lock");

        if(l_obj != null && l_lock != null)
        {
            if(isLocked)
            {
                l_obj.isVisible = false;
                l_lock.isVisible = true;
            }
            else
            {
                l_obj.isVisible = true;
                l_lock.isVisible = false;
            }
        }
	}

	/// <summary>
	/// Hides the pressed highlight on five buttons: play episode, team, store, option and fan area.
	/// </summary>
	private void ClosedButtonGroupEff()
	{
		UISprite spr = GetObjectByPath ("button_group.play_episode.img_eff") as UISprite;
		if (spr != null) {
			spr.MakeVisible (false);
		}

		spr = GetObjectByPath ("button_group.team.img_eff") as UISprite;
		if (spr != null) {
			spr.MakeVisible (false);
		}

		spr = GetObjectByPath ("button_group.store.img_eff") as UISprite;
		if (spr != null) {
			spr.MakeVisible (false);
		}

		spr = GetObjectByPath ("button_group.option.img_eff") as UISprite;
		if (spr != null) {
			spr.MakeVisible (false);
		}

		spr = GetObjectByPath ("button_group.fan_area.img_eff") as UISprite;
		if (spr != null) {
			spr.MakeVisible (false);
		}
	}
	
	[System.Diagnostics.Conditional("SEED_ENABLE_DEBUG_MENU")]
	private void GoToSpecialMode()
	{
		SceneManager.instance.goScene(new RootDebugScene());
	}
	
	/// <summary>
	/// Only sets the flag. The toggle and all UI work happen later in OnSwitchSpecialModeLookup on
	/// the update loop.
	/// </summary>
	private void TimerElapsed(System.Object sender, ElapsedEventArgs e)
	{
		m_TimerTriggered = true;
	}

	/// <summary>
	/// Shows or hides the icon image on the option button; Start passes true.
	/// </summary>
	private void SetGooglePlayJoypadVisible(bool isVisible)
	{
		UIObject l_uiobject = GetObjectByPath("button_group.option.img_icon");
		if (l_uiobject != null)	
		{
			l_uiobject.MakeVisible(isVisible);
		}
	}

    /// <summary>
    /// Requests the SSPHRewardManager placement named reminder_support_us.
    /// </summary>
    [UIMethod("OnSupportUsClicked")]
    public void OnSupportUsClicked(UIObject receiver)
    {
        SSPHRewardManager.RequestPlacement("reminder_support_us");
    }

}
