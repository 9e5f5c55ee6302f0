/*
 * Shows one perk group's skills in a list, lets the player pick the active skill, and lets a
 * locked group be unlocked with crystals. The constructor finds the group's runtime data in
 * ui_perk_data by type and group ID. InitialUI matches it with PerkConfigContent entries, then
 * fills the detail panel, the crystal and confirm buttons, and the list. Picking a skill changes
 * group_data.LookIndex. Confirming rebuilds the saved chosen-perk list from every unlocked group
 * and returns to PerkSkillMenu. While the perk tutorial is unfinished, each step also advances the
 * tutorial.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using GalriVo;
using GalriVo.UIFramework;
using GalriVo.Utility;
using GalriVo.Utility.Text;
using GalriVo.Text;
using GalriVo.Utility.Tools;
using GalriVo.UITutorial ;

public class PerkSelectMenu : ContentView
{
	private ChosePerkList.SavePerkData chose_group ;
	private PerkData ui_perk_data ;
	private PerkData.SkillGroup group_data ;
	/// <summary>
	/// Counted once in InitialUI; ShowPerkDetail shows the group's star cost minus this count.
	/// </summary>
	private int star_number ;
	/// <summary>
	/// These field initializers read the localized strings once, when the menu is constructed.
	/// </summary>
	private readonly string STR_UNLOCKED = Localization.GetString("id_perk_unlocked") ;
	private readonly string STR_LOCKED = Localization.GetString("id_perk_lock") ;
	private readonly string STR_COST_STAR = Localization.GetString("id_perk_cost_star") ;
	private readonly string STR_COST_CRYSTAL = Localization.GetString("id_perk_cost_crystal") ;

	private GalriVo.UIFramework.UIListView list_view ;
	private GalriVo.Utility.Animation.TickerLineAnimation ticker_ani ;
	private PerkConfigContent.PerkData c_perk_data ;
	private PerkConfigContent.GroupData c_group_data ;
	/// <summary>
	/// Set by OnConfirm so that OnBack may leave the screen even before the perk tutorial is
	/// passed.
	/// </summary>
	private bool IsOnConfirm = false ;
	/// <summary>
	/// Set by a touch-cancel event and consumed by the next OnChosePerk, which then returns without
	/// selecting anything.
	/// </summary>
	private bool m_IsClickCancelled = false ;
	/// <summary>
	/// The highlighted list item, kept so its isEnabled flag can be cleared when another skill is
	/// picked.
	/// </summary>
	private GalriVo.UIFramework.UIListItemData last_clicked_item = null ;
	
	public PerkSelectMenu(ChosePerkList.SavePerkData chose_group, PerkData ui_perk_data, MainFrameScene parent) : base(parent)
	{
		UIEventBinder.Register("PerkSelectMenu", this) ;
		
		this.ui_perk_data = ui_perk_data ;
		this.chose_group = chose_group ;
		// SaveSeletPerk later reads LookIndex from every group in ui_perk_data, and this group is
		// one of them.
		group_data = ui_perk_data.GetPerkTypeByID(chose_group.TypeID).GetGroupByID(chose_group.GroupID) ;
	}
	
	public override bool Start()
	{
		// If the layout fails to load, no back handler is registered and Start returns false.
		if(LoadFromFile("UI/UIPerk/PerkSelectLayout", false) == true)
		{
			base.Start() ;
			
			// Register back button
			UIBackButtonManager.Register(OnBack) ;
			
			InitialUI() ;
			
			return true ;
		}
		else
		{
			return false ;
		}
	}
	
	public override void UIModifyByResolution(SceneManager.ScreenType now_resolution)
	{
		if(now_resolution == SceneManager.ScreenType.TYPE_0_56)
		{
			float bottom = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10f) ;
			float top = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -25f) ;
			
			// Menu Title
			this.GetObjectByPath("menu_title").SetPosition(320f, top) ;
			
			// More bar title
			this.GetObjectByPath("more_bar").SetPosition(0f, bottom) ;
		}
	}

	private void InitialUI()
	{
		PerkTutorial tutorial = m_Parent.MainFrameView.GetObjectByPath("ui_tutorial.main_frame") as PerkTutorial ;
		// While the tutorial is unfinished and its frame exists, opening a group advances the
		// tutorial.
		if(UserData.Instance.data.PassPerkTutorial == false && tutorial != null)
		{
			tutorial.ClickGroup() ;
		}
		
		// Read config file
		var configContent = ContentManager.instance.findContent(ContentType.PerkConfig) as PerkConfigContent ;
		c_perk_data = configContent.getPerkByID((uint)chose_group.TypeID) ;
		c_group_data = c_perk_data.getGroupByID((uint)group_data.GroupID) ;

		list_view = GetObjectByPath("item_list") as GalriVo.UIFramework.UIListView ;
		
		// Title Ticker
		ticker_ani = new GalriVo.Utility.Animation.TickerLineAnimation(GetObjectByName("menu_title"), 
										  this, GetType().Name, m_Parent.UICollectInfo.Bound.width) ;
		
		// Panel updates run before the list is set up; InitialListView installs the draw callbacks
		// before ResetListViewItem calls UpdatePage, so the first page is drawn with them.
		star_number = UserData.Instance.data.bag_data.CalculateStarNumber() ;
		ShowPerkLock() ;
		ShowPerkDetail() ;
		ShowCrystalButton() ;
		ShowConfirmButton() ;
		InitialListView() ;
		ResetListViewItem() ;
	}
	
	private void InitialListView()
	{
		if(list_view != null)
		{
			// Each drawn item shows its skill icon from config. The selected item (isEnabled true)
			// is dimmed to 0.7 alpha and the rest are fully opaque. In a locked group, each item
			// shows a lock frame, and skill ID 0 uses "icon_lock". Errors inside the try are
			// logged rather than thrown.
			list_view.SetOnDrawEachItem((UIObject obj) => {
				obj.MakeVisible(true) ;
				UIListItemData item_data = obj.CustomData as UIListItemData ;

				PerkData.SkillData item_dependence = item_data.ItemObject as PerkData.SkillData ;
				PerkConfigContent.SkillData config_dependence = c_group_data.getSkillByID((uint)item_dependence.SkillID) ;
				try 
				{
					if(item_data.isEnabled == true)
					{
						obj.SetAlpha(0.7f) ;
					} 
					else 
					{
						obj.SetAlpha(1.0f) ;
					}
					
					UISprite icon_element = obj.GetObjectByPath("icon") as UISprite ;
					ResourceManager.HelperLoadTexture(icon_element, config_dependence.getImageName()) ;
					if(group_data.IsLock == true)
					{
						// Lock this perk
						obj.GetObjectByName("lock_frame").MakeVisible(true) ;
						
						if(item_dependence.SkillID == 0)
						{
							icon_element.ImageSource = "icon_lock" ;
						}
					}
					else
					{
						// Unlock this perk
						obj.GetObjectByName("lock_frame").MakeVisible(false) ;
					}
				} 
				catch(Exception e) 
				{
					DebugUtils.LogWarning(GetType().ToString() + ".InitialListView : " + e.Message) ;
				}
			}) ;
			
			// Recycled items are hidden here, and the draw callback makes them visible again.
			list_view.SetOnRestoreEachItem((UIObject obj) => {
				obj.MakeVisible(false) ;
			}) ;
			
			// Set listview scroll
			var scroll = list_view.GetObjectByName("scroll") ;
			if(scroll != null)
			{
				// The scroll marker's y is set to (1 - ratio) * y0 because offset is 0; for a
				// start y of 200, a ratio of 0.5 gives 100 and a ratio of 1 gives 0. When slide
				// momentum ends, it fades with the Alpha2Zero config over 0.1 seconds.
				var defaultPosition = scroll.GetPosition() ;
				var v = new Vector2(defaultPosition.x, defaultPosition.y) ;
				var offset = 0f ;
				list_view.SetOnUpdateScroll((float ratio) => {
					scroll.SetAlpha(1) ;
					scroll.SetPosition(v.x, (1 - ratio) * (v.y - offset) + offset) ;
				}) ;
				
				list_view.SetSlideMomentumTerminate((obj) => {
					GoKitTween.Factory.CreateGoTo(scroll, 0.1f, GoKitTween.Configs.Alpha2Zero) ;
				}) ;
			}
		}
	}
	
	/// <summary>
	/// Rebuilds one item per skill, in SkillContainer order, and marks only the item at LookIndex
	/// as selected and as last_clicked_item. If no index matches, nothing is marked and
	/// last_clicked_item keeps its previous value. UpdatePage(0) then redraws from the first page.
	/// </summary>
	private void ResetListViewItem()
	{
		if(list_view != null)
		{
			list_view.RemoveAllItemData() ;
			int index = 0 ;
			foreach(PerkData.SkillData skill_data in group_data.SkillContainer)
			{
				UIListItemData item_data = list_view.CreateNewItemData() ;
				item_data.ItemObject = skill_data ;
				
				if(index == group_data.LookIndex)
				{
					last_clicked_item = item_data ;
					item_data.isEnabled = true ;
				}
				else
				{
					item_data.isEnabled = false ;
				}
				index++ ;
			}
			list_view.UpdatePage(0) ;
		}
	}
	
	/// <summary>
	/// Replaces the whole saved list, not just this group's entry. Locked types and locked groups
	/// are skipped, and each remaining group adds (type ID, group ID, skill at its LookIndex). For
	/// example, two unlocked types with 3 and 2 unlocked groups save 5 entries.
	/// </summary>
	private void SaveSeletPerk()
	{
		List<ChosePerkList.SavePerkData> save_data = UserData.Instance.data.ChosePerk.ListData ;
		save_data.Clear() ;
		
		foreach(PerkData.TypeData type_data in ui_perk_data.EveryType)
		{
			if(type_data.IsLock == true)
			{
				continue ;
			}
			
			foreach(PerkData.SkillGroup skillGroup in type_data.GroupContainer)
			{
				// Ignore this perk
				if(skillGroup.IsLock == true)
				{
					continue ;
				}
				
				PerkData.SkillData selected_perk = skillGroup.SkillContainer[skillGroup.LookIndex] ; 
				save_data.Add(new ChosePerkList.SavePerkData(type_data.TypeID, skillGroup.GroupID, selected_perk.SkillID)) ;
			}
		}

		UserData.Instance.Save(false) ;
	}
	
	/// <summary>
	/// The purchase is recorded with skill ID 0 and saved at once.
	/// </summary>
	private void SaveUseCrystalBuyGroup(int type, int group)
	{
		UserData.Instance.data.ChosePerk.UseCrystalBuyGroup.Add(new ChosePerkList.SavePerkData(type, group, 0)) ;
		UserData.Instance.Save(true) ;
	}
	
	/// <summary>
	/// ConsumeCrystal receives the amount, the purchase kind and a JSON map of the two IDs as
	/// strings. On failure, nothing changes. On success, the group is recorded and unlocked, every
	/// panel and the list are refreshed, and an event such as "2-5,UnlockPerkGroup" is logged.
	/// </summary>
	private void UnlockSkill(uint crystalNum)
	{
		Dictionary<string, object> paraDict = new Dictionary<string, object>() ;
		paraDict.Add("PerkID", chose_group.TypeID.ToString()) ;
		paraDict.Add("GroupID", chose_group.GroupID.ToString()) ;
		if(UserData.Instance.data.bag_data.ConsumeCrystal(crystalNum, BagData.UseCrystalType.PERKGROUP, paraDict.toJson()) == true)
		{
			SaveUseCrystalBuyGroup(chose_group.TypeID, chose_group.GroupID) ;
			group_data.IsLock = false ;
			ShowPerkLock() ;
			ShowPerkDetail() ;
			ShowCrystalButton() ;
			ShowConfirmButton() ;
			ResetListViewItem() ;
			
			string eventString = string.Format("{0}-{1},UnlockPerkGroup", paraDict["PerkID"], paraDict["GroupID"]) ;
			FlurryBindings.LogEventParams("Gameplay", eventString);
		}
	}

	public override void Update()
	{
		// Advances the title ticker each frame; End destroys it.
		ticker_ani.Play() ;
	}
	
	public override void End()
	{
		ticker_ani.Destroy() ;
		UIBackButtonManager.UnRegister(OnBack) ;
		
		base.End() ;
	}
	
	[UIMethod("OnConfirm")]
	public void OnConfirm(UIObject receiver)
	{
		PerkTutorial tutorial = m_Parent.MainFrameView.GetObjectByPath("ui_tutorial.main_frame") as PerkTutorial ;
		if(UserData.Instance.data.PassPerkTutorial == false && tutorial != null)
		{
			tutorial.ClickPerkConfirm() ;
		}
		
		// The flag must be set before OnBack, because OnBack ignores back presses during the
		// unfinished tutorial unless confirm was pressed.
		IsOnConfirm = true ;
		SaveSeletPerk() ;
		OnBack(null) ;
	}

	[UIMethod("OnCostCrystal")]
	public void OnCostCrystal(UIObject receiver) 
	{
		// The count of bag item 45 is compared with the group's crystal cost; a missing item
		// counts as too few.
		uint need_crystal = c_group_data.group_crystal ;
		ItemData player_crystal = UserData.Instance.data.bag_data.GetItemByID(45) ;
		if(player_crystal == null || player_crystal.count < need_crystal)
		{
			// Too few: on Yes, switches to the crystal purchase page unless that menu is already
			// showing.
			var message_box = new UIMessageBox(string.Format(Localization.GetString("id_tardis_attribute_point_box2"), need_crystal.ToString()), UIMessageBox.ShowButton.YesNo) ;
			message_box.SetOnYES((UIObject obj) => {
				if(m_Parent.GetContentViewType() != typeof(InAppPurchaseMenu))
				{
					m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE ;
					
					MainFrameSceneSwitchToView(new InAppPurchaseMenu(m_Parent, InAppPurchaseMenu.IAP_PAGE.IAP_PAGE_CRYSTAL)) ;
					
					m_Parent.HideSlidingMenu() ;
					m_Parent.EnableSlidingMenu(true) ;
				}
			}) ;
			message_box.Start(false, false) ;
		}
		else
		{
			// Enough: the crystals are spent only when the player presses Yes in this box.
			string message = string.Format(Localization.GetString("id_iap_msgbox_purchase_set"), need_crystal.ToString(), c_group_data.group_name) ;
			var message_box = new UICrystalMessageBox(message) ;
			message_box.SetOnYES((UIObject obj) => {
				// unlock group
				UnlockSkill(need_crystal) ;
			}) ;
			message_box.Start(false, false) ;
		}
	}
	
	[UIMethod("OnTouchCancelled")]
	public void OnTouchCancelled(UIObject receiver)
	{
		m_IsClickCancelled = true ;
	}
	
	[UIMethod("OnChosePerk")]
	public void OnChosePerk(UIObject receiver)
	{
		if(m_IsClickCancelled == true)
		{
			m_IsClickCancelled = false ;
			return ;
		}
		
		PerkTutorial tutorial = m_Parent.MainFrameView.GetObjectByPath("ui_tutorial.main_frame") as PerkTutorial ;
		if(UserData.Instance.data.PassPerkTutorial == false && tutorial != null)
		{
			tutorial.ClickPerkSkill() ;
		}
		
		// Acts only when the clicked skill is in this group, an item is highlighted and the skill
		// differs from the current one. It then moves the highlight, updates LookIndex and the
		// detail panel, and redraws the list. Nothing is saved until OnConfirm.
		UIListItemData item_data = receiver.CustomData as UIListItemData ;
		PerkData.SkillData skill = item_data.ItemObject as PerkData.SkillData ;
		int index = group_data.SkillContainer.IndexOf(skill) ;
		if(index != -1 && last_clicked_item != null)
		{
			if(index != group_data.LookIndex)
			{
				// Refresh list view
				last_clicked_item.isEnabled = false ;
				item_data.isEnabled = true ;
				
				group_data.LookIndex = index ;
				ShowPerkDetail() ;
				last_clicked_item = item_data ;
				list_view.Invalidate() ;
			}
		}
	}

	[UIMethod("OnBack")]
	public void OnBack(UIObject receiver)
	{
		// Does nothing if the parent is missing or PerkSkillMenu is already showing.
		if(m_Parent != null && m_Parent.GetContentViewType() != typeof(PerkSkillMenu))
		{
			if(UserData.Instance.data.PassPerkTutorial == true || IsOnConfirm == true)
			{
				if(UserData.Instance.isSlidingMenuHidden == false)
				{
					m_Parent.HideSlidingMenu() ;
				}
				else
				{
					m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE ;

					MainFrameSceneSwitchToView(new PerkSkillMenu(m_Parent)) ;

					m_Parent.HideSlidingMenu() ;
					m_Parent.EnableSlidingMenu(true) ;
				}
			}
		}
	}
	
	private void ShowCrystalButton()
	{
		try 
		{
			// The button shows only for a locked group with a positive crystal cost, and its label
			// shows that cost.
			if(group_data.IsLock == true && c_group_data.group_crystal > 0)
			{
				GetObjectByPath("use_crystal").MakeVisible(true) ;
				UIText crystal_label = GetObjectByPath("use_crystal.crystal_number") as UIText ;
				crystal_label.Text = c_group_data.group_crystal.ToString() ;
			}
			else
			{
				GetObjectByPath("use_crystal").MakeVisible(false) ;
			}
		} 
		catch(Exception e)
		{
			DebugUtils.LogWarning(GetType().ToString() + ".ShowCrystalButton : " + e.Message) ;
		}
	}
	
	private void ShowPerkDetail()
	{
		try 
		{
			// The detail panel always shows the skill at LookIndex; any error while filling it is
			// logged.
			PerkData.SkillData skill = group_data.SkillContainer[group_data.LookIndex] ;
			PerkConfigContent.SkillData config = c_group_data.getSkillByID((uint)skill.SkillID) ;
			
			UIText group_name = GetObjectByPath("detail.group_name") as UIText ;
			group_name.Text = c_group_data.group_name ;
			
			UIText desc = GetObjectByPath("detail.perk_content.desc") as UIText ;
			desc.Text = WordWrap.Wrap(config.skill_description, 33) ;
			
			UISprite icon_element = GetObjectByPath("detail.perk_content.icon") as UISprite ;
			ResourceManager.HelperLoadTexture(icon_element, config.getImageName()) ;
			
			if(group_data.IsLock == true)
			{
				if(skill.SkillID == 0)
				{
					icon_element.ImageSource = "icon_lock" ;
				}
				
				GetObjectByPath("detail.star_info").MakeVisible(true) ;
				UIText text = GetObjectByPath("detail.star_info.desc") as UIText ;
				UISprite star_image = GetObjectByPath("detail.star_info.star") as UISprite ;
				// Shows the stars still needed, in color markup; with a star cost of 10 and 4
				// stars owned it shows 6. The star image sits 10 units past half the text's width
				// from the text's x. A group with no star cost shows the crystal-cost text
				// instead.
				if(c_group_data.group_star > 0)
				{
					text.Text = "<color:FFFF35>" + STR_COST_STAR + "</color><space/><color:FF0000>" + (c_group_data.group_star - star_number).ToString() + "</color>" ;
					star_image.MakeVisible(true) ;
					star_image.x = text.x + text.Bound.width / 2.0f + 10 ;
				}
				else
				{
					text.Text = STR_COST_CRYSTAL ;
					star_image.MakeVisible(false) ;
				}
			} 
			else 
			{
				GetObjectByPath("detail.star_info").MakeVisible(false) ;
			}
		}
		catch(Exception e)
		{
			DebugUtils.LogWarning(GetType().ToString() + ".ShowPerkDetail : " + e.Message) ;
		}
	}
	
	private void ShowPerkLock()
	{
		// Locked groups show the lock image and frame, hide the select marker and show red
		// "locked" text; unlocked groups show the reverse in green.
		UIText state = GetObjectByPath("detail.state") as UIText ;
		if(group_data.IsLock == true)
		{
			// Lock
			GetObjectByPath("detail.lock_img").MakeVisible(true) ;
			GetObjectByPath("detail.perk_content.lock_frame").MakeVisible(true) ;
			GetObjectByPath("detail.perk_content.select").MakeVisible(false) ;
			
			state.TextColor = Color.red ;
			state.Text = STR_LOCKED ;
		}
		else
		{
			GetObjectByPath("detail.lock_img").MakeVisible(false) ;
			GetObjectByPath("detail.perk_content.lock_frame").MakeVisible(false) ;
			GetObjectByPath("detail.perk_content.select").MakeVisible(true) ;
			
			state.TextColor = Color.green ;
			state.Text = STR_UNLOCKED ;
		}
	}

	private void ShowConfirmButton()
	{
		// Hiding confirm while the group is locked means only unlocked groups can be confirmed
		// from this screen.
		if(group_data.IsLock == true)
		{
			GetObjectByPath("more_bar.confirm").MakeVisible(false) ;
		}
		else
		{
			GetObjectByPath("more_bar.confirm").MakeVisible(true) ;
		}
	}
}
