/*
 * Runs the bag screen that lists the player's owned units in two tabs, plus a third tab for items,
 * with a detail panel for the focused unit. Start loads the layout and calls Initial, which copies
 * and sorts the owned unit lists, builds the list view callbacks and opens the tab that matches
 * any unit passed in. Each tab switch rebuilds the list rows through ResetUnitListData and then
 * focuses a row through FocusOn, which fills the shared detail view held in now_detail. One
 * looping tween animates the upgrade arrow on every drawn row, and touch, sort and back events
 * arrive through the methods marked with UIMethod.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using GalriVo.UIFramework;
using GalriVo.Utility;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Tools;
using GalriVo.Text;
using GalriVo.DoctorWho;
using GalriVo.DoctorWho.Config;
using GalriVo.UITutorial;
using Tween = GalriVo.Utility.GoKitTween;

public class BagDoctorMenu : ContentView 
{
	/// <summary>
	/// Reused by both unit tabs; ResetUnitListData refills its rows whenever the tab or the sort
	/// order changes.
	/// </summary>
	private UIListView unit_list;
	private UITab tab;
	private BagDetailView doctor_detail;
	private BagDetailView companion_detail;
	private BagItemView item_detail;
	/// <summary>
	/// The detail panel that FocusOn writes into; it is kept in step with the selected tab so a
	/// focused row updates the matching panel.
	/// </summary>
	private BagDetailView now_detail;
	private UIObject listview_bg;
	
	/// <summary>
	/// Kept as fields so the unit tab can put these objects back after RemoveAllObject clears their
	/// container on each tab switch.
	/// </summary>
	private UIObject detailViewReference;
	
	/// <summary>
	/// Static, so the scroll ratio outlives this menu; a later instance opened with init_page set
	/// scrolls back to the same place.
	/// </summary>
	public static float ScrollValue = 0;
	
	/// <summary>
	/// The row that is currently highlighted; only one row has isEnabled set at a time.
	/// </summary>
	private UIListItemData focus_unit;
	/// <summary>
	/// Set only by the second constructor; it picks the opening tab and the row to focus, then is
	/// cleared so later tab switches focus the first row instead.
	/// </summary>
	private UnitData return_unit;
	
	
	/// <summary>
	/// Copies of the bag's unit lists, so sorting for display does not change the order of the
	/// bag's own lists.
	/// </summary>
	private List<UnitData> clone_companion;
	private List<UnitData> clone_doctor;
	
	/// <summary>
	/// Rows whose upgrade arrow the looping tween updates; rows are added when drawn and the list
	/// is only emptied in End.
	/// </summary>
	private List<UIObject> m_ArrowTweenList;
	
	/// <summary>
	/// Filled from the config content; they set how many slots each tab shows, owned or not.
	/// </summary>
	private int total_companion = 0;
	private int total_doctor = 0;
	private bool isInitItemMenu = false;
	
	//bling effect tween
	private GoTweenFlow upgradeArrowTween;
	public bool DidGrabUpArrowYPosition = false;
	public float UpArrowInitialYPosition = 0;
	/// <summary>
	/// The row that holds return_unit, found while ResetUnitListData builds rows, so it can be
	/// focused once the list is filled.
	/// </summary>
	private UIListItemData is_return_focus_on;
	
	/// <summary>
	/// True while the sort label animation runs; it blocks a second sort until the animation's
	/// complete handler clears it.
	/// </summary>
	private bool play_sort_switch = false;
	
	/// <summary>
	/// Set by a touch cancel so the next touch up does not count as a tap.
	/// </summary>
	private bool m_IsClickCancelled = false;
	
	public BagDoctorMenu(MainFrameScene parent) : base(parent)
	{
		UIEventBinder.Register("BagDoctorMenu", this);
	}
	public BagDoctorMenu(MainFrameScene parent,UnitData unit) : base(parent)
	{
		return_unit = unit;
		UIEventBinder.Register("BagDoctorMenu", this);
	}
	public override bool Start ()
	{
		if (LoadFromFile("UI/BagMenu/BagLayout", false)) {
			base.Start();
			UserData.Instance.data.bag_data.CheckHaveExtraAttributePoint();
			Initial();
			UIBackButtonManager.Register(OnBackEvent);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Only the TYPE_0_56 screen type moves anything: the title and the bottom bar are pinned
	/// relative to the top and bottom screen edges.
	/// </summary>
	public override void UIModifyByResolution (SceneManager.ScreenType now_resolution)
	{
		if(now_resolution == SceneManager.ScreenType.TYPE_0_56)
		{
			float	_bottomY	=	SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10);
			float	_topY	=	SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -25);
			GetObjectByPath("menu_title").SetPosition(320, _topY);
			GetObjectByPath("more_bar").SetPosition(0,_bottomY);
		}
	}
	
	public override void Update ()
	{
		// Sliding is turned off each frame while the tutorial state is at or below 5 and turned
		// back on once it passes that.
		if (UserData.Instance.data.UITutorialState <= 5) {
			unit_list.IsActiveSlide = false;
		} else {
			unit_list.IsActiveSlide = true;
		}
	}
	public override void End ()
	{
		// Stops the looping arrow tween and drops the rows it was animating before the base
		// teardown runs.
		m_ArrowTweenList.Clear();
		upgradeArrowTween.destroy();
		UIBackButtonManager.UnRegister(OnBackEvent);
		base.End ();
	}
	
	public override void DestroyAnimation ()
	{
		if(doctor_detail != null)
			doctor_detail.DestroyAnimation();
		if(companion_detail != null)
			companion_detail.DestroyAnimation();
		if(item_detail != null)
			item_detail.DestroyAnimation();
		
		base.DestroyAnimation ();
	}
	
	/// <summary>
	/// The order matters: the list view callbacks must exist before any tab calls
	/// ResetUnitListData, and the three detail views must be started before FocusOn writes into
	/// now_detail.
	/// </summary>
	private void Initial () 
	{
		ConfigContent content = ContentManager.instance.findContent(ContentType.Config) as ConfigContent;
		if(content != null)
		{
			total_doctor = content.doctor_count;
			total_companion = content.companion_count;
		}
		
		detailViewReference		=	GetObjectByPath("tab_switch_view.doctor_detail");
		unit_list = GetObjectByPath("tab_switch_view.item_list") as UIListView;
		listview_bg = GetObjectByPath("tab_switch_view.listview_bg");

		tab = GetObjectByPath("menu_option") as UITab;
		tab.DefaultButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_off_bg", new Color(1,1,1), "", -1));
		tab.DefaultButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", "", new Color(1,1,1,1),"FontNicotine40", -1));
		tab.EffectButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_on_bg", new Color(1,1,1), "", -1));
		tab.EffectButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", "", new Color(1,1,1,1),"FontNicotine40", -1));
		
		SetupNewTardisTab();
		
		doctor_detail = new BagDetailView(m_Parent, BagDetailView.BagDetailType.DOCTOR);
		doctor_detail.Start();
		companion_detail = new BagDetailView(m_Parent, BagDetailView.BagDetailType.COMPANION);
		companion_detail.Start();
		item_detail = new BagItemView(m_Parent);
		item_detail.Start();
		now_detail = doctor_detail;
		m_ArrowTweenList = new List<UIObject>(16);
		
		// Both copies are sorted by the saved sort type so the list opens in the order the player
		// last chose.
		clone_companion = new List<UnitData>(UserData.Instance.data.bag_data.CompanionUnit);
		clone_doctor = new List<UnitData>(UserData.Instance.data.bag_data.DoctorUnit);
		
		SortUnitDataByType((BagData.UnitSortType)UserData.Instance.data.SortType, clone_companion);
		SortUnitDataByType((BagData.UnitSortType)UserData.Instance.data.SortType, clone_doctor);
		
		UIText sort_type = GetObjectByPath("more_bar.sort.type") as UIText;
		sort_type.LocID = GetSortTypeString((BagData.UnitSortType)UserData.Instance.data.SortType);
		
		InitUnitListView();
		// A unit of type 2 opens the second tab with the companion panel; any other unit type, or
		// no unit, opens the first tab.
		if(return_unit != null)
		{
			UnitContent unit_content = ContentManager.instance.findContent(return_unit.id, ContentType.Unit) as UnitContent;
			if(unit_content.unit_type == 2)
			{
				tab.FocusOn(1);
				now_detail = companion_detail;
				InitCompanionMenu(true);
			}
			else
			{
				tab.FocusOn(0);
				InitDoctorMenu(true);
			}
		}
		else
		{
			tab.FocusOn(0);
			InitDoctorMenu(true);
		}
	}
	
	public float UpArrowYTween {get;set;}
	
	public float UpArrowAlphaTween {get;set;}
	
	/// <summary>
	/// Creates the arrow tween only once, then installs the callbacks that draw, reset and scroll
	/// the list rows.
	/// </summary>
	private void InitUnitListView()
	{
		if(upgradeArrowTween == null)
		{
			UpArrowYTween = 0.0f;
			UpArrowAlphaTween = 1.0f;
			// Loops forever; alpha goes from 1 to 0 and the arrow's y offset from 0 to 50 over one
			// second, both starting at time 0.
			upgradeArrowTween = Tween.Factory.CreateTweenFlow(Tween.Factory.CreateTweenCollectionConfig().setIterations(-1,GoLoopType.RestartFromBeginning));
			upgradeArrowTween.autoRemoveOnComplete = false;
			upgradeArrowTween.id = 1010101010;
			GoTweenConfig alphatweenconfig = Tween.Factory.PopConfig().floatProp("UpArrowAlphaTween",0.0f,false);
			GoTween alphatween = Tween.Factory.CreateGoTo(this,1.0f,alphatweenconfig);
			alphatween.autoRemoveOnComplete = false;
			alphatween.id = 90909090;
			Tween.Factory.PushConfig(alphatweenconfig);
			GoTweenConfig YPosTweenConfig = Tween.Factory.PopConfig().floatProp("UpArrowYTween",50.0f,false);
			GoTween YPosTween = Tween.Factory.CreateGoTo(this,1.0f,YPosTweenConfig);
			YPosTween.autoRemoveOnComplete = false;
			YPosTween.id = 505050505;
			Tween.Factory.PushConfig(YPosTweenConfig);
			upgradeArrowTween.insert(0.0f,alphatween).insert(0.0f,YPosTween);
			
			// On each tween step every tracked row's arrow takes the current alpha and sits at the
			// base y plus the offset; the base y is read once from the first arrow found and then
			// used for every row.
			upgradeArrowTween.setOnUpdateHandler((twn) => {
				for(int i = 0; i < m_ArrowTweenList.Count; ++i)
				{
					UISprite temp = m_ArrowTweenList[i].GetObjectByPath("img_up") as UISprite;
					if(temp == null) continue;
					if(!DidGrabUpArrowYPosition)
					{
						UpArrowInitialYPosition = temp.y;
						DidGrabUpArrowYPosition = true;
					}
					temp.alpha = UpArrowAlphaTween;
					temp.y = UpArrowInitialYPosition + UpArrowYTween;
				}
			});
			// Both child tweens are restarted at the end of each loop so they replay from their
			// start values together with the flow.
			upgradeArrowTween.setonIterationEndHandler((twen) => {
				alphatween.restart(true);
				YPosTween.restart(true);
			});
			upgradeArrowTween.play();
		}
		
		if(unit_list != null)
		{
			// Fills a row from its UnitData; a row with no unit is an empty slot and gets a
			// placeholder icon, the unknown label and no badges.
			unit_list.SetOnDrawEachItem((item)=>
			{
				item.MakeVisible(true);
				
				UIListItemData item_data = item.CustomData as UIListItemData;
				UnitData cur_unit 		 = item_data.ItemObject as UnitData;
				
				UISprite img_head 		 = item.GetObjectByName("img_head") as UISprite;
				UISprite img_focus 		 = item.GetObjectByName("img_focus") as UISprite;
				UISprite img_up 		 = item.GetObjectByPath("img_up") as UISprite;
				UIText img_text 		 = item.GetObjectByPath("img_text") as UIText;
				UISprite img_bg 		 = item.GetObjectByName("img_bg") as UISprite;
				UISprite img_new 		 = item.GetObjectByName("img_new") as UISprite;
				
				if(cur_unit == null)
				{
					img_head.ImageSource 	= "item02_s_temp";
					img_bg.isVisible 		= false;
					item.GetObjectByPath("unit_attribute.primary_attribute").MakeVisible(false);
					item.GetObjectByPath("unit_attribute.secondary_attribute").MakeVisible(false);
					img_focus.isVisible 	= false;
					img_up.isVisible 		= false;
					img_new.isVisible 		= false;
					img_text.LocID 			= "id_unknown";
					return;
				}
				
				UnitContent cur_unit_content = ContentManager.instance.findContent(cur_unit.id, ContentType.Unit) as UnitContent;
				SuitContent cur_suit_content = ContentManager.instance.findContent(cur_unit.wear_suit, ContentType.Suit) as SuitContent;
				// A unit wearing a suit with content shows the suit's square icon; otherwise the
				// unit's own icon is shown.
				if(cur_suit_content != null)
					ResourceManager.HelperLoadTexture(img_head, cur_suit_content.getSquareIconName());
				else
					ResourceManager.HelperLoadTexture(img_head, cur_unit_content.getSquareIconName());
				if(cur_unit_content == null)
				{
					DebugUtils.Log(" null == unit_content ");
				}
				// The first attribute picks the portrait background, and the attribute gems are
				// drawn from the first two attributes.
				if (cur_unit_content.unit_attribute != null && cur_unit_content.unit_attribute.Count > 0)
				{
					img_bg.ImageSource = GemColorFunction.CheckAttribute(cur_unit_content.unit_attribute[0],"portraitbg_","_s");
					img_bg.isVisible = true;
					SetUnitAttributeTypeImage(cur_unit_content,item.GetObjectByPath("unit_attribute"),true);
				}
				else
					DebugUtils.Log("Unit No Attribute");
					
				// The focus frame follows isEnabled, which FocusOn sets on only one row.
				img_focus.isVisible = item_data.isEnabled ? true : false;
				
				img_up.isVisible = CheckUnitIsUp(cur_unit);
				// Each drawn row is tracked once so the arrow tween can animate it.
				if(!m_ArrowTweenList.Contains(item))
				{
					m_ArrowTweenList.Add(item);
				}
				
				img_new.isVisible = cur_unit.new_logo_data.new_tardis_unit;
				
				bool is_fragment_enough = CheckFragmentEnough(cur_unit);
				// Type 2 units show their level below the max level, with add_dr_level added, e.g.
				// level 8 with add_dr_level 2 reads Lv 10; at max level they show the upgrade
				// label only if evo_target is set and the items are owned, otherwise Lv Max.
				if(cur_unit_content.unit_type == 2)
				{
					if(cur_unit.level == cur_unit_content.max_level)
					{
						if (cur_unit_content.evo_target != 0 && is_fragment_enough)
							img_text.Text = " " + Localization.GetString("id_common_string_upgrade");
						else
							img_text.Text = (Localization.GetString("id_common_string_lv") + " " + Localization.GetString("id_common_string_max"));
					}
					else
						img_text.Text = (Localization.GetString("id_common_string_lv") + " " + (cur_unit.level + cur_unit_content.add_dr_level).ToString());
				}
				else
				{
					// Other units show the upgrade label when the items are owned and evo_target
					// is set, the max label when the items are owned but evo_target is 0, and
					// their rank otherwise.
					if(is_fragment_enough)
					{
						if (cur_unit_content.evo_target != 0)
							img_text.Text = " " + Localization.GetString("id_common_string_upgrade");
						else
							img_text.Text = " " + Localization.GetString("id_common_string_max");
					}
					else
						img_text.Text = Localization.GetString("id_common_string_rank") + " " + cur_unit_content.rank.ToString(); 
				}
			});
			
			// Returns a row that goes out of view to a blank state, so a reused row does not
			// briefly show the old unit.
			unit_list.SetOnRestoreEachItem((item)=>
			{
				item.MakeVisible(false);
				UISprite img_head 	= item.GetObjectByName("img_head") as UISprite;
				img_head.LastImageName 	= "icon_unknow";
				img_head.ImageSource 	= "icon_unknow";
				UISprite img_bg 	= item.GetObjectByName("img_bg") as UISprite;
				img_bg.isVisible = false;
				item.GetObjectByPath("unit_attribute.primary_attribute").MakeVisible(false);
				item.GetObjectByPath("unit_attribute.secondary_attribute").MakeVisible(false);
				UISprite img_focus 	= item.GetObjectByName("img_focus") as UISprite;
				img_focus.isVisible = false;
				UISprite img_up 	= item.GetObjectByPath("img_up") as UISprite;
				img_up.isVisible	= false;
				UIText img_text 	= item.GetObjectByPath("img_text") as UIText;
				img_text.Text 		= "?";
			});
			UIObject	_scroll	=	unit_list.GetObjectByName("scroll");
			if(_scroll != null){
				Vector2	_defaultPosition	=	_scroll.GetPosition();
				Vector2	_defaultPos	=	new Vector2(_defaultPosition.x,_defaultPosition.y);
				// Moves the scroll marker between its layout y and 0: with a layout y of 400, a
				// ratio of 0.25 puts it at 300, and ratio 1 puts it at 0.
				unit_list.SetOnUpdateScroll((ratio) => {
					ScrollValue = ratio;
					_scroll.SetAlpha(1.0f);
					_scroll.SetPosition(_defaultPos.x,(1.0f - ratio) * _defaultPos.y);
				});
				// The marker is faded out once the slide stops, and shown again by the next scroll
				// update.
				unit_list.SetSlideMomentumTerminate((obj) => {
					Tween.Factory.CreateGoTo(_scroll,0.1f,Tween.Configs.Alpha2Zero);
				});
			}
		}
	}
	
	/// <summary>
	/// True only if the bag holds at least the required count of every item in evo_items; a missing
	/// item fails at once, and an empty list returns true.
	/// </summary>
	private bool CheckFragmentEnough(UnitData unit)
	{
		//fragment
		UnitContent unit_content = ContentManager.instance.findContent(unit.id, ContentType.Unit) as UnitContent;
		
		foreach(var item in unit_content.evo_items)
		{
			ItemData item_data = UserData.Instance.data.bag_data.GetItemByID(item.id);
			if(item_data == null || item.count > item_data.count)
				return false;
		}
		return true;
	}
	
	/// <summary>
	/// Decides whether a row shows the upgrade arrow. A type 2 unit with get_point above 0 always
	/// shows it; a type 2 unit below max level never does; any other unit shows it only if
	/// evo_target is set and CheckFragmentEnough passes.
	/// </summary>
	private bool CheckUnitIsUp(UnitData unit)
	{
		bool b = true;
		UnitContent unit_content = ContentManager.instance.findContent(unit.id, ContentType.Unit) as UnitContent;
		
		if(unit_content.unit_type == 2 && unit.get_point > 0)
		{
			return true;
		}
		
		if(unit_content.unit_type == 2 && unit.level != unit_content.max_level)
		{
			b = false;
		}
		
		if(b)
		{
			if(unit_content.evo_target == 0)
			{
				return false;
			}
			b = CheckFragmentEnough(unit);
		}
		return b;
	}
	
	/// <summary>
	/// Rebuilds every row: one per owned unit in the sorted copy, then empty slots up to the
	/// configured total.
	/// </summary>
	private void ResetUnitListData(BagDetailView.BagDetailType type, bool init_page = false)
	{
		unit_list.RemoveAllItemData();
		
		int total_size = 0;
		List<UnitData> data = null;
		switch(type)
		{
		case BagDetailView.BagDetailType.COMPANION:
			data = clone_companion;
			total_size = total_companion;
			break;
		case BagDetailView.BagDetailType.DOCTOR:
			data = clone_doctor;
			total_size = total_doctor;
			break;
		}
		
		foreach(UnitData unit in data)
		{
			UIListItemData item = unit_list.CreateNewItemData();
			if(item != null)
			{
				item.isEnabled = false;
				item.ItemObject = unit;
				
				// return_unit must still be set here for its row to be found, which is why the
				// Init methods clear it only after this call.
				if(return_unit != null && return_unit.id == unit.id)
				{
					is_return_focus_on = item;
				}
			}
		}
		//remain
		for(int i = 0, e = Math.Max(total_size - data.Count ,0); i < e; ++i)
		{
			UIListItemData item = unit_list.CreateNewItemData();
			if(item != null)
			{
				item.ItemObject = null;
			}
		}
		
		// The first open keeps the saved scroll ratio; a tab switch or a new sort goes back to the
		// top and resets the saved ratio.
		if (init_page)
			unit_list.ShowItemAtScrollRate(ScrollValue);
		else { 
			ScrollValue = 0;
			unit_list.UpdatePage(0);
		}
	}
	/// <summary>
	/// Hides the item container, puts the list parts back into the unit container, fills it with
	/// the first tab's units and focuses a row.
	/// </summary>
	private void InitDoctorMenu (bool init_page = false)
	{
		UIObject view = GetObjectByPath("tab_switch_view2");
		view.RemoveAllObject();
		view.isVisible = false;
		
		view = GetObjectByPath("tab_switch_view");
        view.isVisible = true;

        view.RemoveAllObject();
        view.AddObject(listview_bg);
        view.AddObject(unit_list);
        view.AddObject(detailViewReference);
		
		//setup degree message
		UIText degree_text = GetObjectByPath("tab_switch_view.item_list.degree_complete.text") as UIText;
		// Shows owned against total for this tab, e.g. 12 / 30.
		SetDegreeNumber(degree_text, Localization.GetString("id_tardis_doctors"), clone_doctor.Count, total_doctor);
		
		view = GetObjectByPath("tab_switch_view.doctor_detail");
		view.RemoveAllObject();
		view.AddObject(doctor_detail);
		
		view = GetObjectByPath("more_bar.sort");
		view.MakeVisible(true);
		
		ResetUnitListData(BagDetailView.BagDetailType.DOCTOR, init_page);
		// Without a return unit the first row is focused; this may be an empty slot, in which case
		// FocusOn passes null to the detail view.
		if(return_unit == null)
		{
			FocusOn(unit_list.GetItemDataAtIndex(0));
		}
		else
		{
			return_unit = null;
			FocusOn(is_return_focus_on);
		}
	}

	/// <summary>
	/// Same steps as InitDoctorMenu, using the companion list, total and detail panel.
	/// </summary>
	private void InitCompanionMenu (bool init_page = false)
	{
		UIObject view = GetObjectByPath("tab_switch_view2");
		view.RemoveAllObject();
		view.isVisible = false;
		
		view = GetObjectByPath("tab_switch_view");
        view.isVisible = true;

        view.RemoveAllObject();
        view.AddObject(listview_bg);
        view.AddObject(unit_list);
        view.AddObject(detailViewReference);
		
		//setup degree message
		UIText degree_text = GetObjectByPath("tab_switch_view.item_list.degree_complete.text") as UIText;
		SetDegreeNumber(degree_text, Localization.GetString("id_tardis_companions"), clone_companion.Count, total_companion);
		
		view = GetObjectByPath("tab_switch_view.doctor_detail");
		view.RemoveAllObject();
		view.AddObject(companion_detail);
		
		view = GetObjectByPath("more_bar.sort");
		view.MakeVisible(true);
		
		ResetUnitListData(BagDetailView.BagDetailType.COMPANION, init_page);
		if(return_unit == null)
		{
			FocusOn(unit_list.GetItemDataAtIndex(0));
		}
		else
		{
			return_unit = null;
			FocusOn(is_return_focus_on);
		}
	}
	
	private void SetDegreeNumber(UIText ui_text, string type, int pre_number, int post_number)
	{
		if(ui_text != null)
		{
			ui_text.Text = Localization.GetString("id_common_string_complete_degree") + " " 
				           + type + " : " 
				           + pre_number.ToString() + " / " + post_number.ToString();
			// The text turns yellow once owned reaches or passes the total, e.g. 30 / 30, and
			// stays white below it, e.g. 12 / 30.
			if(pre_number >= post_number)
				ui_text.TextColor = new Color(1.00f, 1.00f, 0.21f);
			else
				ui_text.TextColor = Color.white;
		}
	}
	
	/// <summary>
	/// Shows only the item view and hides the sort button, since the item tab has no unit list to
	/// sort.
	/// </summary>
	private void InitItemMenu ()
	{
		UIObject view = GetObjectByPath("tab_switch_view");
		view.isVisible = false;
		view.RemoveAllObject();
		
		view = GetObjectByPath("tab_switch_view2");
		view.isVisible = true;
		view.RemoveAllObject();
		view.AddObject(item_detail);
		
		view = GetObjectByPath("more_bar.sort");
		view.MakeVisible(false);
	}
	
	/// <summary>
	/// Moves the highlight from the old row to the new one and loads the new row's unit into the
	/// current detail panel; Invalidate redraws the list so the focus frames change.
	/// </summary>
	private void FocusOn(UIListItemData new_obj)
	{
		if(focus_unit!=null)
		{
			focus_unit.isEnabled = false;
		}
		focus_unit = new_obj;
		if(focus_unit != null)
		{
			focus_unit.isEnabled = true;
			now_detail.UpdateDetail(focus_unit.ItemObject as UnitData);
			now_detail.IsEnable = true;
		}
		unit_list.Invalidate ();
	}
	
	/// <summary>
	/// Shows each tab's new badge from the flags that SetupNewTardisTab computes.
	/// </summary>
	private void UpdateNewTardisTab()
	{
		UISprite companion_img_new = GetObjectByPath("menu_option.tab_companion.img_new") as UISprite;
		if(companion_img_new != null)
		{
			companion_img_new.isVisible = UserData.Instance.data.bag_data.new_tardis_companion_tab;
		}
		UISprite doctor_img_new = GetObjectByPath("menu_option.tab_doctor.img_new") as UISprite;
		if(doctor_img_new != null)
		{
			doctor_img_new.isVisible = UserData.Instance.data.bag_data.new_tardis_thedoctor_tab;
		}
	}
	/// <summary>
	/// A tab's flag is set if any unit in that group is still marked new; the scan stops at the
	/// first one found.
	/// </summary>
	private void SetupNewTardisTab()
	{
		bool b = false;
		foreach(UnitData unit_data in UserData.Instance.data.bag_data.DoctorUnit)
		{
			if(unit_data.new_logo_data.new_tardis_unit)
			{
				b = true;
				break;
			}
		}
		UserData.Instance.data.bag_data.new_tardis_thedoctor_tab = b;
		
		b = false;
		foreach(UnitData unit_data in UserData.Instance.data.bag_data.CompanionUnit)
		{
			if(unit_data.new_logo_data.new_tardis_unit)
			{
				b = true;
				break;
			}
		}
		UserData.Instance.data.bag_data.new_tardis_companion_tab = b;
		
		UpdateNewTardisTab();
	}
	
	private void SortUnitDataByType(BagData.UnitSortType type, List<UnitData> data)
	{
		if(data != null)
		{
			BagData.UnitSortComparer comparer = new BagData.UnitSortComparer();
			comparer.SortBy = type;
			data.Sort(comparer);
		}
	}
	
	/// <summary>
	/// Gives the text key shown on the sort button; a type not listed returns an empty string.
	/// </summary>
	private string GetSortTypeString(BagData.UnitSortType type)
	{
		string result = string.Empty;
		switch(type)
		{
		case BagData.UnitSortType.RANK:
			result = "id_common_string_rank_upper";
			break;
		case BagData.UnitSortType.ATK:
			result = "id_common_string_atk";
			break;
		case BagData.UnitSortType.HP:
			result = "id_common_string_hp";
			break;
		case BagData.UnitSortType.HEAL:
			result = "id_common_string_heal_upper";
			break;
		case BagData.UnitSortType.COLOR:
			result = "id_common_string_color";
			break;
		case BagData.UnitSortType.NAME:
			result = "id_common_string_name";
			break;
		}
		return result;
	}
	
	/// <summary>
	/// Scales and fades the old label out and the new label in over 0.3 seconds, then puts the new
	/// text on the main label and hides the animated one, ready for the next switch.
	/// </summary>
	private void DoSortButtonAnimation(UIObject ui_obj)
	{
		if(ui_obj != null)
		{
			GoTweenFlow tween_flow = Tween.Factory.CreateTweenFlow();
			UIText post_text = ui_obj.GetObjectByPath("ani_text") as UIText;
			UIText pre_text = ui_obj.GetObjectByPath("type") as UIText;
			
			post_text.LocID = GetSortTypeString((BagData.UnitSortType)UserData.Instance.data.SortType);
			tween_flow.insert(0.0f, Tween.Factory.CreateGoTo(pre_text, 0.3f, Tween.Configs.ScaleY2Zero))
					  .insert(0.0f, Tween.Factory.CreateGoTo(post_text, 0.3f, Tween.Configs.ScaleY2One))
					  .insert(0.0f, Tween.Factory.CreateGoTo(pre_text, 0.3f, Tween.Configs.Alpha2Zero))
					  .insert(0.0f, Tween.Factory.CreateGoTo(post_text, 0.3f, Tween.Configs.Alpha2One));
			
			tween_flow.setOnCompleteHandler((obj) => {
				pre_text.LocID = GetSortTypeString((BagData.UnitSortType)UserData.Instance.data.SortType);
				pre_text.alpha = 1.0f;
				pre_text.scaleY = 1.0f;
				
				post_text.alpha = 0.0f;
				post_text.scaleY = 0.0f;
				
				// Clearing the flag here lets OnSortUnit accept the next sort.
				play_sort_switch = false;
			});
			tween_flow.play();
		}
	}
	
	private void DoSortUnit(UIObject ui_obj)
	{
		int	sortType	=	(int)UserData.Instance.data.SortType;
		// Steps to the next of the six sort types and wraps, so 5 becomes 0.
		sortType	=	(sortType + 1) % 6;
		UserData.Instance.data.SortType	=	(BagData.UnitSortType)sortType;
		
		DoSortButtonAnimation(ui_obj);
		
		SortUnitDataByType((BagData.UnitSortType)UserData.Instance.data.SortType, clone_companion);
		SortUnitDataByType((BagData.UnitSortType)UserData.Instance.data.SortType, clone_doctor);
		
		// Only the unit tab now shown is rebuilt; the other copy is already sorted and is rebuilt
		// when its tab opens.
		if(now_detail.DetailType == BagDetailView.BagDetailType.DOCTOR)
		{
			ResetUnitListData(BagDetailView.BagDetailType.DOCTOR, false);			
		}
		else if(now_detail.DetailType == BagDetailView.BagDetailType.COMPANION)
		{
			ResetUnitListData(BagDetailView.BagDetailType.COMPANION, false);			
		}
	}
	
	/// <summary>
	/// The primary gem comes from the first attribute and the secondary gem from the second; with
	/// one attribute the secondary gem is hidden. List rows pass isItem true to use the small image
	/// names.
	/// </summary>
	private void SetUnitAttributeTypeImage(UnitContent unitContent, UIObject unitAttribute,bool isItem)
	{
		if (unitContent != null && unitAttribute != null && unitContent.unit_attribute.Count > 0)
		{
			UISprite primaryAttribute = unitAttribute.GetObjectByName("primary_attribute") as UISprite;
			UISprite secondaryAttribute = unitAttribute.GetObjectByName("secondary_attribute") as UISprite;
			if (primaryAttribute != null && secondaryAttribute != null)
			{
				if(isItem)
					primaryAttribute.ImageSource = GemColorFunction.CheckAttribute(unitContent.unit_attribute[0],"portraitgem1_","_s");
				else
					primaryAttribute.ImageSource = GemColorFunction.CheckAttribute(unitContent.unit_attribute[0],"portraitgem1_","");
				primaryAttribute.isVisible = true;
				if (unitContent.unit_attribute.Count > 1)
				{
					if(isItem)
						secondaryAttribute.ImageSource = GemColorFunction.CheckAttribute(unitContent.unit_attribute[1],"portraitgem2_","_s");
					else
						secondaryAttribute.ImageSource = GemColorFunction.CheckAttribute(unitContent.unit_attribute[1],"portraitgem2_","");
					secondaryAttribute.isVisible = true;
				}
				else
					secondaryAttribute.isVisible = false;
			}
		}
	}
	
	public override void HandleRemovedFromStage ()
	{
		// Saves user data when the menu leaves the stage, so changes to the new flags and the sort
		// type are kept.
		UserData.Instance.Save(false);
		base.HandleRemovedFromStage ();
	}
	
	[UIMethod("ChangeViewToDoctor")]
	public void ChangeViewToDoctorn(UIObject receiver)
	{
		// tab.FocusOn returns false when the tab does not switch; the view is rebuilt only when it
		// does.
		if(tab.FocusOn(0))
		{
			isInitItemMenu = false;
			now_detail = doctor_detail;
			now_detail.ResetDetailView();
			InitDoctorMenu();
		}
	}
	
	[UIMethod("ChangeViewToCompanion")]
	public void ChangeViewToCompanion (UIObject receiver)
	{
		if(tab.FocusOn(1))
		{
			isInitItemMenu = false;
			// When the tardis tutorial is running it is told that the companion page has opened.
			if (m_Parent.UITutorialContext != null)
			{
				TardisTutorial state = m_Parent.UITutorialContext.State as TardisTutorial;
				if (state != null)
				{
					state.ShowCompanionPage();
				}
			}
			
			now_detail = companion_detail;
			now_detail.ResetDetailView();
			InitCompanionMenu();
		}
	}
	
	[UIMethod("ChangeViewToItem")]
	public void ChangeViewToItemn (UIObject receiver)
	{
		if(tab.FocusOn(2))
		{
			isInitItemMenu = true;
			InitItemMenu();
		}
	}
	
	[UIMethod("OnTouchButtonDown")]
	public void OnTouchButtonDown(UIObject receiver)
	{
		m_IsClickCancelled = false;
	}
	
	/// <summary>
	/// A tap focuses an unfocused row; a tap on the row already focused opens that unit's screen,
	/// so opening takes two taps.
	/// </summary>
	[UIMethod("OnTouchUpListItem")]
	public void OnTouchUpListItem (UIObject receiver)
	{
		// A touch that was cancelled, such as by a drag, is used up here and does nothing.
		if (m_IsClickCancelled)
		{
			m_IsClickCancelled = false;
			return;
		}
		UIListItemData item = receiver.CustomData as UIListItemData;
		if (item != null && item.ItemObject != null) 
		{
			UnitData item_data = item.ItemObject as UnitData;
			
			// Opening a unit clears its new mark, recomputes the tab badges and saves at once.
			if(item_data.new_logo_data.new_tardis_unit)
			{
				item_data.new_logo_data.new_tardis_unit = false;
				SetupNewTardisTab();
				UserData.Instance.Save(false);
			}
			
			if(item.isEnabled)
			{
				// Does nothing if the unit screen is already the current view.
				if (m_Parent.GetContentViewType() != typeof(BagUnitBackgroundLayout))
				{
					if (m_Parent.UITutorialContext != null)
					{
						TardisTutorial state = m_Parent.UITutorialContext.State as TardisTutorial;
						if (state != null)
						{
							state.ShowAttributePage();
						}
					}
					m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
					MainFrameSceneSwitchToView(new BagUnitBackgroundLayout(m_Parent,item_data)); 
					m_Parent.HideSlidingMenu();
					m_Parent.EnableSlidingMenu(true);
				}
			}
			else
			{
				now_detail.ResetDetailView();
				FocusOn(item);
			}
		}
	}
	
	[UIMethod("DoBack")]
	public void OnBackEvent(UIObject receiver)
	{
		// Ignored while the news view is current.
		if(m_Parent != null && m_Parent.GetContentViewType() != typeof(NewsMenu))
		{
			// Leaving a unit tab clears the new mark on every unit of the group that is shown,
			// then recomputes the badges and saves.
			if(!isInitItemMenu)
			{
				if(companion_detail != null && companion_detail.IsEnable && now_detail == companion_detail)
				{
					foreach(UnitData unit_data in UserData.Instance.data.bag_data.CompanionUnit)
					{
						if(unit_data.new_logo_data.new_tardis_unit)
						{
							unit_data.new_logo_data.new_tardis_unit = false;
						}
					}
				}
				else if(doctor_detail != null && doctor_detail.IsEnable && now_detail == doctor_detail)
				{
					foreach(UnitData unit_data in UserData.Instance.data.bag_data.DoctorUnit)
					{
						if(unit_data.new_logo_data.new_tardis_unit)
						{
							unit_data.new_logo_data.new_tardis_unit = false;
						}
					}
				}
				
				SetupNewTardisTab();
				UserData.Instance.Save(false);
			}
			// During tutorial states 4 and 5 the back action stops after the new marks are
			// cleared.
			if (UserData.Instance.data.UITutorialState != 4 && UserData.Instance.data.UITutorialState != 5)
			{
				// A first back press hides the sliding menu if it is open; when it is already
				// hidden, the back press goes to the team entry view.
				if(!UserData.Instance.isSlidingMenuHidden)
				{
					m_Parent.HideSlidingMenu();
				}
				else
				{
					m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
                	MainFrameSceneSwitchToView(new TeamEnterSelectManu(m_Parent));
                	m_Parent.HideSlidingMenu();
					m_Parent.EnableSlidingMenu(true);
				}
			}
		}
	}
	
	[UIMethod("OnTouchCancelled")]
	public void OnTouchCancelled(UIObject receiver)
	{
		m_IsClickCancelled = true;
	}
	
	[UIMethod("OnSortUnit")]
	public void OnSortUnit(UIObject receiver)
	{
		// Ignored while the sort label animation is still running.
		if(!play_sort_switch)
		{
			play_sort_switch = true;
			DoSortUnit(receiver);
		}
	}
}
