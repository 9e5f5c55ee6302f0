/*
 * Builds and runs the episode picker: a list with three tabs (seasons, special packs, premium
 * packs), or a separate kids list with no tabs. Each row is a SeasonData built from season or
 * level-pack config plus the user's saved progress. Start loads the layout and calls
 * InitEpisodeList, which works out the badge flags for each category and wires the list callbacks.
 * UpdateSpecialButton then turns those flags into tab badges, and a ChangeViewTo* method fills the
 * list for the remembered tab. Tapping a locked paid row starts a purchase chain through the IAP
 * helper: request the items, try a restore, then buy; a success unlocks the pack and refreshes the
 * view. The static ScrollValue and SelectEnteryMenu outlive each instance, so reopening the menu
 * brings back the last tab and scroll position.
 */
using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.Text;

using GalriVo.Utility.GoKitTween;

using System.Collections.Generic;
using GalriVo;

public class EpisodeEntryMenu : ContentView
{
	
	#region private member
	/// <summary>
	/// Distance the scroll arrows travel on y during one loop of their tween: the up arrow moves to
	/// y + 25 and the down arrow to y - 25 while they fade out.
	/// </summary>
	private const float offset_arrow = 25;
	/// <summary>
	/// Mid grey used for the title text and banner of rows that are locked and also have no sku to
	/// buy.
	/// </summary>
	private readonly Color _LockedColor = new Color(0.5f,0.5f,0.5f,1.0f);
	/// <summary>
	/// Fetched lazily by ShowTabButton and assigned again by UpdateSpecialButton. The ChangeViewTo*
	/// handlers dereference it, so one of those two must have run first.
	/// </summary>
	private UITab tab;
	/// <summary>
	/// Per-category "new" badge flag. It is cleared before each rebuild, set by UpdateNewLevelFlow
	/// when any row in the category has an unseen new level, and read by UpdateSpecialButton.
	/// </summary>
	private bool _isGetSelectedSeason = false;
	private bool _isGetSelectedSpecial = false;
	private bool _isGetSelectedPremium = false;
    /// <summary>
    /// Per-category flags for rows whose daily mission has not yet been looked at.
    /// UpdateDailyLookLevelFlow sets them.
    /// </summary>
    private bool _isDailyLookedSeason = false;
    private bool _isDailyLookedSpecial = false;
    private bool _isDailyLookedPremium = false;
	/// <summary>
	/// Per-category event flags set by UpdateEventLevelFlow. UpdateSpecialButton clears the season
	/// and special ones when the matching "new" flag is also set, so the new badge wins.
	/// </summary>
	private bool _isEventSeason = false;
	private bool _isEventSpecial = false;
	private bool _isEventPremium = false;
    /// <summary>
    /// Per-category flags for rows that have a daily level, set by UpdateDailyLevelFlow.
    /// </summary>
    private bool _isDailySeason = false;
    private bool _isDailySpecial = false;
    private bool _isDailyPremium = false;

	/// <summary>
	/// Model for one list row. It is filled by InitEpisodeList or a ChangeViewTo* method plus the
	/// Update*LevelFlow helpers, then read by the draw delegate and the click handler. Regular
	/// seasons set none of isSpecial, isPremium and isKids; each pack row sets exactly one of them.
	/// </summary>
	private class SeasonData
	{
		public string name;
		public string bindname;
		public string imageName;
		/// <summary>
		/// Store product id resolved from the pack's purchase key. It stays null for seasons, and a
		/// non-empty value sends a click into the purchase path.
		/// </summary>
		public string sku;
		public bool locked;
		public bool isSpecial;
		public bool isPremium;
		public bool isKids;
		/// <summary>
		/// True only when NewLevelData exists for the row, user data reports a new level, and the
		/// row is unlocked.
		/// </summary>
		public bool selected;
		public bool looked;
        /// <summary>
        /// False means the daily mission still needs attention. UpdateDailyLookLevelFlow sets it to
        /// true to suppress that.
        /// </summary>
        public bool dailylooked;
		public bool isEvent;
		public bool isDaily;
		/// <summary>
		/// Seasons set this false and packs take it from open_all. It decides whether a row can
		/// show the "new" badge (false) or the "event" badge (true).
		/// </summary>
		public bool isOpenAll = true;
		public SeasonData ()
		{

		}
	}

	/// <summary>
	/// Set by the cancel event that fires when a touch turns into a drag. The next click is then
	/// ignored once, so scrolling does not open an episode.
	/// </summary>
	private bool _isSlide = false;
	/// <summary>
	/// Scroll ratio from 0 to 1, written by the list's scroll callback. Start copies it back after
	/// rebuilding so the list reopens where it was.
	/// </summary>
	static public float ScrollValue;
	//0:season, 1:special, 2:premium
	public static int SelectEnteryMenu = 0;

	private UIButton upArrow;
	private UIButton downArrow;
	private GoTweenFlow upArrowTween;
	private GoTweenFlow downArrowTween;
	private UIListView m_ListView;
	#endregion

	#region public members
	/// <summary>
	/// Chooses kids mode. Start and RefreshView then hide the tabs and show only KIDS packs.
	/// </summary>
	public static bool KidsEpisode = false;
	
	//ContentView
	public EpisodeEntryMenu (MainFrameScene parent) : base(parent)
	{
		// Registers this instance with UIEventBinder under the view's name; the handlers below
		// carry UIMethod attributes.
		UIEventBinder.Register("EpisodeEntryMenu",this);
		// The callbacks are wired in the constructor so they are in place before Start initializes
		// the helper. If CreateHelper returns null, InitEpisodeList builds nothing and the
		// purchase methods skip their helper calls.
		m_IAPHelper = InAppPurcahseHelper.CreateHelper();
		if(m_IAPHelper != null)
		{
			m_IAPHelper.DoOnPurchaseComplete = OnPurchaseComplete;
			m_IAPHelper.DoOnPurchaseFailed = OnPurchaseFailed;
			m_IAPHelper.DoOnRequestComplete = OnRequestComplete;
			m_IAPHelper.DoOnRequestFail = OnRequestFail;
			m_IAPHelper.DoOnRestoreCompleted = OnRestoreComplete;
			m_IAPHelper.DoOnRestoreFailed = OnRestoreFailed;
			m_IAPHelper.DoOnPurchaseVerifyComplete  = OnVerifyCompleted;
			m_IAPHelper.DoOnPurchaseVerifyFailed = OnVerifyFailed;
		}
	}
	
	public override bool Start ()
	{	
		// If the layout fails to load, Start returns false without touching any widget.
		if(LoadFromFile("UI/EpisodeMenu/EpisodeEntryLayout",false)){
			base.Start();
			m_ListView = this.GetObjectByName("episode_list") as UIListView;
			UIText title = this.GetObjectByPath("episode_title.title_text") as UIText;
			// InitEpisodeList has to run before UpdateSpecialButton, because it computes the flags
			// that become tab badges. UpdateSpecialButton in turn assigns tab, which the
			// ChangeViewTo* calls below dereference.
			InitEpisodeList();
			UpdateSpecialButton();
			// Each ChangeViewTo* ends with UpdatePage(0), which can fire the scroll callback and
			// overwrite ScrollValue. The saved value is restored afterwards.
			float scrollValue = ScrollValue;	//store last value
			if(!KidsEpisode)
			{
				if(title != null)
					title.Text = Localization.GetString("id_menu_play_episode");
				// SelectEnteryMenu is 0 for seasons, 1 for special and 2 for premium; any other
				// value falls back to seasons.
				if(SelectEnteryMenu == 1)
					ChangeViewToSpecial(null);
				else if(SelectEnteryMenu == 2)
					ChangeViewToPremium(null);
				else
					ChangeViewToSeason(null);
			}
			else
			{
				if(title != null)
					title.Text = Localization.GetString("id_menu_kids");
				ShowTabButton(false);
				ChangeViewToKids(null);
			}
			// Put back the pre-rebuild scroll ratio and scroll the list to it.
			ScrollValue = scrollValue;	//set page onto this
			if(m_ListView!=null)
				m_ListView.ShowItemAtScrollRate(ScrollValue);
			
			// End unregisters with a newly built delegate for the same method. That works because
			// delegates on the same target and method compare equal.
			UIBackButtonManager.Register(new UIBackButtonManager.HandleBackButtonUpDelegate(OnBack));	
			// Runs after the list is filled, so ShouldDisplayScroll reflects the real item count
			// when the arrows first get their visibility.
			CreateArrowAnimation();
			if(m_IAPHelper != null)
			{
				m_IAPHelper.Initialize(null, IAPLevelKeyData.PurchaseLevelPack);
			}
			return true;
		}	
		return false;
	}

	void CreateArrowAnimation(){
		//arrow
		upArrow = GetObjectByName("up") as UIButton;
		upArrow.isVisible = false;
		// Iterations of -1 make the flow loop forever. autoRemoveOnComplete false keeps the flow
		// alive so End can destroy it.
		upArrowTween = Factory.CreateTweenFlow(Factory.CreateTweenCollectionConfig().setIterations(-1));
		upArrowTween.autoRemoveOnComplete = false;
		upArrowTween.insert(0,Factory.CreateGoTo(upArrow, 1, Configs.Alpha2Zero));
		// One config is popped from the shared pool, reused for the down arrow after Recycle, and
		// pushed back at the end. It must not be used after PushConfig.
		var config = Factory.PopConfig();
		// The y target is absolute (relative is false): the up arrow slides 25 units up while
		// fading to zero alpha, then the loop restarts from the start values.
		upArrowTween.insert(0,Factory.CreateGoTo(upArrow, 1, config.floatProp("y", upArrow.y + offset_arrow, false)));
		upArrowTween.play();
		
		
		downArrow = GetObjectByName("down") as UIButton;
		downArrow.isVisible = false;
		downArrowTween = Factory.CreateTweenFlow(Factory.CreateTweenCollectionConfig().setIterations(-1));
		downArrowTween.autoRemoveOnComplete = false;
		downArrowTween.insert(0,Factory.CreateGoTo(downArrow, 1, Configs.Alpha2Zero));
		config = Factory.Recycle(config);
		downArrowTween.insert(0,Factory.CreateGoTo(downArrow, 1, config.floatProp("y", downArrow.y - offset_arrow, false)));
		downArrowTween.play();
		GoKitTween.Factory.PushConfig(config);
		
		// Starts the arrows in the right state for the restored scroll position. Before this they
		// were hidden.
		SetScrollArrowVisibility(ScrollValue, upArrow, downArrow);
	}
	
	
	/// <summary>
	/// Only the TYPE_0_56 screen type is adjusted. The title is placed 49 units below the top edge
	/// and the back bar 10 units above the bottom.
	/// </summary>
	public override void UIModifyByResolution (SceneManager.ScreenType now_resolution)
	{	
		if(now_resolution == SceneManager.ScreenType.TYPE_0_56){
			float y = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom,10);
			float y1 = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -49);
			GetObjectByPath("episode_title").SetPosition(250, y1);
			GetObjectByPath("back_bar").SetPosition(0, y);
		}
	}
	
	/// <summary>
	/// Assumes Start succeeded. The arrow tweens and flows it destroys are created only there.
	/// </summary>
	public override void End ()
	{	
		if(m_IAPHelper != null)
		{
			m_IAPHelper.Deinitialize();
		}
		
		Go.killAllTweensWithTarget(upArrow);
		Go.killAllTweensWithTarget(downArrow);
		upArrowTween.destroy();
		downArrowTween.destroy();
		UIBackButtonManager.UnRegister(new UIBackButtonManager.HandleBackButtonUpDelegate(OnBack));	
		base.End ();
	}
	
	
	/// <summary>
	/// Works out the per-category badge flags. The SeasonData built here is never added to the
	/// list; it only feeds the Update*LevelFlow helpers. It also installs the restore, draw and
	/// scroll callbacks. Nothing happens unless both the list view and the IAP helper exist.
	/// </summary>
	public void InitEpisodeList()
	{
		if(m_ListView!=null && m_IAPHelper != null)
		{
			if(!KidsEpisode)
			{
				SeasonConfigContent SeasonConfig = ContentManager.instance.findContent(ContentType.SeasonConfig) as SeasonConfigContent;
				_isGetSelectedSeason = false;
                _isDailyLookedSeason = false;
				_isEventSeason = false;
                _isDailySeason = false;
				// Only seasons with available_play == 1 get a row; all others are skipped.
				foreach(SeasonConfigContent.Season season in SeasonConfig.season_data)
				{
					if(season.available_play == 1)
					{
						SeasonData data = new SeasonData();
						data.name = season.title;
						data.bindname = season.bind_season;
						data.imageName = season.getPlaySeasonImageName();
						// A season is locked until the player's level progress contains it.
						data.locked = !UserData.Instance.data.levelProgressData.HasSeason(season.bind_season);
						// Seasons never count as open-all. The draw delegate can therefore give a
						// season row the "new" badge but never the row "event" badge, even when
						// the season's event tab flag is set.
						data.isOpenAll = false;
						UpdateNewLevelFlow(data);
						UpdateEventLevelFlow(data);
						UpdateDailyLookLevelFlow(data);
						UpdateDailyLevelFlow(data);
					}
				}	
				
				LevelPackConfigContent LevelPackConfig = ContentManager.instance.findContent(ContentType.LevelPackConfig) as LevelPackConfigContent;
				if(LevelPackConfig != null)
				{
					_isGetSelectedSpecial = false;
                    _isDailyLookedSpecial = false;
					_isEventSpecial = false;
                    _isDailySpecial = false;

					_isGetSelectedPremium = false;
					_isDailyLookedPremium = false;
					_isEventPremium = false;
					_isDailyPremium = false;

					// Pack lists are matched by name against LevelProgress constants. The special
					// and premium checks are independent ifs.
					foreach(LevelPackConfigContent.LevelPackData packData in LevelPackConfig.level_pack_list)
					{
						if(packData.level_pack_name.Equals(LevelProgress.SPECIAL_LEVELS))
						{
							foreach(LevelPackConfigContent.LevelPack_Data packArc in packData.packArc)
							{
								DebugUtils.Log("pack name : " + packArc.name + ", bind : "
									+ packArc.bind + ", purchase : " + packArc.purchase + ", purchase facebook : "
									+ packArc.purchase_facebook + ", purchase samsung : " + packArc.purchase_samsung
									+ ", banner image name : " + packArc.getImageName());
								// Packs that are not available for the current bundle version are
								// left out.
								if(packArc.isAvailablePack(CurrentBundleVersion.Version))
								{
									SeasonData data = new SeasonData();
									data.name = packArc.title;
									data.bindname = packArc.bind;
									data.imageName = packArc.getImageName();
									// Special packs are never locked. Whether one needs buying
									// depends only on its sku and the IAP unlock key.
									data.locked = false;
									data.sku = m_IAPHelper.ResolveSKUName(packArc.purchase);
									data.isSpecial = true;
									data.isOpenAll = true;
									if(packArc.open_all == 0)
										data.isOpenAll = false;
									UpdateNewLevelFlow(data);
									UpdateEventLevelFlow(data);
									UpdateDailyLookLevelFlow(data);
									UpdateDailyLevelFlow(data);
								}
							}
						}
						if(packData.level_pack_name.Equals(LevelProgress.PREMIUM))
						{
							foreach(LevelPackConfigContent.LevelPack_Data packArc in packData.packArc)
							{
								if(packArc.isAvailablePack(CurrentBundleVersion.Version))
								{
									// The pack name is the part of bind after "##"; see
									// GetPackName.
									string packName = GetPackName(packArc.bind);
									// Once the paid variant is owned, the row whose name matches
									// free_pack is dropped so only the paid one shows. Example:
									// paid owned and bind suffix equal to the free_pack suffix
									// leads to continue.
									if(UserData.Instance.IsPaidPackByName(GetPackName(packArc.paid_pack)) && string.Compare(packName, GetPackName(packArc.free_pack)) == 0)
										continue;
										
									SeasonData data = new SeasonData();
									data.name = packArc.title;
									data.bindname = packArc.bind;
									data.imageName = packArc.getImageName();
									data.isPremium = true;
									data.sku = m_IAPHelper.ResolveSKUName(packArc.purchase);
									// Only the row that is the paid variant can be locked, and
									// only while that pack is unpaid. Every other premium row is
									// unlocked.
									data.locked = string.Compare(packName, GetPackName(packArc.paid_pack)) == 0?!UserData.Instance.IsPaidPackByName(GetPackName(packArc.paid_pack)) : false;
									data.isOpenAll = (packArc.open_all == 0)?false:true;
									// Premium rows skip UpdateEventLevelFlow, so their isEvent
									// stays false and _isEventPremium is never set in this method.
									UpdateNewLevelFlow(data);
									UpdateDailyLookLevelFlow(data);
									UpdateDailyLevelFlow(data);
									
								}
							}
						}
					}
				}
			}
			else
			{
				// The kids branch resets no flags. Every helper skips its flag update for kids
				// rows, so the kids list never drives tab badges.
				LevelPackConfigContent LevelPackConfig = ContentManager.instance.findContent(ContentType.LevelPackConfig) as LevelPackConfigContent;
				if(LevelPackConfig != null)
				{
					foreach(LevelPackConfigContent.LevelPackData packData in LevelPackConfig.level_pack_list)
					{
						if(packData.level_pack_name.Equals(LevelProgress.KIDS))
						{
							foreach(LevelPackConfigContent.LevelPack_Data packArc in packData.packArc)
							{
								if(packArc.isAvailablePack(CurrentBundleVersion.Version))
								{
									string packName = GetPackName(packArc.bind);
									if(UserData.Instance.IsPaidPackByName(GetPackName(packArc.paid_pack)) && string.Compare(packName, GetPackName(packArc.free_pack)) == 0)
										continue;
									
									SeasonData data = new SeasonData();
									data.name = packArc.title;
									data.bindname = packArc.bind;
									data.imageName = packArc.getImageName();
									data.isKids = true;
									data.sku = m_IAPHelper.ResolveSKUName(packArc.purchase);
									data.locked = string.Compare(packName, GetPackName(packArc.paid_pack)) == 0?!UserData.Instance.IsPaidPackByName(GetPackName(packArc.paid_pack)) : false;
									data.isOpenAll = (packArc.open_all == 0)?false:true;
									UpdateNewLevelFlow(data);
									UpdateDailyLookLevelFlow(data);
									UpdateDailyLevelFlow(data);
								}
							}
						}
					}
				}
			}
			// Define UI draw
			m_ListView.SetOnRestoreEachItem(delegate (UIObject item) {
				item.MakeVisible(false);
			});
	        
			// Runs for each row as it is drawn. It sets the text, loads the banner, and picks
			// which badge sprites show from the SeasonData fields.
			m_ListView.SetOnDrawEachItem(delegate (UIObject item) {
				item.alpha = 1.0f;
				UIListItemData data_container = item.CustomData as UIListItemData;
				if (data_container != null)
				{
					SeasonData data = data_container.ItemObject as SeasonData;
					if (data != null)
					{
						UIText text = item.GetObjectByName("text") as UIText;
						if (text!=null)
						{
							text.Text = data.name;
						}
						
						UISprite sp = item.GetObjectByName("img_status") as UISprite;
						if (sp!=null && text!=null)
						{
							// The load is asynchronous. The sprite's current rect is saved before
							// the image swap and reapplied after, so the new banner keeps the
							// layout's size and position.
							ResourceManager.instance.LoadResource(data.imageName, delegate(BaseResource res) {							
								item.MakeVisible(true);
								float x = sp.Sprite.x;
								float y = sp.Sprite.y;
								float width = sp.Sprite.width;
								float height = sp.Sprite.height;
								
								sp.ImageSource = res.Name;
								sp.SetRectSize(x,y,width,height);
								// A locked row that can be bought (it has a sku) keeps white
								// colours and shows the lock text instead of being greyed out.
								if (data.locked && string.IsNullOrEmpty(data.sku))
								{
									text.TextColor = _LockedColor;
									sp.color = _LockedColor;
								}
								else
								{
									text.TextColor = Futile.white;
									sp.color = Futile.white;
								}
							});
						}
							
						
						bool isNew = false;
						bool isEvent = false;
                        bool isDailyMission = false;
						bool isDaily = false;
						bool isDailyLooked = false;
						// Only one of "new" and "event" is chosen. Example: a season row
						// (isOpenAll false) that is selected and not looked shows "new"; an
						// open-all special pack with isEvent shows "event".
						if(!data.isOpenAll && data.selected && !data.looked)
						{
							isNew = true;
						}
						else if(data.isOpenAll && data.isEvent)
						{
							isEvent = true;
						}
						//check is daily mission
						if(!data.dailylooked)
						{
							isDailyLooked = true;
						}
						// A daily row uses the daily2 sprite when it also has the event badge, and
						// daily1 otherwise.
						if(data.isDaily)
						{
							if(isEvent)
							{
								isDaily = true;
							}
							else
							{
								isDailyMission = true;
							}
						}
						
						UISprite daily = item.GetObjectByName("daily1") as UISprite;
						if(daily != null)
						{
							if(isDailyMission)
								daily.isVisible = true;
							else
								daily.isVisible = false;
						}
                        UISprite daily2 = item.GetObjectByName("daily2") as UISprite;
                        if (daily2 != null)
                        {
                            if (isDaily)
                                daily2.isVisible = true;
                            else
                                daily2.isVisible = false;
                        }
						
						UISprite eventSprite = item.GetObjectByName("event") as UISprite;
						if(eventSprite != null)
						{
							if(isEvent)
								eventSprite.isVisible = true;
							else
								eventSprite.isVisible = false;
						}
						
						UISprite newSprite = item.GetObjectByName("new") as UISprite;
						if(newSprite != null)
						{
							if(isNew)
								newSprite.isVisible = true;
							else
								newSprite.isVisible = false;
						}
						
						UISprite dailyLooked = item.GetObjectByName("daily_looked") as UISprite;
						if(dailyLooked != null)
						{
							if(isDailyLooked && UserData.Instance.IsDailyMissionEnable() && data.isDaily)
								dailyLooked.isVisible = false;
							else
								dailyLooked.isVisible = false;
						}
						
						UIText lockText = item.GetObjectByName("lock_text") as UIText;
						// Shown for every locked row, including the purchasable ones drawn in
						// white above.
						if(lockText != null)
							lockText.isVisible = data.locked;
					}
				}	
			});
			
			// Saves each scroll ratio in the static field so a later Start can restore it. Both
			// arrows are hidden when the list fits without scrolling.
			m_ListView.SetOnUpdateScroll(delegate(float ratio) {
				ScrollValue = ratio;
				if (!m_ListView.ShouldDisplayScroll())
				{
					if(upArrow != null)
						upArrow.isVisible = false;
					if(downArrow != null)
						downArrow.isVisible = false;
					return;
				}

				SetScrollArrowVisibility(ScrollValue, upArrow, downArrow);
			});
		}
	}
	
	/// <summary>
	/// Shows the up arrow unless the list is at the top, and the down arrow unless it is at the
	/// bottom. Example: 0.5 shows both, 0.0 hides up, 1.0 hides down. The 0.00001 margins absorb
	/// float error at the ends.
	/// </summary>
	private void SetScrollArrowVisibility(float scrollValue, UIButton uparrow, UIButton downarrow)
	{
		if (!m_ListView.ShouldDisplayScroll())
		{
			if(upArrow != null)
				upArrow.isVisible = false;
			if(downArrow != null)
				downArrow.isVisible = false;
			return;
		}
		if (uparrow!=null)
			uparrow.isVisible = scrollValue < 0.00001f ? false:true;
		if (downarrow!=null)
			downarrow.isVisible = scrollValue > 0.99999f ? false:true;
	}
	
	/// <summary>
	/// Rebuilds the current mode in place. The purchase and restore handlers call it after a pack
	/// unlocks, so lock states and rows update.
	/// </summary>
	public void RefreshView()
	{
		UIText title = this.GetObjectByPath("episode_title.title_text") as UIText;
		if(KidsEpisode)
		{
			if(title != null)
				title.Text = Localization.GetString("id_menu_kids");
			ShowTabButton(false);
			ChangeViewToKids(null);
		}
		else
		{
			if(title != null)
				title.Text = Localization.GetString("id_menu_play_episode");
			ShowTabButton(true);
			// Calls FocusOn on the tab index (tab.Index + 1) % ShowNumber whenever that value
			// differs from SelectEnteryMenu. Each ChangeViewTo* below rebuilds only when its own
			// FocusOn call returns true.
			if(tab != null && ((tab.Index + 1) % tab.ShowNumber) != SelectEnteryMenu)
				tab.FocusOn((tab.Index + 1) % tab.ShowNumber);
			if(SelectEnteryMenu == 1)
				ChangeViewToSpecial(null);
			else if(SelectEnteryMenu == 2)
				ChangeViewToPremium(null);
			else
				ChangeViewToSeason(null);
		}
	}
	
	/// <summary>
	/// Picks the user-data "has new level" query that fits the row's category. It then sets
	/// selected and looked from the stored NewLevelData, and raises the category's new flag when
	/// the row is selected but not yet looked at.
	/// </summary>
	private void UpdateNewLevelFlow(SeasonData seasonData)
	{
		bool hasNewSeasonLevel = false;
		if(seasonData.isSpecial)
		{
			hasNewSeasonLevel = UserData.Instance.HasNewSeasonLevelWithSpecial(seasonData.bindname);
		}
		else if(seasonData.isPremium)
		{
			hasNewSeasonLevel = UserData.Instance.HasNewWithPremiumOrKids(seasonData.bindname, LevelProgress.PREMIUM);
		}
		else if(seasonData.isKids)
		{
			hasNewSeasonLevel = UserData.Instance.HasNewWithPremiumOrKids(seasonData.bindname, LevelProgress.KIDS);
		}
		else
		{
			hasNewSeasonLevel = UserData.Instance.HasNewSeasonLevel(seasonData.bindname);
		}
		// Reset first, so a missing NewLevelData leaves the row neither selected nor looked.
		seasonData.selected = false;
		seasonData.looked = false;
		NewLevelData nld = UserData.Instance.GetSeasonLevel(seasonData.bindname);
		if(nld != null)
		{
			seasonData.looked = nld.looked;
			if(hasNewSeasonLevel && !seasonData.locked)
			{
				seasonData.selected = true;
			}
		}	
		
		// Kids rows update their own fields but never raise a tab flag, because kids mode has no
		// tabs.
		if(!seasonData.isKids && seasonData.selected && !seasonData.looked)
		{
			if(seasonData.isSpecial)
				_isGetSelectedSpecial = true;
			else if(seasonData.isPremium)
				_isGetSelectedPremium = true;
			else
				_isGetSelectedSeason = true;
		}
			
	}
	
	/// <summary>
	/// Decides whether the row's daily mission still needs attention. If the row has no
	/// DailyMissionLevelData, dailylooked stays false and the category flag is raised. Example: a
	/// season with no daily data gives _isDailyLookedSeason = true.
	/// </summary>
	private void UpdateDailyLookLevelFlow(SeasonData seasonData)
	{
		bool hasDailyMissionSeasonLevel = false;
		if(seasonData.isSpecial)
		{
			hasDailyMissionSeasonLevel = UserData.Instance.HasDailyMissionSeasonLevelWithSpecial(seasonData.bindname);
		}
		else if(seasonData.isPremium)
		{
			hasDailyMissionSeasonLevel = UserData.Instance.HasDailyMissionWithPremiumOrKids(seasonData.bindname, LevelProgress.PREMIUM);
		}
		else if(seasonData.isKids)
		{
			hasDailyMissionSeasonLevel = UserData.Instance.HasDailyMissionWithPremiumOrKids(seasonData.bindname, LevelProgress.KIDS);
		}
		else
		{
			hasDailyMissionSeasonLevel = UserData.Instance.HasDailyMissionSeasonLevel(seasonData.bindname);
		}
		seasonData.dailylooked = false;
		DailyMissionLevelData dlv = UserData.Instance.GetSeasonLevelFromDailyMissionData(seasonData.bindname);
		if(dlv != null)
		{
			// With an active daily mission on an unlocked row, the stored looked state is copied.
			// Otherwise the row counts as looked, so no daily badge is asked for.
			if(hasDailyMissionSeasonLevel && !seasonData.locked )
			{
				seasonData.dailylooked = dlv.dailylooked;
			}
			else
			{
				seasonData.dailylooked = true;
			}
		}	
		
		if(!seasonData.isKids && !seasonData.dailylooked )
		{
			if(seasonData.isSpecial)
				_isDailyLookedSpecial = true;
			else if(seasonData.isPremium)
				_isDailyLookedPremium = true;
			else
				_isDailyLookedSeason = true;
		}
		
	}
	

	/// <summary>
	/// Marks a row as an event when its entry in LevelFlow content (id 1u) is selected. Special
	/// packs are looked up as a level and sub-level split at "##"; other rows are looked up as a
	/// top-level name equal to bindname.
	/// </summary>
	private void UpdateEventLevelFlow(SeasonData seasonData)
	{
		seasonData.isEvent = false;
		if(seasonData.isSpecial)
		{
			string checkName = seasonData.bindname;
			// Example: bind "A##B" looks up top-level level "A" and then its sub-level "B". A bind
			// without "##" leaves isEvent false.
			int index = checkName.IndexOf("##");
			if(index != -1)
			{
				string levelName = checkName.Substring(0, index);
				string subLevelName = checkName.Substring(index + 2, checkName.Length - (index + 2));
				LevelFlowContent levelFlowContents = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
				LevelFlowContent.Level level = levelFlowContents.level_flow.levels.Find(delegate(LevelFlowContent.Level lvl) {
					return lvl.name == levelName;
				});
				if(level != null)
				{
					LevelFlowContent.Level subLevel = level.levels.Find(delegate(LevelFlowContent.Level lvl) {
						return lvl.name == subLevelName;
					});
					if(subLevel != null)
					{
						if(subLevel.selected)
							seasonData.isEvent = true;
					}
				}
			}
		}
		else
		{
			LevelFlowContent levelFlowContents = ContentManager.instance.findContent(1u, ContentType.LevelFlow) as LevelFlowContent;
			LevelFlowContent.Level level = levelFlowContents.level_flow.levels.Find(delegate(LevelFlowContent.Level lvl) {
				return lvl.name == seasonData.bindname;
			});
			if(level != null)
			{
				// Non-special rows must also be unlocked to count as an event; special rows are
				// never locked.
				if(level.selected && !seasonData.locked)
					seasonData.isEvent = true;
			}
		}
		
		if(seasonData.isEvent)
		{
			if(seasonData.isSpecial)
				_isEventSpecial = true;
			else if(seasonData.isPremium)
				_isEventPremium = true;
			else
				_isEventSeason = true;
		}
			
	}
	
	/// <summary>
	/// Sets isDaily when user data reports a daily level for the row, NewLevelData exists, and the
	/// row is unlocked. It never sets isDaily back to false, so it relies on a newly created
	/// SeasonData starting at false.
	/// </summary>
	private void UpdateDailyLevelFlow(SeasonData seasonData)
	{
		bool hasDailySeasonLevel = false;
		if(seasonData.isSpecial)
		{
			hasDailySeasonLevel = UserData.Instance.HasDailySeasonLevelWithSpecial(seasonData.bindname);
		}
		else if(seasonData.isPremium)
		{
			hasDailySeasonLevel = UserData.Instance.HasDailyWithPremiumOrKids(seasonData.bindname, LevelProgress.PREMIUM);
		}
		else if(seasonData.isKids)
		{
			hasDailySeasonLevel = UserData.Instance.HasDailyWithPremiumOrKids(seasonData.bindname, LevelProgress.KIDS);
		}
		else 
		{
			hasDailySeasonLevel = UserData.Instance.HasDailySeasonLevel(seasonData.bindname);
		}
		NewLevelData nld = UserData.Instance.GetSeasonLevel(seasonData.bindname);
		if(nld != null && hasDailySeasonLevel && !seasonData.locked)
		{
			seasonData.isDaily = true;
		}

		if(!seasonData.isKids && seasonData.isDaily)
		{
			if(seasonData.isSpecial)
				_isDailySpecial = true;
			else if(seasonData.isPremium)
				_isDailyPremium = true;
			else
				_isDailySeason = true;
		}
	}
	
	/// <summary>
	/// Shows or hides the tab bar together with the "new" and "new daily" tab badges. Passing true
	/// makes all six badges visible regardless of the flags UpdateSpecialButton applied.
	/// </summary>
	void ShowTabButton(bool visible)
	{
		if(tab == null)
			tab = GetObjectByPath("menu_episode") as UITab;
		if(tab != null)
			tab.MakeVisible(visible);
		
		UISprite seasonNewSprite = GetObjectByName("tab_season_new") as UISprite;
		UISprite specialNewSprite = GetObjectByName("tab_special_new") as UISprite;
		UISprite premiumNewSprite = GetObjectByName("tab_premium_new") as UISprite;
		if(seasonNewSprite != null)
			seasonNewSprite.MakeVisible(visible);
		if(specialNewSprite != null)
			specialNewSprite.MakeVisible(visible);
		if(premiumNewSprite != null)
			premiumNewSprite.MakeVisible(visible);
		
		UISprite seasonNewDailySprite = GetObjectByName("tab_season_new_daily") as UISprite;
		UISprite specialNewDailySprite = GetObjectByName("tab_special_new_daily") as UISprite;
		UISprite premiumNewDailySprite = GetObjectByName("tab_premium_new_daily") as UISprite;
		if(seasonNewDailySprite != null)
			seasonNewDailySprite.MakeVisible(visible);
		if(specialNewDailySprite != null)
			specialNewDailySprite.MakeVisible(visible);
		if(premiumNewDailySprite != null)
			premiumNewDailySprite.MakeVisible(visible);
	}
	
	/// <summary>
	/// Sets up the tab styles and turns the flags from InitEpisodeList into tab badges. A category
	/// with no pack available for this bundle version gets all its badges hidden.
	/// </summary>
	void UpdateSpecialButton()
	{
		bool hasSpecialLevel = false;
		bool hasPremiumLevel = false;
		
		LevelPackConfigContent levelPackConfig = ContentManager.instance.findContent(ContentType.LevelPackConfig) as LevelPackConfigContent;
		if(levelPackConfig != null)
		{
			foreach(LevelPackConfigContent.LevelPackData packData in levelPackConfig.level_pack_list)
			{
				if(packData.level_pack_name.Equals(LevelProgress.SPECIAL_LEVELS))
				{
					foreach(LevelPackConfigContent.LevelPack_Data packArc in packData.packArc)
					{
						if(packArc.isAvailablePack(CurrentBundleVersion.Version))
						{
							hasSpecialLevel = true;
							// This break leaves only the inner loop; finding one available pack is
							// enough to show the tab's badges.
							break;	
						}	
					}
				}
				if(packData.level_pack_name.Equals(LevelProgress.PREMIUM))
				{
					foreach(LevelPackConfigContent.LevelPack_Data packArc in packData.packArc)
					{
						if(packArc.isAvailablePack(CurrentBundleVersion.Version))
						{
							hasPremiumLevel = true;
							break;
						}	
					}
				}
			}
		}
		
		UISprite seasonEventIcon =  GetObjectByName("tab_season_event") as UISprite;
		UISprite specialEventIcon =  GetObjectByName("tab_special_event") as UISprite;
		UISprite premiumEventIcon =  GetObjectByName("tab_premiuml_event") as UISprite;
		
		UISprite seasonNewIcon =  GetObjectByName("tab_season_new") as UISprite;
		UISprite specialNewIcon =  GetObjectByName("tab_special_new") as UISprite;
		UISprite premiumNewIcon =  GetObjectByName("tab_premium_new") as UISprite;
				
		UISprite seasonDailyIcon =  GetObjectByName("tab_season_daily") as UISprite;
		UISprite specialDailyIcon =  GetObjectByName("tab_special_daily") as UISprite;
		UISprite premiumDailyIcon =  GetObjectByName("tab_premium_daily") as UISprite;
		
		UISprite seasonNewDailyIcon =  GetObjectByName("tab_season_new_daily") as UISprite;
		UISprite specialNewDailyIcon =  GetObjectByName("tab_special_new_daily") as UISprite;
		UISprite premiumNewDailyIcon =  GetObjectByName("tab_premium_new_daily") as UISprite;
		
		// Each call appends more style entries to DefaultButton and EffectButton, so this method
		// is only run once, from Start.
		tab = GetObjectByPath("menu_episode") as UITab;
		
		if(tab != null)
		{
			tab.DefaultButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "button_off", new Color(1,1,1), string.Empty));
			tab.DefaultButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", string.Empty, new Color(1,1,1,1), "FontNicotine40"));
			
			tab.EffectButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "button_disable", new Color(1,1,1), string.Empty));
			tab.EffectButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", string.Empty, new Color(1,1,1,1), "FontNicotine40"));
		}
		
		if (tab != null)
		{		
			//Check special button
			if(hasSpecialLevel)
			{
				// When a special pack is both new and an event, the event flag is dropped so only
				// the "new" badge shows.
				if(_isGetSelectedSpecial && _isEventSpecial)
		        {
		            _isEventSpecial = false;
		        }
				if(_isGetSelectedSpecial)
				{
					// These sprites are used without null checks whenever the tab exists, so the
					// layout has to contain every special and premium badge sprite.
					specialNewIcon.MakeVisible(true);
				}
				else
				{
					specialNewIcon.MakeVisible(false);
				}
	            // The "new daily" badge needs three things: a daily mission not yet looked at,
	            // daily missions enabled, and a row with a daily level.
	            if (_isDailyLookedSpecial && UserData.Instance.IsDailyMissionEnable() && _isDailySpecial)
	            {
	                specialNewDailyIcon.MakeVisible(true);
	            }
	            else
	            {
	                specialNewDailyIcon.MakeVisible(false);
	            }
				
	            if (_isEventSpecial)
	                specialEventIcon.MakeVisible(true);
	            else
	                specialEventIcon.MakeVisible(false);

	            if (_isDailySpecial)
	                specialDailyIcon.MakeVisible(false);
	            else
	                specialDailyIcon.MakeVisible(false);
			}
			else
			{
				specialNewIcon.MakeVisible(false);
				specialNewDailyIcon.MakeVisible(false);
				specialEventIcon.MakeVisible(false);
				specialDailyIcon.MakeVisible(false);
			}
			
			//Check premium button
			if(hasPremiumLevel)
			{
				if(_isGetSelectedPremium)
				{
					premiumNewIcon.MakeVisible(true);
				}
				else
				{
					premiumNewIcon.MakeVisible(false);
				}
				
				if(_isDailyLookedPremium && UserData.Instance.IsDailyMissionEnable() && _isDailyPremium)
		        {
		            premiumNewDailyIcon.MakeVisible(true);
		        }
		        else
		        {
		            premiumNewDailyIcon.MakeVisible(false);
		        }

	            if (_isDailyPremium)
	                premiumDailyIcon.MakeVisible(false);
	            else
	                premiumDailyIcon.MakeVisible(false);
			}
			else
			{
				premiumNewIcon.MakeVisible(false);
				premiumNewDailyIcon.MakeVisible(false);
				premiumDailyIcon.MakeVisible(false);
			}
			
			// Seasons follow the same rule: "new" suppresses "event".
			if(_isGetSelectedSeason && _isEventSeason)
	        {
	            _isEventSeason = false;
	        }
			if(seasonNewIcon != null)
			{
				if(_isGetSelectedSeason)
				{
					seasonNewIcon.MakeVisible(true);
				}
				else
				{
					seasonNewIcon.MakeVisible(false);
				}
	            
			}
			if (seasonNewDailyIcon != null)
			{
				if(_isDailyLookedSeason && UserData.Instance.IsDailyMissionEnable() && _isDailySeason)
		        {
		            seasonNewDailyIcon.MakeVisible(true);
		        }
		        else
		        {
		            seasonNewDailyIcon.MakeVisible(false);
		        }
			}
	        

			if(seasonEventIcon != null)
			{
				if(_isEventSeason)
				{
					seasonEventIcon.MakeVisible(true);
				}
				else
				{
					seasonEventIcon.MakeVisible(false);
				}
			}

	        if (seasonDailyIcon != null)
	        {
	            if (_isDailySeason)
	            {
	                seasonDailyIcon.MakeVisible(false);
	            }
	            else
	            {
	                seasonDailyIcon.MakeVisible(false);
	            }
	        }
		}
		
	}

	#endregion

	#region Event Handler
	
	/// <summary>
	/// Handles a tap on a list row. Regular seasons open EpisodeMenu or show an unlock hint. Packs
	/// with a sku open if their IAP key is unlocked and otherwise start a purchase. Packs without a
	/// sku open directly.
	/// </summary>
	[UIMethod("OnEpisodeSeasonClicked")]
	public void OnEpisodeSeasonClicked(UIObject receiver){
        // A preceding cancel (drag) event swallows exactly one click and clears the flag.
        if (_isSlide)
        {
            _isSlide = false;
            return;
        }
		UIListItemData data_container = receiver.CustomData as UIListItemData;
		if (data_container != null)
		{
			SeasonData data = data_container.ItemObject as SeasonData;
			if (data != null)
			{
				SeedSoundManager.PlaySound("35",1);

				if(!data.isSpecial && !data.isPremium && !data.isKids)
				{
					// An unlocked season stores selectedSeason, which EpisodeMenu uses, before the
					// view switch.
					if(UserData.Instance.data.levelProgressData.HasSeason(data.bindname))
					{
						m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
						UserData.Instance.data.selectedSeason = data.bindname;
						MainFrameSceneSwitchToView(new EpisodeMenu(m_Parent));
					}
					else
					{
						// Locked "Season N" rows name Season N+1 in the unlock message. Example:
						// "Season 3" passes "Season 4" through ReNameSaesonName. Names in any
						// other form get the generic not-unlocked message.
						string[] split = data.bindname.Split(new string[]{" "}, System.StringSplitOptions.RemoveEmptyEntries);
						if (split.Length == 2 && split[0].CompareTo("Season") == 0)
						{
							int nextAvailableSeason;
							bool converted;
							converted = int.TryParse(split[1], out nextAvailableSeason);
							if(converted)
							{
								string newName = UserData.Instance.data.levelProgressData.ReNameSaesonName(split[0] + " " + (nextAvailableSeason + 1));
								
								string message = string.Format(Localization.GetString("id_common_string_unlock_chapter"), newName);
								
								UIMessageBox msg = new UIMessageBox(message, UIMessageBox.ShowButton.Ok);
								msg.Start(false,false);
								return;
							}
						}
						
						UIMessageBox msg2 = new UIMessageBox(Localization.GetString("id_common_string_not_yet_unlock"), UIMessageBox.ShowButton.Ok);
						msg2.Start(false,false);
					}
				}
				//Unlock IAP Levels
				else if(!string.IsNullOrEmpty(data.sku))
				{
					// Unlock state for pack rows comes from IAPLevelKeyData keyed by pack name,
					// not from data.locked.
					if(IsEpisodeUnlocked(data))
					{
						m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
						UserData.Instance.data.selectedSeason = data.bindname;
						UserData.Instance.data.selectedSpPack = data.name;
						MainFrameSceneSwitchToView(new EpisodeMenu(m_Parent));
					}
					else
					{
						// Must be set before the purchase chain starts. The request, restore and
						// purchase callbacks all read its sku.
						m_CurrentSelectedData = data;
						// This one pack first asks the player to confirm a description box. Only
						// Yes goes on to the store request.
						if(data.name == LevelProgress.PACK_TRICKSTER_PACK)
						{
							string message = string.Format(Localization.GetString("id_episode_entry_menu_trickster_pack_description"));
							UIMessageBox msg2 = new UIMessageBox(message, UIMessageBox.ShowButton.YesNo);
							msg2.SetOnYES(delegate(UIObject obj) {
								CallRequestIAPItems();
							});
							msg2.Start(false,false);
						}
						else
						{
							CallRequestIAPItems();
						}
					}
				}
				else
				{
					// Rows with no sku open EpisodeMenu with no unlock check here.
					DebugUtils.Log("sku is empty or null");
					m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
					UserData.Instance.data.selectedSeason = data.bindname;
					UserData.Instance.data.selectedSpPack = data.name;
					MainFrameSceneSwitchToView(new EpisodeMenu(m_Parent));
				}
			}
		}

	}

	private bool IsEpisodeUnlocked(SeasonData data)
	{
		if(data != null)
		{
			// Checks the unlock key for the part of bindname after "##".
			return IAPLevelKeyData.IsUnlock(GetPackName(data.bindname));
		}
		return false;
	}
	
	
		[UIMethod("OnEpisodeSeasonCancelled")]
	public void OnEpisodeSeasonCancelled(UIObject receiver){
        // Fired when the touch on a row is cancelled. The next OnEpisodeSeasonClicked call is
        // swallowed.
        _isSlide = true;
	}
	[UIMethod("ChangeViewToSpecial")]
	public void ChangeViewToSpecial(UIObject receiver){
		// Rebuilds only when the tab accepts focus on index 1; otherwise the list is left as it
		// is.
		if(tab.FocusOn(1))
		{
			SelectEnteryMenu = 1;
			if(m_ListView!=null)
			{
            	m_ListView.RemoveAllItemData();
				
				LevelPackConfigContent LevelPackConfig = ContentManager.instance.findContent(ContentType.LevelPackConfig) as LevelPackConfigContent;
				if(LevelPackConfig != null)
				{
					// Special flags are reset and recomputed while the rows are rebuilt. The tab
					// badges themselves are not updated here.
					_isGetSelectedSpecial = false;
                    _isDailyLookedSpecial = false;
					_isEventSpecial = false;
                    _isDailySpecial = false;
					foreach(LevelPackConfigContent.LevelPackData packData in LevelPackConfig.level_pack_list)
					{
						if(packData.level_pack_name.Equals(LevelProgress.SPECIAL_LEVELS))
						{
							foreach(LevelPackConfigContent.LevelPack_Data packArc in packData.packArc)
							{
								DebugUtils.Log("pack name : " + packArc.name + ", bind : "
									+ packArc.bind + ", purchase : " + packArc.purchase + ", purchase facebook : "
									+ packArc.purchase_facebook + ", purchase samsung : " + packArc.purchase_samsung
									+ ", banner image name : " + packArc.getImageName());
								if(packArc.isAvailablePack(CurrentBundleVersion.Version))
								{
									SeasonData data = new SeasonData();
									data.name = packArc.title;
									data.bindname = packArc.bind;
									data.imageName = packArc.getImageName();
									data.locked = false;
									data.isSpecial = true;
									data.isOpenAll = true;
									data.sku = m_IAPHelper.ResolveSKUName(packArc.purchase);
									if(packArc.open_all == 0)
										data.isOpenAll = false;
									// The item data is attached before the helpers run. The list
									// holds this SeasonData object, so the fields the helpers set
									// are the ones drawn.
									UIListItemData item_data = m_ListView.CreateNewItemData();
									item_data.ItemObject = data;
									UpdateNewLevelFlow(data);
									UpdateEventLevelFlow(data);
									UpdateDailyLookLevelFlow(data);
									UpdateDailyLevelFlow(data);
								}
							}
						}
					}
				}
				// Draws from the first page; the scroll callback may then update ScrollValue.
				m_ListView.UpdatePage(0);
	        }
		}
	}
	
	[UIMethod("ChangeViewToSeason")]
	public void ChangeViewToSeason(UIObject receiver){
		if(tab.FocusOn(0))
		{
			SelectEnteryMenu = 0;
			if(m_ListView!=null)
			{
            	m_ListView.RemoveAllItemData();
				
				SeasonConfigContent SeasonConfig = ContentManager.instance.findContent(ContentType.SeasonConfig) as SeasonConfigContent;
				_isGetSelectedSeason = false;
				_isDailyLookedSeason = false;
				_isEventSeason = false;
				// Same season filter and lock rule as InitEpisodeList, but each row is added to
				// the list.
				foreach(SeasonConfigContent.Season season in SeasonConfig.season_data)
				{
					if(season.available_play == 1)
					{
						SeasonData data = new SeasonData();
						data.name = season.title;
						data.bindname = season.bind_season;
						data.imageName = season.getPlaySeasonImageName();
						data.locked = !UserData.Instance.data.levelProgressData.HasSeason(season.bind_season);
						data.isOpenAll = false;
						UIListItemData item_data = m_ListView.CreateNewItemData();
						item_data.ItemObject = data;
						UpdateNewLevelFlow(data);
						UpdateEventLevelFlow(data);
						UpdateDailyLookLevelFlow(data);
						UpdateDailyLevelFlow(data);
					}
				}
				m_ListView.UpdatePage(0);
			}
		}
	}
	
	[UIMethod("ChangeViewToPremium")]
	public void ChangeViewToPremium(UIObject receiver){
		if(tab.FocusOn(2))
		{
			SelectEnteryMenu = 2;
			if(m_ListView!=null)
			{
            	m_ListView.RemoveAllItemData();
                LevelPackConfigContent LevelPackConfig = ContentManager.instance.findContent(ContentType.LevelPackConfig) as LevelPackConfigContent;
				_isGetSelectedPremium = false;
				_isEventPremium = false;
				_isDailyLookedPremium = false;
				_isDailyPremium = false;
				foreach(LevelPackConfigContent.LevelPackData packData in LevelPackConfig.level_pack_list)
				{
					if(packData.level_pack_name.Equals(LevelProgress.PREMIUM))
					{
						foreach(LevelPackConfigContent.LevelPack_Data packArc in packData.packArc)
						{
							if(packArc.isAvailablePack(CurrentBundleVersion.Version))
							{
								string packName = GetPackName(packArc.bind);
								// Same free/paid filtering and lock rule as the premium branch of
								// InitEpisodeList.
								if(UserData.Instance.IsPaidPackByName(GetPackName(packArc.paid_pack)) && string.Compare(packName, GetPackName(packArc.free_pack)) == 0)
									continue;
									
								SeasonData data = new SeasonData();
								data.name = packArc.title;
								data.bindname = packArc.bind;
								data.imageName = packArc.getImageName();
								data.isPremium = true;
								data.locked = string.Compare(packName, GetPackName(packArc.paid_pack)) == 0?!UserData.Instance.IsPaidPackByName(GetPackName(packArc.paid_pack)) : false;
								data.isOpenAll = (packArc.open_all == 0)?false:true;
								data.sku = m_IAPHelper.ResolveSKUName(packArc.purchase);
								UIListItemData item_data = m_ListView.CreateNewItemData();
								item_data.ItemObject = data;
								UpdateNewLevelFlow(data);
								UpdateDailyLookLevelFlow(data);
								UpdateDailyLevelFlow(data);
							}
						}
					}
					
				}
				m_ListView.UpdatePage(0);
			}
		}
	}
	
	/// <summary>
	/// Has no tab focus and no UIMethod attribute; it is called from Start and RefreshView when
	/// KidsEpisode is set.
	/// </summary>
	public void ChangeViewToKids(UIObject receiver)
	{
		if(m_ListView!=null)
		{
        	m_ListView.RemoveAllItemData();
            LevelPackConfigContent LevelPackConfig = ContentManager.instance.findContent(ContentType.LevelPackConfig) as LevelPackConfigContent;
																
			foreach(LevelPackConfigContent.LevelPackData packData in LevelPackConfig.level_pack_list)
			{
				if(packData.level_pack_name.Equals(LevelProgress.KIDS))
				{
					foreach(LevelPackConfigContent.LevelPack_Data packArc in packData.packArc)
					{
						if(packArc.isAvailablePack(CurrentBundleVersion.Version))
						{
							string packName = GetPackName(packArc.bind);
							if(UserData.Instance.IsPaidPackByName(GetPackName(packArc.paid_pack)) && string.Compare(packName, GetPackName(packArc.free_pack)) == 0)
								continue;
							
							SeasonData data = new SeasonData();
							data.name = packArc.title;
							data.bindname = packArc.bind;
							data.imageName = packArc.getImageName();
							data.isKids = true;
							data.locked = string.Compare(packName, GetPackName(packArc.paid_pack)) == 0?!UserData.Instance.IsPaidPackByName(GetPackName(packArc.paid_pack)) : false;
							data.isOpenAll = (packArc.open_all == 0)?false:true;
							data.sku = m_IAPHelper.ResolveSKUName(packArc.purchase);
							UIListItemData item_data = m_ListView.CreateNewItemData();
							item_data.ItemObject = data;
							UpdateNewLevelFlow(data);
							UpdateDailyLookLevelFlow(data);
							UpdateDailyLevelFlow(data);
						}
					}
				}
				
			}
			m_ListView.UpdatePage(0);
		}
	}
	
	/// <summary>
	/// Page buttons step the list by one page. The scroll callback then updates the arrows.
	/// </summary>
	[UIMethod("ScrollUp")]
	public void ScrollUp(UIObject receiver){
		
		if(m_ListView != null)
			m_ListView.PreviousPage();
		
	}
	
	[UIMethod("ScrollDown")]
	public void ScrollDown(UIObject receiver){
		
		if(m_ListView != null)
			m_ListView.NextPage();
		
	}
	#endregion

	#region Call From MFS
	/// <summary>
	/// Back does nothing while the tutorial state is 4. If the sliding menu is showing, back only
	/// hides it. Otherwise it fades to NewsMenu and re-enables the sliding menu.
	/// </summary>
	[UIMethod("OnBack")]
	public void OnBack(UIObject receiver){
		if(UserData.Instance.data.UITutorialState == 4)
		{ //do nothing
		}
		else if(!UserData.Instance.isSlidingMenuHidden)
		{
			m_Parent.HideSlidingMenu();
		}
		else
		{
			m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.ALPHA_FADE;
			MainFrameSceneSwitchToView(new NewsMenu(m_Parent));
			m_Parent.HideSlidingMenu();
			m_Parent.EnableSlidingMenu(true);
		}
	}
	#endregion

	#region IAP

	/// <summary>
	/// Created in the constructor. Its callbacks drive the request, restore and purchase chain
	/// below.
	/// </summary>
	private InAppPurcahseHelper m_IAPHelper;
	private SeasonData m_CurrentSelectedData;
	/// <summary>
	/// Returns the part of name after the first "##", for example "X##gold" gives "gold". Null
	/// input, or input without "##", returns string.Empty.
	/// </summary>
	public static string GetPackName(string name)
	{
		if(name == null)
			return string.Empty;
		int index = name.IndexOf("##");
		if(index == -1)
			return string.Empty;
		return name.Substring(index + 2, name.Length - (index + 2));
	}
	
	/// <summary>
	/// Buys the selected pack's sku after a 0.01 s tween delay, so the store call runs on a later
	/// update instead of inside the calling callback.
	/// </summary>
	private void MakePurchase()
	{
		GoTweenChain chain = Factory.CreateTweenChain();
		chain.appendDelay(0.01f);
		chain.setOnCompleteHandler( (tween) =>
		{
			if(m_IAPHelper != null)
			{
				int purchaseStatus = m_IAPHelper.BuyProduct(m_CurrentSelectedData.sku);
				// A status of 0 leaves the waiting box open until the purchase callbacks close it.
				// A positive status closes it at once. A negative status shows a failure message
				// and closes it.
				if(purchaseStatus>=0){
					if(purchaseStatus != 0)	//not success
					{
						UIWaitingMessageBox.instance.Close();
					}
				}else{
					DebugUtils.Log("Make Purchase error: "+ purchaseStatus);
					string message = Localization.GetString("id_episode_entry_menu_failed_to_unlock_the_level");
					UIMessageBox msg = new UIMessageBox(message, UIMessageBox.ShowButton.Ok);
					msg.Start(false,false);
					UIWaitingMessageBox.instance.Close();
				}
			}
		});	
		chain.play();
	}
	
   	
	
	
	#region Purchase
	/// <summary>
	/// Closes the waiting box and parses the store result. A pack is unlocked only when the
	/// returned product id contains the selected sku. Parse errors log a code and show error box
	/// 822.
	/// </summary>
	public void OnPurchaseComplete(string result)
	{
		DebugUtils.Log("InAppPurchaseMenu.OnPurchaseComplete --> "+ result);
		UIWaitingMessageBox.instance.Close();
		if(m_IAPHelper != null)
		{
		
			string productId = string.Empty;
			int purchaseResult = m_IAPHelper.ProcessPurchaseResult(result, out productId);
			if(purchaseResult >=0)		//Successfully completed purchase
			{
				if(m_CurrentSelectedData != null)
				{
					if(productId.Contains(m_CurrentSelectedData.sku))		
					{
						// On a successful unlock the view is refreshed at once and again when the
						// message is dismissed. The user data is then saved so the unlock
						// persists.
						if(UserData.UnlockPaidLevelPack(productId))
						{
							RefreshView();
							LogData.LogMessageKVP("DidPurchase", m_CurrentSelectedData.sku);
							UIMessageBox msg = new UIMessageBox(Localization.GetString("id_episode_entry_menu_unlock_level_pack"), UIMessageBox.ShowButton.Ok);
							msg.SetOnOK(delegate(UIObject obj) {
								RefreshView();
							});
							msg.Start(false,false);
							
							UserData.Instance.Save();	
						}
						else
						{
							LogData.LogMessageKVP("DidPurchaseFail-001", m_CurrentSelectedData.sku);
						}
					}
					else 
					{
						// A product id that does not contain the selected sku is logged with the
						// returned and expected values, and nothing is unlocked.
						Dictionary<string, object> tmp = new Dictionary<string, object>();
						Dictionary<string, string> tmp2 = new Dictionary<string, string>();
						tmp2.Add("Returned", productId);
						tmp2.Add("Expected", m_CurrentSelectedData.sku);
						tmp.Add("CreditError-005", tmp2);
						LogData.LogDictionary(tmp);
					}
				}
			}
			else					//purchase error
			{
				if(purchaseResult == -1)			//Parse receipt faiiled
				{
					FlurryBindings.LogError("CreditError-004", "ParseReceiptFailed");
					LogData.LogMessageKVP("CreditError-004", "ParseReceiptFailed");
				}
				else if(purchaseResult == -2)	//No item Id found
				{
					FlurryBindings.LogError("CreditError-003", "NoSkuId");
					LogData.LogMessageKVP("CreditError-003", "NoSkuId");
				}
				else
				{
					LogData.LogMessageKVP("CreditError-Unknown", purchaseResult.ToString());
				}
				DisplayErrorMsgBox(822);
			}
		}		
	}
	
	/// <summary>
	/// Shows the store's failure text in a localized message. The log key gets the text with spaces
	/// and dots removed.
	/// </summary>
	public void OnPurchaseFailed(string result)
	{
		
		UIWaitingMessageBox.instance.Close();
		string message = string.Format(Localization.GetString("id_iap_msgbox_purchase_fail"), result);
		UIMessageBox msg = new UIMessageBox(message, UIMessageBox.ShowButton.Ok);
		msg.Start(false, false);
		// Log the analysis
		LogData.LogMessageKVP("DidPurchaseFail-002", result.Replace(" ", string.Empty).Replace(".", string.Empty));
		
	}
	
	#endregion
	
	#region Request

	/// <summary>
	/// Starts the store request and shows a failure message if it could not be started.
	/// </summary>
	public void CallRequestIAPItems()
	{

		bool success = RequestIAPItems();
		if(!success)
		{
			DebugUtils.Log("RequestIAPItems return false!!");
			string message = Localization.GetString("id_episode_entry_menu_failed_to_unlock_the_level");
			UIMessageBox msg = new UIMessageBox(message, UIMessageBox.ShowButton.Ok);
			msg.Start(false,false);
		}
	}
	/// <summary>
	/// Opens the waiting box only when the request started. A later request, restore or purchase
	/// callback closes it.
	/// </summary>
	public bool RequestIAPItems()
	{
		
		DebugUtils.Log("Requesting IAP Items....");
		if(m_IAPHelper != null)
		{
			if(m_IAPHelper.RequestNonConsumableIAPItems())
			{
				UIWaitingMessageBox.instance.PostOpen();
				return true;
			}
			else
			{
				DebugUtils.Log("RequestIAPItems: Help return false");	
			 	FlurryBindings.LogError("IAPError", "RequestIAPItemsFailed");
				LogData.LogMessageKVP("IAPError", "RequestIAPItemsFailed");
			}
		}
		return false;
	}

	/// <summary>
	/// After a successful item request, a short delay passes before a restore is tried. If
	/// RestorePurchase returns false, the purchase happens at once; otherwise OnRestoreComplete or
	/// OnRestoreFailed continues the chain.
	/// </summary>
	public void OnRequestComplete(string result)
	{
		if(m_IAPHelper != null)
		{
  			GoTweenChain chain = Factory.CreateTweenChain();
			chain.appendDelay(0.01f);
			chain.setOnCompleteHandler( (tween) =>
			{
				if(!m_IAPHelper.RestorePurchase())
				{
					MakePurchase();
				}
			});	
			chain.play();
		}
	}
	
	public void OnRequestFail(string result)
	{
		UIWaitingMessageBox.instance.Close();
		DebugUtils.Log("Request Failed! --> " + result);
		DisplayErrorMsgBox(821);
	}
	#endregion
	
	#region Restore
	/// <summary>
	/// Looks for a restored product among the "success" entries. The first entry that the selected
	/// sku contains unlocks its pack, saves, refreshes on OK and closes the waiting box. If none
	/// matches, the purchase goes ahead.
	/// </summary>
	public void OnRestoreComplete(Dictionary<string, List<string>> purchases)
	{
		DebugUtils.Log("[InAppPurchaseMenu] OnRestoreComplete: " + purchases);
		
		bool found = false;
		if(purchases.ContainsKey("success"))
		{
			if(purchases["success"] != null)
			{
				if(purchases["success"].Count > 0)
				{
					for(int i = 0; i < purchases["success"].Count; i++)
					{
						if(m_CurrentSelectedData.sku.Contains(purchases["success"][i]))
						{
							DebugUtils.Log("Found Sku: " + m_CurrentSelectedData);
							UIMessageBox msg = new UIMessageBox(Localization.GetString("id_episode_entry_menu_unlock_paid_level"), UIMessageBox.ShowButton.Ok);
							msg.SetOnOK(delegate(UIObject obj) {
								RefreshView();
							});
							msg.Start(false,false);
							found = true;
							UserData.UnlockPaidLevelPack(purchases["success"][i]);
							UserData.Instance.Save();
							UIWaitingMessageBox.instance.Close();
							break;
						}
					}
				}
			}
		}
		if(!found)
		{
			DebugUtils.Log("About to make purchase");
			MakePurchase();
		}
	}
                          
	/// <summary>
	/// A failed restore does not stop the flow; it goes straight on to buying.
	/// </summary>
	public void OnRestoreFailed(string result)
	{
		MakePurchase();
	}
	#endregion
	
	#region Verify
	public void OnVerifyCompleted(string result)
	{
		
	}
	
	public void OnVerifyFailed(string result){
		
	}
	#endregion
	
	/// <summary>
	/// Shows a fixed English error text with the numeric code. Request failures pass 821 and
	/// purchase-result errors pass 822.
	/// </summary>
	void DisplayErrorMsgBox(int errorCode){
		UIMessageBox msgbox = new UIMessageBox("Oops! We encountered an error!\nCode (" + errorCode + ")", UIMessageBox.ShowButton.Ok);
		msgbox.Start(false,false);
	}
	
	#endregion

}
