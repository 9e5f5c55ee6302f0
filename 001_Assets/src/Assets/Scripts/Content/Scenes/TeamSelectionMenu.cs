/*
 * Runs the team-building screen: a row of team slots (unit1, unit2, …) sits above a scrollable
 * list of owned units, and team stat totals are shown below. The constructor snapshots every team
 * array, and Start loads the layout and then calls Initial, ShowPlayerCharacters,
 * ShowListViewItems and UpdateTeamDetails in that order. Tapping a slot stores it in
 * m_SelectedCharacterButton and shows the doctor list for unit1 or the companion list otherwise.
 * Tapping a list item then writes that unit id into UserData.Instance.data.teamUnitIds, redraws
 * the slot and recomputes the totals. End compares the team arrays with the snapshot and saves
 * them only if they changed. The flag m_IsEnteringIntoTheGameWhenConfirm switches between browsing
 * normal teams with tabs and editing the special team with a play button.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GalriVo;
using GalriVo.UIFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.UITutorial;
using GalriVo.DoctorWho.Config;
using GalriVo.Text;
using static OTBSystem;
using GalriVo.Utility.GoKitTween;

/// <summary>
/// Screen view bound to the "TeamSelectionMenu" UI event name, so the [UIMethod] handlers below
/// receive taps from the loaded layout.
/// </summary>
public class TeamSelectionMenu : ContentView {
	// variables
	private const float m_GrayedOutValue = 0.50f;
	/// <summary>
	/// Full alpha, used for enabled list items and to restore a previously selected slot button.
	/// </summary>
	private const float m_RestorAlphaValue = 1.00f;
	/// <summary>
	/// Slot button the player last tapped; null means no slot is chosen, and
	/// ListItemSelectedDelegator then ignores list taps.
	/// </summary>
	private UIButton m_SelectedCharacterButton = null;
	/// <summary>
	/// Set from the constructor; true means the special team is edited and the play button is shown
	/// instead of the team tabs.
	/// </summary>
	public bool m_IsEnteringIntoTheGameWhenConfirm = false;
	/// <summary>
	/// Assigned in UnitSelectedDelegator from whether a slot is selected.
	/// </summary>
	private bool m_IsItemListDisabled = false;
	/// <summary>
	/// Found by name in ShowListViewItems; every list helper below expects it to be set.
	/// </summary>
	private UIListView m_ListView = null;
	private UITab tab = null;
    /// <summary>
    /// Popup that shows a unit's first ability; its y position is set per touch in
    /// OnTouchButtonDown.
    /// </summary>
    private UIObject skill_desc_uiobj = null;
    /// <summary>
    /// Time.time of the last touch-down on a list item, used with TAP_TIME to detect a long press.
    /// </summary>
    private float last_time;
    /// <summary>
    /// Seconds a finger must stay down before Update opens the skill popup.
    /// </summary>
    private readonly float TAP_TIME = 0.2f;
    public bool m_IsDirty = true;
    /// <summary>
    /// Pending long-press flag: set on touch-down and cleared by a tap, a cancel, or once Update
    /// has shown the popup.
    /// </summary>
    private bool isShowSkillDesc = false;
    /// <summary>
    /// Unit whose skill the pending popup will show; null suppresses the popup.
    /// </summary>
    private UnitData showSkillUnit = null;
    /// <summary>
    /// Which list is currently shown, so a re-sort can rebuild the same list.
    /// </summary>
    private BagData.UnitType  select_unit_type = BagData.UnitType.COMPANION;
    /// <summary>
    /// Private copies of the bag lists, so sorting for display does not reorder the bag's own
    /// lists.
    /// </summary>
    private List<UnitData> clone_companion = null;
    private List<UnitData> clone_doctor = null;
    /// <summary>
    /// Template active right after the layout loads; CreateAndAddNewTab clones extra "tab" objects
    /// from it.
    /// </summary>
    private UIObjectTemplate m_TeamSelectionSceneObjectTemplate = null;
    /// <summary>
    /// Deep copy of every team's unit-id array taken in the constructor; End compares it with the
    /// live arrays to decide whether to save.
    /// </summary>
    private uint[][] beforeTeamUnits;
    /// <summary>
    /// Guards OnSortUnit while the sort-label animation runs; the animation's completion handler
    /// clears it.
    /// </summary>
    private bool play_sort_switch = false;
    /// <summary>
    /// Set when a scroll cancels a touch, so that the tap event which follows is consumed instead
    /// of changing the team.
    /// </summary>
    private bool m_IsClickCancelled = false;

    // show team sum up message
    private static readonly string[] UnitType = {
        "unknown", "orange", "blue", "yellow", "green", "black", "pink"
    };
    /// <summary>
    /// Running total for one stat: origin is the base value, extra comes from the unit's add-on
    /// points, and otb is the buff share. ShowTeamProperty displays (int)origin + extra + (int)otb.
    /// </summary>
    private class TeamSumUpProperty {
        public float origin;
        public int extra;
        public float otb;

        public TeamSumUpProperty() { }
    }
    /// <summary>
    /// Keyed by "hp" and by each colour name in UnitType except "unknown"; created on first use and
    /// zeroed on later ones.
    /// </summary>
    private Dictionary<string, TeamSumUpProperty> m_TeamSumUpPropertyList = null;

	public TeamSelectionMenu (MainFrameScene parent, bool enterGame)
		: base (parent)
	{
        // The mode must be known before Start, because Initial and ShowPlayerCharacters branch on
        // it.
        m_IsEnteringIntoTheGameWhenConfirm = enterGame;
        UIEventBinder.Register ("TeamSelectionMenu", this);

        // One snapshot row per team; each row is cloned below because uint[].Clone copies the
        // values, so later edits to the live arrays don't reach the snapshot.
        beforeTeamUnits = new uint[UserData.Instance.data.team_data.TeamUnit.Count][];
        for (int i = 0; i < beforeTeamUnits.Length; ++i) {
            beforeTeamUnits[i] = UserData.Instance.data.team_data.TeamUnit[i].Clone() as uint[];
        }
	}
	
	public override bool Start ()
	{
		SceneManager.instance.setSceneAlign(SceneManager.SceneHorizonalAlign.Center, SceneManager.SceneVerticalAlign.Center);
        // If the layout fails to load, Start returns false and skips base.Start and all setup.
        if ( LoadFromFile("UI/TeamMenu/TeamMenu", false) ) {
		    base.Start();
            // reset the UserData team0 value if we just come here to see the team
            if( m_IsEnteringIntoTheGameWhenConfirm == false ) {
                // Browsing mode always edits normal teams, whatever team type was in use before.
                UserData.Instance.data.team_data.UseWhichTeam = TeamData.TeamType.NormalTeam;
            }

            // Must be captured before Initial, which may create tabs from this template.
            m_TeamSelectionSceneObjectTemplate = UIObjectTemplate.ActiveTemplate;

            // Initial builds the tab list and the sorted unit copies that ShowListViewItems needs.
            // ShowPlayerCharacters chooses teamUnitIds before UpdateTeamDetails sums them.
            Initial();

            ShowPlayerCharacters();
            ShowListViewItems();
            UpdateTeamDetails();
            // The hardware back button runs the same path as the Done button; End unregisters it.
            UIBackButtonManager.Register(DoneDelegator);
            // Arrow visibility depends on the focused tab set by Initial.
            UpdateTabStatus(false);
            return true;
        }
        return false;
        
	}

	public override void UIModifyByResolution(SceneManager.ScreenType now_resolution) {
		// Only the 0.56 aspect screen type moves the title and done bar, placing them at fixed
		// offsets from the top and bottom edges.
		if(now_resolution == SceneManager.ScreenType.TYPE_0_56) {
			float bottom_y = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10.0f);
			float top_y = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -49.0f);

			GetObjectByPath("team_title").SetPosition(250f, top_y);
			GetObjectByPath("done_bar").SetPosition(0, bottom_y);
		}
	}
	
	public override void End() {
        // In special-team mode ShowPlayerCharacters pointed teamUnitIds at the special team;
        // leaving sets it back to the selected normal team.
        if (m_IsEnteringIntoTheGameWhenConfirm) {
            UserData.Instance.data.teamUnitIds = UserData.Instance.data.team_data.GetSelectTeam();
        }

        m_TeamSelectionSceneObjectTemplate = null;

        bool isChanged = false;

        // change len
        if (beforeTeamUnits.Length != UserData.Instance.data.team_data.TeamUnit.Count) {
            isChanged = true;
        }

        for (int index = 0; index < beforeTeamUnits.Length; ++index) {
            // A team whose length differs counts as a change; otherwise the ids are compared one
            // by one.
            if (beforeTeamUnits[index].Length != UserData.Instance.data.team_data.TeamUnit[index].Length) {
                isChanged = true;
                break;
            }

            for (int i = 0; i < beforeTeamUnits[index].Length; ++i) {
                if (beforeTeamUnits[index][i] != UserData.Instance.data.team_data.TeamUnit[index][i]) {
                    isChanged = true;
                    break;
                }
            }

            // The inner break only leaves the id loop, so this check also stops the team loop.
            if (isChanged) {
                break;
            }
        }

        if (isChanged) {
            // Timestamp and save to prefs happen only when some id differs from the snapshot, so
            // merely viewing the screen writes nothing.
            UserData.Instance.data.team_data.LastModifiedTime = DateTime.UtcNow;
            TeamData.SaveToPrefs(UserData.Instance.data.team_data);
        }

        UIBackButtonManager.UnRegister(DoneDelegator);

        base.End();
	}
	
    /// <summary>
    /// Configures the tab strip, adds any missing tabs, switches the layout for special-team mode,
    /// and prepares the sorted unit copies.
    /// </summary>
    private void Initial() {
		// get the UITab form tab list
		tab = GetObjectByPath("tab_list") as UITab;

		// tab list UI tweaking
		// normal
		tab.DefaultButton.Add(new UITab.UITabElementAttribute(false, true, 
		                                                      "tag_bg", "tag_off_bg",
		                                                      new Color(1, 1, 1), string.Empty,
		                                                      -1));
		// Default (unfocused) look: background sprite tag_off_bg and a white label in
		// FontNicotine40.
		tab.DefaultButton.Add(new UITab.UITabElementAttribute(true, false, 
		                                                      "tag_text", string.Empty,
		                                                      new Color(1, 1, 1, 1), "FontNicotine40",
		                                                      -1));
		// focus
		tab.EffectButton.Add(new UITab.UITabElementAttribute(false, true, 
		                                                      "tag_bg", "tag_on_bg",
		                                                      new Color(1, 1, 1), string.Empty,
		                                                      -1));
		// Focused look: the same label, with the background swapped to tag_on_bg.
		tab.EffectButton.Add(new UITab.UITabElementAttribute(true, false, 
		                                                      "tag_text", string.Empty,
		                                                      new Color(1, 1, 1, 1), "FontNicotine40",
		                                                      -1));
        // dynamic create new tab if there are more team units
        if (UserData.Instance.data.team_data.TeamUnit.Count > tab.ChildrenList.Count) {
            // The count of missing tabs is computed once: with 5 teams and 3 layout tabs, i is 2
            // and two tabs are added.
            for (int i = UserData.Instance.data.team_data.TeamUnit.Count - tab.ChildrenList.Count, j = 0; j < i; j++) {
                CreateAndAddNewTab();
            }
        }
        // Focuses the tab of the last used team index.
        tab.InitialFocusTab(UserData.Instance.data.team_data.Index);

        skill_desc_uiobj = GetObjectByPath("skill_state");
        var team_title_text = GetObjectByPath ("done_bar.button.text") as UIText;
        if (team_title_text != null) {
            team_title_text.LocID = "id_button_back";
        }

        // Special-team mode shifts the bottom buttons left, shows play, hides all tab navigation,
        // and shows the notice and the backgrounds of the special slots.
        if (m_IsEnteringIntoTheGameWhenConfirm) {
            UIObject btn;
            btn = GetObjectByPath ("done_bar.button");
			btn.SetPosition(btn.x - 30, btn.y);

			btn = GetObjectByPath ("done_bar.sort");
			btn.SetPosition(btn.x - 176, btn.y);

			btn = GetObjectByPath ("done_bar.play");
			btn.SetPosition(btn.x - 10, btn.y);
			btn.MakeVisible(true);

            btn = GetObjectByPath("next_tab");
            btn.MakeVisible(false);

            btn = GetObjectByPath("previous_tab");
            btn.MakeVisible(false);
            
            btn = GetObjectByPath("tab_list");
            btn.MakeVisible(false);

            btn = GetObjectByPath("specail_team_notice");
            btn.MakeVisible(true);

            string team_piece = "team_unit_list.unit{0}_bg";
            // Special slot backgrounds are numbered from 1 up to SpecialUnitNum inclusive; missing
            // ones are skipped.
            for (byte i = 1; i <= UserData.Instance.data.team_data.SpecialUnitNum; ++i) {
                var temp_obj = GetObjectByPath(string.Format(team_piece, i.ToString()));
                if (temp_obj != null) {
                    temp_obj.MakeVisible(true);
                }
            }
        }

        clone_companion = new List<UnitData> (UserData.Instance.data.bag_data.CompanionUnit);
        clone_doctor = new List<UnitData> (UserData.Instance.data.bag_data.DoctorUnit);

        // Both copies start in the saved sort order, and the sort label shows its name.
        SortUnitDataByType(UserData.Instance.data.SortType, clone_companion);
        SortUnitDataByType(UserData.Instance.data.SortType, clone_doctor);

        UIText text = GetObjectByPath("done_bar.sort.type") as UIText;
        text.LocID = GetSortTypeString(UserData.Instance.data.SortType);
	}

    /// <summary>
    /// Creates the and add new tab.
    /// </summary>
    /// <returns><c>true</c>, if and add new tab was created, <c>false</c> otherwise.</returns>
    private bool CreateAndAddNewTab() {
        // Returns false without a template or when the clone fails. The new tab's label is
        // ElementCount + 1, so with 3 tabs it reads "4".
        if (m_TeamSelectionSceneObjectTemplate != null) {
            UIObject newTab = m_TeamSelectionSceneObjectTemplate.CreateObject("tab");

            if (newTab != null) {
                var newTabNumObj = newTab.GetObjectByName("tag_text") as UIText;
                if (newTabNumObj != null) {
                    newTabNumObj.Text = (tab.ElementCount + 1).ToString();
                }
                // dynamic create tab
                tab.AddNewTab(newTab);
                return true;
            }
        }

        return false;
    }

    private void SortUnitDataByType(BagData.UnitSortType type, List<UnitData> data) {
        // Sorts the list in place by the given key; a null list is left alone.
        if (data != null) {
            BagData.UnitSortComparer comparer = new BagData.UnitSortComparer();
            comparer.SortBy = type;
            data.Sort (comparer);
        }
    }

    /// <summary>
    /// Maps each sort type to its localization id; any other value yields an empty id.
    /// </summary>
    private string GetSortTypeString(BagData.UnitSortType type) {
        string typeStr = string.Empty;
        switch (type) {
            case BagData.UnitSortType.RANK:
                typeStr = "id_common_string_rank_upper";
                break;
            case BagData.UnitSortType.ATK:
                typeStr = "id_common_string_atk";
                break;
            case BagData.UnitSortType.HP:
                typeStr = "id_common_string_hp";
                break;
            case BagData.UnitSortType.HEAL:
                typeStr = "id_common_string_heal_upper";
                break;
            case BagData.UnitSortType.COLOR:
                typeStr = "id_common_string_color";
                break;
            case BagData.UnitSortType.NAME:
                typeStr = "id_common_string_name";
                break;
            default:
                break;
        }

        return typeStr;
    }
	
	// we need to synchronize this with the character
	//
	// for now, we don't need to show the player character
	// because that is defaulted
	// we only need to find any other character in the team and show them
	private void ShowPlayerCharacters()
	{
		// update normal level status
		uint index = 1;

		// Special-team mode shows and edits the special team; otherwise the currently selected
		// normal team is used.
		if (m_IsEnteringIntoTheGameWhenConfirm) {
			UserData.Instance.data.teamUnitIds = UserData.Instance.data.team_data.SpecialTeam;
		}
		else {
			UserData.Instance.data.teamUnitIds = UserData.Instance.data.team_data.GetSelectTeam();
		}

		// Slots are numbered from 1, so the id at array position 0 goes to unit1, position 1 to
		// unit2, and so on.
		foreach (uint ID in UserData.Instance.data.teamUnitIds) {
			SetTeamUnitButtonWithID(index, ID);
			++index;
		}
	}

	private void ShowUnitLevel(bool is_visible, uint index) {
		// No null check: slot index must exist in team_unit_list.
		UIObject ui_team_unit = GetTeamUnitByIndex(index);
		ui_team_unit.GetObjectByName ("img_level").MakeVisible (is_visible);
		ui_team_unit.GetObjectByName ("img_text").MakeVisible (is_visible);
	}
	
	private void ShowListViewItems()
	{
		// Binds draw, restore and scroll callbacks, then fills the list with companions.
		m_ListView = GetObjectByName("item_list") as UIListView;
		if (m_ListView != null)
		{
			m_ListView.SetOnDrawEachItem( item =>
			{
				item.MakeVisible(true);

                // Items without UIListItemData are made visible but left undrawn.
                UIListItemData itemdata = item.CustomData as UIListItemData;
                if (itemdata != null)
                {
                    UnitData uiUnitData = itemdata.ItemObject as UnitData; 
                    if(uiUnitData != null)
                    {
                        UnitContent uiUnitContent = (UnitContent)ContentManager.instance.findContent(uiUnitData.id,ContentType.Unit);
                        SuitContent suitContent = (SuitContent)ContentManager.instance.findContent(uiUnitData.wear_suit,ContentType.Suit);
                        // Units without content data keep whatever the recycled item showed
                        // before.
                        if(uiUnitContent != null)
                        {
                            var img_head = item.GetObjectByName("img_head") as UISprite;
                            if(img_head != null)
                            {
                                if(suitContent != null)
                                {
                                    // The square icon of the worn suit wins over the unit's own
                                    // square icon.
                                    ResourceManager.HelperLoadTexture(img_head, suitContent.getSquareIconName());
                                }
                                else
                                {
                                    ResourceManager.HelperLoadTexture(img_head, uiUnitContent.getSquareIconName());
                                }
                            }
                            SetupUnitBackGroundTypeImage(uiUnitContent, item ,true);
                            SetUnitAttributeTypeImage(uiUnitContent, item.GetObjectByName("unit_attribute"), true);
                            var img_text = item.GetObjectByName("img_text") as UIText;
                            if(img_text != null)
                            {
                                //unit type 1 for corps , 2 for companion
                                if(uiUnitContent.unit_type == 2)
                                {
                                    img_text.Text = Localization.GetString("id_common_string_lv")+ " "  + (uiUnitData.level + uiUnitContent.add_dr_level) ;
                                }
                                else
                                {
                                    img_text.Text = Localization.GetString("id_common_string_rank")+ " " + uiUnitContent.rank;
                                }
                            }
                            UpdateNewLogo(uiUnitData.new_logo_data.new_team_unit,item);
                        }
                    }
                    else
                    {
                        // Remove team_unit Which index `itemdata.ItemObject == null`
                        // check /GalriVo/UIFramework/UIListView.cs::UpdateItemOnPage function
                        var img_head = item.GetObjectByName("img_head") as UISprite;
                        // An item with no unit is the blank first companion entry: it reads
                        // "Remove", and tapping it empties the selected slot.
                        if (img_head != null) {
                            img_head.ImageSource = "item02_s_temp";
                            img_head.SetRectSize(0, 0, 100, 100);
                        }

                        var img_text = item.GetObjectByName("img_text") as UIText;
                        if (img_text != null) {
                            img_text.LocID = "id_common_string_remove";
                        }

                        UISprite attr_img = item.GetObjectByPath("unit_attribute.secondary_attribute") as UISprite;
                        if (attr_img != null) {
                            attr_img.MakeVisible (false);
                        }
                        attr_img = item.GetObjectByPath("unit_attribute.primary_attribute") as UISprite;
                        if (attr_img != null) {
                            attr_img.MakeVisible (false);
                        }

                        UpdateNewLogo(false,item);
                    }

                    // set Team select List color
                    if (itemdata.isEnabled) {
                        item.SetAlpha(m_RestorAlphaValue);
                    } else {
                        item.SetAlpha(m_GrayedOutValue);
                    }
                }
			}
			);
			m_ListView.SetOnRestoreEachItem( item =>
			{
				// Items scrolled off the page are hidden until they are drawn again.
				item.MakeVisible(false);
			}
			);
			// set the scroll
			UIObject scroll = m_ListView.GetObjectByName("scroll");
			if(scroll != null) {
				// Scroll indicator position from the layout, the reference for the ratio mapping
				// below.
				Vector2 defaultPosition = new Vector2(scroll.GetPosition().x, scroll.GetPosition().y);

				// setup the scroll
				m_ListView.SetOnUpdateScroll( ratio =>
				{
					scroll.SetAlpha(m_RestorAlphaValue);
					// The indicator moves from its default y toward 0 as ratio goes from 0 to 1;
					// with default y 200 and ratio 0.25 it sits at 150.
					scroll.SetPosition(defaultPosition.x, (1 - ratio) * defaultPosition.y);
				});
				// setup the disapear animation when it stop moving
				m_ListView.SetSlideMomentumTerminate( obj =>
				                                     {
					// create a tween
					Factory.CreateGoTo(scroll, 0.1f, Configs.Alpha2Zero);
				}
				);
			}
			
			// Starts on the companion list, because no slot is selected yet.
			select_unit_type = BagData.UnitType.COMPANION;
			ListViewShowDoctorOrCompanion (BagData.UnitType.COMPANION);
		}
	}

	private void ListViewShowDoctorOrCompanion(BagData.UnitType unit_type) {
        // Rebuilds the list from scratch and returns to page 0; only COMPANION and DOCTOR are
        // handled.
        m_ListView.RemoveAllItemData();

        List<UnitData> unitlist = null;
        if (unit_type == BagData.UnitType.COMPANION) {
            // Companion lists get a blank first entry (no ItemObject), drawn as "Remove". Doctor
            // lists get none, so the doctor slot can only be swapped, not emptied.
            m_ListView.CreateNewItemData();
            unitlist = clone_companion;
        }
        else if (unit_type == BagData.UnitType.DOCTOR) {
            unitlist = clone_doctor;
        }
        foreach (UnitData data in unitlist)
		{
			// create the list data and draw them on screen
			UIListItemData itemdata = m_ListView.CreateNewItemData();
			if(itemdata != null)
			{
				// assign the data
				itemdata.ItemObject = data;
			}
		}
        m_ListView.UpdatePage(0);
	}

	private void UpdateNewLogo(bool isVisible,UIObject item) {
		// Toggles the "new" badge on a list item, if the item has one.
		UISprite sprite = item.GetObjectByName("img_new") as UISprite;
		if (sprite != null) {
			sprite.MakeVisible(isVisible);
		}
	}

	/// <summary>
	/// Draws slot teamIndex, counting from 1. id 0 resets it to the empty look; a nonzero id
	/// without unit content leaves the slot unchanged.
	/// </summary>
	private void SetTeamUnitButtonWithID(uint teamIndex, uint id)
	{
		UIObject uiTeamUnit = GetTeamUnitByIndex(teamIndex);
		if (uiTeamUnit != null) {
			if (id != 0) {
				UnitContent unitContent = (UnitContent)ContentManager.instance.findContent(id, ContentType.Unit);
				if (unitContent != null) {
					UnitData unitData = UserData.Instance.getUnitByID(id);
                    SuitContent suitContent = (SuitContent)ContentManager.instance.findContent(unitData.wear_suit, ContentType.Suit);
                    SetupUnitBackGroundTypeImage(unitContent, uiTeamUnit ,false);
                    SetUnitAttributeTypeImage(unitContent, uiTeamUnit.GetObjectByName("unit_attribute") ,false);
					UISprite headImage = uiTeamUnit.GetObjectByName("img_head") as UISprite;
					if (headImage != null) {
                        if(suitContent != null)
                        {
                            // Slots use the full icon, preferring the worn suit's icon; list items
                            // use the square variant.
                            ResourceManager.HelperLoadTexture(headImage, suitContent.getIconName());
                        }
                        else
                        {
                            ResourceManager.HelperLoadTexture(headImage, unitContent.getIconName());
                        }
					}

					UIText textValue = uiTeamUnit.GetObjectByName("img_text") as UIText;
					if (textValue != null) {
						// if it is a doctor, show doctor instead of level
						if(teamIndex == 1) {
							textValue.LocID = "id_common_string_doctor";
                            textValue.scale = 0.9F;
						}
						else {
							textValue.Text = Localization.GetString("id_common_string_lv") + " " +( unitData.level + unitContent.add_dr_level);
						}
					}

                    // The slot keeps its UnitData so later code can read which unit it shows.
                    uiTeamUnit.CustomData = unitData;

					ShowUnitLevel(true, teamIndex);
				}
			}
			else {
				// reset back to the default value

                UIObject bg_img = uiTeamUnit.GetObjectByName("img_bg");
                // Hides the background and both attribute gems, so an empty slot shows only the
                // placeholder head and "?".
                if (bg_img != null) {
                    bg_img.MakeVisible(false);
                }
                bg_img = uiTeamUnit.GetObjectByPath("unit_attribute.secondary_attribute");
                if (bg_img != null) {
                    bg_img.MakeVisible(false);
                }
                bg_img = uiTeamUnit.GetObjectByPath("unit_attribute.primary_attribute");
                if (bg_img != null) {
                    bg_img.MakeVisible(false);
                }

				UISprite headImage = uiTeamUnit.GetObjectByName("img_head") as UISprite;
				if (headImage != null) {
					headImage.ImageSource = "item02_temp";
				}

				UIText textValue = uiTeamUnit.GetObjectByName("img_text") as UIText;
				if (textValue != null) {
					textValue.Text = "?";
				}

				ShowUnitLevel(false, teamIndex);
			}
		}
	}

    /// <summary>
    /// Linear scan of the current team; true if the unit already sits in any slot.
    /// </summary>
    private bool IsItemSelected(uint id) {
        foreach (uint itemID in UserData.Instance.data.teamUnitIds)
        {
            if (itemID == id)
            {
                return true;
            }
        }
        return false;
    }

    private void SetUnitAttributeTypeImage(UnitContent unitContent, UIObject unitAttribute, bool isItem) {
	    // Does nothing for units without attributes. Each attribute value indexes UnitType, so
	    // values must lie within 0–6.
	    if (unitContent != null && unitAttribute != null && unitContent.unit_attribute.Count > 0 ) {
            UISprite attribute1 = unitAttribute.GetObjectByName("primary_attribute") as UISprite;
            UISprite attribute2 = unitAttribute.GetObjectByName("secondary_attribute") as UISprite;
            if (attribute1 != null && attribute2 != null) {
                string attn = UnitType[unitContent.unit_attribute[0]];
                // Names follow portraitgem<n>_<colour>, with "_s" added for list items: attributes
                // [2, 4] on a list item give portraitgem1_blue_s and portraitgem2_green_s.
                string an = "portraitgem1_" + attn;
                if (isItem) {
                    an += "_s";
                }

                attribute1.ImageSource = an;
                attribute1.isVisible = true;
                if (unitContent.unit_attribute.Count > 1) {
                    attn = UnitType[unitContent.unit_attribute[1]];
                    an = "portraitgem2_" + attn;
                    if (isItem) {
                        an += "_s";
                    }

                    attribute2.ImageSource = an;
                    attribute2.isVisible = true;
                } else {
                    // One-colour units hide the second gem, so a recycled item does not keep an
                    // old one.
                    attribute2.isVisible = false;
                }
            }
        }
	}

    private void SetupUnitBackGroundTypeImage(UnitContent unitContent, UIObject uiObject, bool isItem) {
	    // The background colour comes from the first attribute only, e.g. portraitbg_orange for a
	    // slot and portraitbg_orange_s for a list item.
	    if (unitContent != null && uiObject != null && unitContent.unit_attribute.Count > 0 ) {
            UISprite temp_bg = uiObject.GetObjectByName("img_bg") as UISprite;
            if (temp_bg != null) {
                string attn = UnitType[unitContent.unit_attribute[0]];
                if (isItem) {
                    temp_bg.ImageSource = "portraitbg_" + attn + "_s";
                }
                else {
                    temp_bg.ImageSource = "portraitbg_" + attn;
                }

                temp_bg.MakeVisible(true);
            }
        }
	}

	private bool IsValideImageID(int id) {
		// True for any id below the UnitType length of 7.
		return UnitType.Length > id;
	}

	/// <summary>
	/// Clears the "new" marker on every bag unit, not on the sorted copies; nothing is saved here.
	/// </summary>
	private void ClearTeamUnitNew() {
		foreach (UnitData data in UserData.Instance.data.bag_data.CompanionUnit) {
			if (data.new_logo_data.new_team_unit) {
				data.new_logo_data.new_team_unit = false;
			}
		}

		foreach (UnitData data in UserData.Instance.data.bag_data.DoctorUnit) {
			if (data.new_logo_data.new_team_unit) {
				data.new_logo_data.new_team_unit = false;
			}
		}
	}

    private void ShowSkillDesc(bool b) {
        // Any exception in either branch, such as a unit with no abilities, is logged as a
        // warning, and the popup state stays as it was.
        try {
        if ( b ) {
            if ( showSkillUnit != null ) {
                UnitContent uc = (UnitContent)ContentManager.instance.findContent(showSkillUnit.id, ContentType.Unit);
                // Only the unit's first ability is shown.
                AbilityData ad = uc.abilities.abilities[0];
                
                UIText skill_name = skill_desc_uiobj.GetObjectByPath("skill_name") as UIText;
                skill_name.Text = uc.getLocAbilityNameByObj(ad);
                
                UIText skill_desc = skill_desc_uiobj.GetObjectByPath("skill_desc") as UIText;
                string descString = uc.getLocAbilityDescByObj(ad);
                // The description is wrapped at 35 characters per line.
                skill_desc.Text = GalriVo.Utility.Text.WordWrap.Wrap(descString, 35);
                // The icon is loaded only when the ability names an image; otherwise the popup
                // keeps the last icon.
                if (ad.getImageName() != string.Empty) {
                    var img = skill_desc_uiobj.GetObjectByPath("skill_icon") as UISprite;
                    ResourceManager.HelperLoadTexture(img, ad.getImageName());
                }
                
                skill_desc_uiobj.isVisible = true;

                // Pooled tween config: the tween is created from it first, then the config goes
                // back to the pool.
                var skill_desc_tween = Factory.PopConfig ();
                // Fades in to 0.8 alpha over 0.1 seconds.
                Factory.CreateGoTo (skill_desc_uiobj, 0.1f, skill_desc_tween.floatProp ("alpha", 0.8f, false));
                
                skill_desc_tween.returnToPool();
            }
        } else {
            var skill_desc_tween = Factory.PopConfig ();
            // Fades out over 0.1 seconds and only sets the popup invisible once the fade
            // completes.
            Factory.CreateGoTo (skill_desc_uiobj, 0.1f, skill_desc_tween.floatProp ("alpha", 0.0f, false))
                .setOnCompleteHandler (obj => {
                    skill_desc_uiobj.isVisible = false;
                });

            skill_desc_tween.returnToPool ();
        }
        } catch (Exception e) {
            DebugUtils.LogWarningException(e);
        }
    }
	
	/// <summary>
	/// Plays the button pressed.
	/// </summary>
	/// <param name='receiver'>
	/// Receiver.
	/// </param>
	[UIMethod("OnPlay")]
	public void OnPlay(UIObject receiver)
	{
        // Starting the level clears its new-level and daily-mission markers and the units' "new"
        // markers before switching scenes.
        UserData.Instance.RemoveNewLevelByID(UserData.Instance.data.selectedSeason, UserData.Instance.data.currentLevel.ToString());
        UserData.Instance.RemoveDailyMissionLevelByID(UserData.Instance.data.selectedSeason, UserData.Instance.data.currentLevel.ToString());
		ClearTeamUnitNew();
		// Bottom alignment is set for the level scene, then the music fades to a random in-game
		// track.
		SceneManager.instance.setSceneAlign(SceneManager.SceneHorizonalAlign.Center, SceneManager.SceneVerticalAlign.Bottom);
		SceneManager.instance.goScene(new LevelScene());
		SeedSoundManager.FadeOut( SeedSoundManager.ChooseRandomInGameMusic(), SeedSoundManager.DefaultFadeOutTime, UserData.Instance.data.gameSettings.MusicVolume, true );		
		SeedSoundManager.PlaySound( "30", 1.0f);
	}

    [UIMethod("Done")]
    public void DoneDelegator(UIObject receiver) {
        // Back and Done share this path; with no parent frame nothing happens.
        if ( this.m_Parent != null ) {
            ClearTeamUnitNew();
            SwitchToTeamSelectionMenu(null);
        }
    }
	
	/// <summary>
	/// Switchs to team selection menu.
	/// </summary>
	public void SwitchToTeamSelectionMenu(UIFrame frame)
	{
		// Leaves the screen unless a tutorial forbids it, or just closes the sliding menu if it is
		// open.
		if(this.m_Parent != null)
		{
			TeamSelectTutorial tutorialState = null;
			if(this.m_Parent.UITutorialContext != null) {
				tutorialState = this.m_Parent.UITutorialContext.State
										as TeamSelectTutorial;
				// leave team select
				if ( tutorialState != null && tutorialState.GetSelectComplete() ) {
					tutorialState.ExitTeamSelectView();
				}
			}

			// During the team-select tutorial, leaving is blocked until the tutorial reports its
			// selection complete.
			if(UserData.Instance.data.UITutorialState == (byte)TutorialState.TeamSelect) {
				if (tutorialState != null) {
					if (tutorialState.GetSelectComplete() == false) {
						return;
					}
				}
			}

			// If the sliding menu is open, the first back press only closes it and the screen
			// stays.
			if (UserData.Instance.isSlidingMenuHidden == false) {
				this.m_Parent.HideSlidingMenu();
			}
			else {
				this.m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
				// Returns to the episode menu in special-team mode, or to the team-entry menu
				// otherwise.
				if(m_IsEnteringIntoTheGameWhenConfirm)
				{
					MainFrameSceneSwitchToView(new EpisodeMenu(m_Parent));
				}
				else
				{
					MainFrameSceneSwitchToView(new TeamEnterSelectManu(m_Parent));
				}
				this.m_Parent.HideSlidingMenu();
				this.m_Parent.EnableSlidingMenu(true);
			}
		}
	}

	[UIMethod("UnitSelected")]
	public void UnitSelectedDelegator(UIObject receiver)
	{
		// Tapping the selected slot again deselects it; tapping another slot selects it and shows
		// the matching list.
		UIButton uiButton = receiver as UIButton;
		
		if(uiButton != null)
		{
			// Deselecting clears the highlight frames and enables every list item.
			if(m_SelectedCharacterButton == uiButton)
			{
				m_SelectedCharacterButton = null;
				disableAllSelectedGreenFrame();
				EnableAllItemList();
			}
			else
			{
				if(m_SelectedCharacterButton != uiButton)
				{
					if(m_SelectedCharacterButton != null)
					{
						// reset the alpha value
						m_SelectedCharacterButton.SetAlpha(m_RestorAlphaValue);
					}
				}
				
				// A running team-select tutorial is told a slot was chosen.
				if (this.m_Parent.UITutorialContext != null) {
					var tutorialState = this.m_Parent.UITutorialContext.State
											as TeamSelectTutorial;
					if (tutorialState != null) {
						tutorialState.ShowSelectUnit ();
					}
				}
				
				if(m_SelectedCharacterButton != null) {
					// change list
					// first set to first display type to Companion,
					// and second select second display type to Doctor
					if (m_SelectedCharacterButton.Name == "unit1") {
						select_unit_type = BagData.UnitType.COMPANION;
						ListViewShowDoctorOrCompanion(BagData.UnitType.COMPANION);
					}
				} else {
					// default list
					if (uiButton.Name != "unit1") {
						select_unit_type = BagData.UnitType.COMPANION;
						ListViewShowDoctorOrCompanion(BagData.UnitType.COMPANION);
					}
				}
				
				// change to doctor list
				if (uiButton.Name == "unit1") {
					select_unit_type = BagData.UnitType.DOCTOR;
					ListViewShowDoctorOrCompanion(BagData.UnitType.DOCTOR);
				}
				
				m_SelectedCharacterButton = uiButton;
				// make the correct one stand out
				setUnitButtonFrame();
				
				SeedSoundManager.PlaySound( "35", 1.0f);
				
				// Always true here, since the slot was just assigned, so items already in the team
				// are greyed out.
				m_IsItemListDisabled = (null != m_SelectedCharacterButton);
				if(m_IsItemListDisabled)
				{
					EnableItemList();
				}
			}
		}
	}

    public override void Update() {
        // Long press: after TAP_TIME seconds without a tap or cancel, the popup opens once.
        if (isShowSkillDesc && (Time.time - last_time > TAP_TIME)) {
            isShowSkillDesc = false;
            ShowSkillDesc(true);
        }
    }

    private void DoSortUnit(UIObject ui_obj) {
        int temp = (int)UserData.Instance.data.SortType;
        // Cycles through six sort types, wrapping back to 0: after 5 comes 0. The enum values are
        // assumed to run from 0 to 5.
        temp = ((temp + 1) % 6);
        UserData.Instance.data.SortType = (BagData.UnitSortType)temp; 

        // play tweenflow
        var tf = Factory.CreateTweenFlow();
        tf.autoRemoveOnComplete = true;

        var text = ui_obj.GetObjectByPath("ani_text") as UIText;
        var pre_text = ui_obj.GetObjectByPath("type") as UIText;
        text.LocID = GetSortTypeString(UserData.Instance.data.SortType);
        // All four tweens start at time 0 and last 0.3 seconds: the old label shrinks and fades
        // while the new one grows and appears.
        tf.insert(0, Factory.CreateGoTo(pre_text, 0.3f, Configs.ScaleY2Zero));
        tf.insert(0, Factory.CreateGoTo(text, 0.3f, Configs.ScaleY2One));
        tf.insert(0, Factory.CreateGoTo(pre_text, 0.3f, Configs.Alpha2Zero));
        tf.insert(0, Factory.CreateGoTo(text, 0.3f, Configs.Alpha2One));
        // Afterwards the real label takes the new text and is reset to full size, the animated
        // copy is hidden, and sorting is allowed again.
        tf.setOnCompleteHandler(obj => {
            pre_text.LocID = GetSortTypeString(UserData.Instance.data.SortType);
            pre_text.alpha = 1;
            pre_text.scaleY = 1;
            text.alpha = 0;
            text.scaleY = 0;
            this.play_sort_switch = false;
        });
        tf.play();

        // Both copies are re-sorted, and the visible list is rebuilt from page 0.
        SortUnitDataByType(UserData.Instance.data.SortType, clone_companion);
        SortUnitDataByType(UserData.Instance.data.SortType, clone_doctor);
        ListViewShowDoctorOrCompanion(select_unit_type);
    }

    [UIMethod("OnSortUnit")]
    public void OnSortUnit(UIObject receiver) {
        // Ignores taps while the previous sort animation plays.
        if (!play_sort_switch) {
            play_sort_switch = true;
            DoSortUnit(receiver);
            // The rebuilt items are fresh, so the greyed state of team members is applied again
            // when a slot is selected.
            if (m_SelectedCharacterButton!=null) {
                EnableItemList();
            }
        }
    }


    [UIMethod ("OnTouchButtonDown")]
    public void OnTouchButtonDown(UIObject receiver) {
        // Starts a new touch: clears any earlier cancel and arms the long-press timer.
        m_IsClickCancelled = false;
        last_time = Time.time;
        isShowSkillDesc = true;
        UIListItemData itemdata = receiver.CustomData as UIListItemData;
        if (itemdata != null) {
            showSkillUnit = itemdata.ItemObject as UnitData;
            
            float list_bottom_y = m_ListView.ListViewRenderer.ClippingRegion.y + m_ListView.ListViewRenderer.ClippingRegion.height;
            float bottom_y = receiver.Bound.y + receiver.Bound.height;
            
            // The popup is dropped when the item's top is within 20 units of the list's visible
            // bottom. With clipping y 100 and height 600 (bottom 700), an item at y 690 gives 10
            // and shows nothing.
            if ((list_bottom_y - receiver.Bound.y) < 20) {
                // too low to show, do not show
                showSkillUnit = null;
            }
            else {
                // Otherwise the popup is placed 100 units below the item's bottom edge.
                skill_desc_uiobj.y = bottom_y + 100;
            }
        }
    }
	
	[UIMethod("ListItemSelected")]
	public void ListItemSelectedDelegator(UIObject receiver)
	{
        // A tap ends any long press: the pending popup is cancelled and a visible one fades out.
        isShowSkillDesc = false;
        if ( skill_desc_uiobj.isVisible ) {
            ShowSkillDesc(false);
        }

        // A tap that follows a scroll-cancelled touch is consumed without changing the team.
        if (m_IsClickCancelled) {
            m_IsClickCancelled = false;
            return;
        }

		if(m_SelectedCharacterButton != null && receiver.CustomData != null)
		{
			// find the target character id
			uint targetIndexID = ExtractButtonID(m_SelectedCharacterButton.Name, "unit");
			UIListItemData itemdata = receiver.CustomData as UIListItemData;
            if (itemdata != null) {
                UnitData data = itemdata.ItemObject as UnitData;
                if (data != null) {
                    // A unit already in the team is ignored, so one unit never fills two slots.
                    if (IsItemSelected(data.id)){
                        return;     // skip same
                    }
                    // character selected
                    if (data.new_logo_data.new_team_unit) {
                        data.new_logo_data.new_team_unit = false;
                        UserData.Instance.Save();
                    }
                    if (this.m_Parent.UITutorialContext != null) {
                        var tutorialState = this.m_Parent.UITutorialContext.State
                            as TeamSelectTutorial;
                        if (tutorialState != null) {
                            tutorialState.SelectComplete ();
                        }
                    }
                    // Writes the id into teamUnitIds, then redraws the slot from it.
                    UpdateTeamIDUserData(targetIndexID, data.id);
                    //set the character
                    SetTeamUnitButtonWithID(targetIndexID, data.id);
                    SeedSoundManager.PlaySound( "58", 1.0f);
                } else {
                    // The blank "Remove" entry empties the slot by writing id 0.
                    UpdateTeamIDUserData(targetIndexID, 0);
                    SetTeamUnitButtonWithID(targetIndexID, 0);
                    SeedSoundManager.PlaySound( "59", 1.0f);
                }
                // Totals are recomputed after either change.
                UpdateTeamDetails ();
            }

			// The list is refreshed so the unit just placed is greyed and a removed one is enabled
			// again.
			EnableItemList();
		}
	}

    /// <summary>
    /// Raises the OnTouchCancelled event.
    /// 1. detect the touch is cancelled by scroll list event.
    /// 2. the scroll list event does not with this item's index.
    /// </summary>
    /// <param name="receiver">Receiver.</param>
	[UIMethod("OnTouchCancelled")]
	public void OnTouchCancelled(UIObject receiver) {
        // Marks the touch cancelled so ListItemSelectedDelegator skips the next tap, and stops or
        // hides the skill popup.
        m_IsClickCancelled = true;
        isShowSkillDesc = false;
        if ( skill_desc_uiobj.isVisible ) {
            ShowSkillDesc(false);
        }
	}
	
	/// <summary>
	/// Changes the team.
	/// </summary>
	/// <param name='receiver'>
	/// Receiver.
	/// </param>
	[UIMethod("ChangeTeam")]
	public void ChangeTeam(UIObject receiver)
	{
		UIButton uiTabButton;
		
		if((uiTabButton = receiver as UIButton) != null)
		{
			// Tab names are "tab_page" plus a number, e.g. tab_page2 gives 2, which becomes the
			// team index.
			int teamIndex = (int)ExtractButtonID(uiTabButton.Name, "tab_page");
						
			// try focus to tab (tab will check if it can focus)
			if(tab.FocusOn(teamIndex))
			{
				// Switching teams deselects the slot and enables the whole list.
				if(m_SelectedCharacterButton != null)
				{
					m_SelectedCharacterButton.SetAlpha(m_RestorAlphaValue);
					m_SelectedCharacterButton = null;
					EnableAllItemList();
				}
				
                // The chosen team index is stored, then its ids are loaded, drawn and summed.
                UserData.Instance.data.team_data.Index = teamIndex;
				UserData.Instance.data.teamUnitIds = UserData.Instance.data.team_data.GetSelectTeam();

                ShowPlayerCharacters();
                UpdateTeamDetails();

                disableAllSelectedGreenFrame();

                // Every team switch returns to the companion list at page 0.
                select_unit_type = BagData.UnitType.COMPANION;
                ListViewShowDoctorOrCompanion(BagData.UnitType.COMPANION);
			}
		}
	}
	
	/// <summary>
	/// Disables the item list.
	/// </summary>
	private void DisableItemList()
	{
		// Greys out every item; Invalidate redraws them.
		foreach (UIListItemData item in m_ListView.ItemDataList)
		{
			item.isEnabled = false;
		}
		
		// finally update the changes into screen
		m_ListView.Invalidate();
	}
	
	/// <summary>
	/// Enables the item list.
	/// </summary>
	private void EnableItemList()
	{
        // Enables every item except those whose unit is already in the current team; the blank
        // "Remove" entry has no unit and stays enabled.
        foreach (UIListItemData item in  m_ListView.ItemDataList) {
            item.isEnabled = true;
            UnitData itemData = item.ItemObject as UnitData;
            if (itemData != null) {
                for (int i = 0; i < UserData.Instance.data.teamUnitIds.Length; ++i) {
                    if (UserData.Instance.data.teamUnitIds[i] == itemData.id) {
                        item.isEnabled = false;
                        break;
                    }
                }
            }
        }

        //Finally update the changes into screen
        m_ListView.Invalidate();
	}
	
	/// <summary>
	/// Enables the item list and show all extional
	/// </summary>
	private void EnableAllItemList()
	{
		// Enables every item, including team members.
		foreach (UIListItemData item in m_ListView.ItemDataList)
		{
			item.isEnabled = true;
		}
		
		// finally, update the changes into screen
		m_ListView.Invalidate();
	}
	
	/// <summary>
	/// find the target node from local
	/// and update its content
	/// </summary>
	/// <param name="teamIndex"></param>
	/// <param name="newID"></param>
	private uint UpdateTeamIDUserData(uint teamIndex, uint newID)
	{
		// get the real array index
		uint index = teamIndex - 1;

		uint oldID = UserData.Instance.data.teamUnitIds[index];
		UserData.Instance.data.teamUnitIds[index] = newID;
        UserData.Instance.data.team_data.LastModifiedTime = DateTime.UtcNow;

		return oldID;
	}

	/// <summary>
	/// extract the ID from the button index
	/// </summary>
	private uint ExtractButtonID(string textValue, string key)
	{
		// Drops the first key.Length characters and parses the rest ("unit3" with "unit" gives 3).
		// A non-numeric rest makes Convert.ToUInt32 throw.
		return Convert.ToUInt32(textValue.Remove(0, key.Length));
	} 

	/// <summary>
	/// find item by item ID
	/// </summary>
	/// <param name="id"></param>
	/// <returns></returns>
	private UIObject GetItemByID(uint id) {
		// List items are addressed by path as item_list.item<id>.
		string nodePath = "item_list.item" + id;
		return GetObjectByPath(nodePath);
	}

    /// <summary>
    /// find the target unit him self
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    private UIObject GetItemByUnitID(uint id) {
        // Scans the direct children of item_list for one whose CustomData is a UnitData with this
        // id; returns null if none matches.
        UIObject itemsObject = GetObjectByName ("item_list");
        if (itemsObject != null) {
            foreach (KeyValuePair<string, UIObject> pair in itemsObject.ChildrenList) {
                UnitData data = pair.Value.CustomData as UnitData;
                if (data != null) {
                    if (data.id == id) {
                        return pair.Value;
                    }
                }
            }
        }
        return null;
    }
	
	/// <summary>
	/// get the team unit ui
	/// </summary>
	/// <param name="index"></param>
	/// <returns></returns>
	private UIObject GetTeamUnitByIndex(uint index) {
		// Slots are addressed by path as team_unit_list.unit<index>, with index counting from 1.
		string nodePath = "team_unit_list.unit" + index;
		return GetObjectByPath(nodePath);
	}

    /// <summary>
    /// The first call creates "hp" plus one entry per colour from UnitType index 1 on. Later calls
    /// zero those entries, so totals don't pile up across updates.
    /// </summary>
    private void InitSumUpPropertyList() {
        if (m_TeamSumUpPropertyList == null) {
            m_TeamSumUpPropertyList = new Dictionary<string, TeamSumUpProperty>();
            m_TeamSumUpPropertyList.Add("hp", new TeamSumUpProperty());

            for (int i = 1; i < UnitType.Length; ++i) {
                m_TeamSumUpPropertyList.Add(UnitType[i], new TeamSumUpProperty());
            }
        } else {
            foreach (var pair in m_TeamSumUpPropertyList) {
                //reset every property list
                pair.Value.origin = 0;
                pair.Value.extra = 0;
                pair.Value.otb = 0;
            }
        }
    }

	/// <summary>
	/// Updates the team unit.
	/// </summary>
	private void UpdateTeamDetails() {
        // Sums base, add-on and buff values for hp, heal and per-colour attack over the current
        // team, then writes them into team_detail.
        InitSumUpPropertyList();

        foreach (uint id in UserData.Instance.data.teamUnitIds) {
            var temp_unit = ContentManager.instance.findContent(id, ContentType.Unit) as UnitContent;
            // Empty slots (id 0) and ids without unit content add nothing.
            if (temp_unit == null) {
                continue;
            } 

            var userData = UserData.Instance.data.bag_data.GetUnitByID(id);

            // Doctor don't have level. He is level base on normal players.
            UnitContent.UnitLevel level = null;
            // unit_type 2 uses the unit's own level; unit_type 1 uses the computed doctor level.
            // Any other type gets no level and is skipped.
            if (temp_unit.unit_type == 2) {
                level = temp_unit.getLevelProperty(userData.level);
            } else if (temp_unit.unit_type == 1) {
                level = temp_unit.getLevelProperty(UnitPropertyComposor.ComputeDoctorLevel());
            }

            if (level != null && userData != null) {
                TeamSumUpProperty tupd = null;
                if (m_TeamSumUpPropertyList.TryGetValue("hp", out tupd)) {
                    tupd.origin += level.hp;
                    tupd.extra += UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.HP, userData.add_hp);

                    // OTB buff
                    if (UserData.Instance.OTB.ContainBuff(OTBBuffType.HP)) {
                        // otb is assigned, not added, from the running totals, so after the loop
                        // it equals the buff rate times the whole team's sum.
                        tupd.otb = (tupd.origin + tupd.extra) * UserData.Instance.OTB.BuffTypeList[OTBBuffType.HP];
                    }
                }
                // Heal is summed under the colour key at index attribute.HEAL. The display code
                // leaves that entry out of attack and shows it as heal.
                if (m_TeamSumUpPropertyList.TryGetValue(UnitType[(int)ReferenceData.UnitsData.attribute.HEAL], out tupd)) {
                    tupd.origin += level.heal;
                    tupd.extra += UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.HEAL, userData.add_heal);

                    // OTB buff
                    if (UserData.Instance.OTB.ContainBuff(OTBBuffType.HEAL)) {
                        tupd.otb = (tupd.origin + tupd.extra )* UserData.Instance.OTB.BuffTypeList[OTBBuffType.HEAL];
                    }
                }
                // Attack goes to the key of the unit's primary colour.
                if (m_TeamSumUpPropertyList.TryGetValue(UnitType[temp_unit.unit_attribute[0]], out tupd)) {
                    tupd.origin += level.max_atk;
                    tupd.extra += UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.ATK, userData.add_atk);

                    // OTB buff
                    if (UserData.Instance.OTB.ContainBuff(OTBBuffType.ATK)) {
                        tupd.otb = (tupd.origin + tupd.extra) * UserData.Instance.OTB.BuffTypeList[OTBBuffType.ATK];
                    }
                }
                if (temp_unit.unit_attribute.Count > 1) {
                    ConfigContent config_add = (ConfigContent)ContentManager.instance.findContent(ContentType.Config);
                    if (m_TeamSumUpPropertyList.TryGetValue(UnitType[temp_unit.unit_attribute[1]], out tupd)) {
                        float origin_plus = 0;
                        if (temp_unit.unit_attribute[1] == temp_unit.unit_attribute[0]) {
                            // Dual-colour units add a share of their attack to the second colour,
                            // with the share read from config by whether both colours match.
                            origin_plus = config_add.getArgumentWithFloat("dual_color_same");
                        }
                        else {
                            origin_plus = config_add.getArgumentWithFloat("dual_color_different");
                        }
                        // The bonus is floor(share × (max_atk + atk add-on)): share 0.1 with 500 +
                        // 30 adds 53 to the second colour's origin.
                        origin_plus = Mathf.Floor(origin_plus * (level.max_atk + UnitAttributeFactor.MultFactor(UnitAttributeFactor.AttributeType.ATK, userData.add_atk)));
                        tupd.origin += origin_plus;

                        // OTB buff
                        if (UserData.Instance.OTB.ContainBuff(OTBBuffType.ATK)) {
                            tupd.otb = (tupd.origin + tupd.extra) * UserData.Instance.OTB.BuffTypeList[OTBBuffType.ATK];
                        }
                    }
                }
            }
        }

        // show every item's sum value
        UIObject uiDetailList = this.GetObjectByName("team_detail");
        if (uiDetailList != null) {
            TeamSumUpProperty tsupd = null;
            TeamSumUpProperty copyTsupd = new TeamSumUpProperty();
            // Shows each colour total, and folds every colour except the heal entry into one
            // attack sum, truncating origin and otb to int before adding.
            for (int i = 1; i < UnitType.Length; ++i) {
                if (!m_TeamSumUpPropertyList.TryGetValue(UnitType[i], out tsupd)) {
                    tsupd = null;
                }
                this.ShowTeamProperty(uiDetailList, UnitType[i], tsupd);
                // copy for atk item, transfrom value, from new TeamSumUpProperty
                if (i != (int)ReferenceData.UnitsData.attribute.HEAL && tsupd != null) {
                    copyTsupd.origin += (int)tsupd.origin;
                    copyTsupd.extra += tsupd.extra;
                    copyTsupd.otb += (int)tsupd.otb;
                }
            }
            if (!m_TeamSumUpPropertyList.TryGetValue("hp", out tsupd)) {
                tsupd = null;
            }
            // "hp", the combined "atk" and "heal" are drawn last; entries not found show "0".
            this.ShowTeamProperty(uiDetailList, "hp", tsupd);

            this.ShowTeamProperty(uiDetailList, "atk", copyTsupd);

            if (!m_TeamSumUpPropertyList.TryGetValue(UnitType[(int)ReferenceData.UnitsData.attribute.HEAL], out tsupd)) {
                tsupd = null;
            }
            this.ShowTeamProperty(uiDetailList, "heal", tsupd);
        }
	}
	/// <summary>
	/// Writes (int)origin + extra + (int)otb, e.g. 1234.7, 50 and 128.4 give 1412. The text turns
	/// green when a buff applies, white otherwise or for a missing total.
	/// </summary>
	private void ShowTeamProperty(UIObject uiTeamDetail, string key, TeamSumUpProperty property) {
		if (uiTeamDetail != null) {
			if (!string.IsNullOrEmpty(key)) {
                UIObject ui_sum_list = uiTeamDetail.GetObjectByName(key);
				if (ui_sum_list != null) {
					UIText ui_origin = ui_sum_list.GetObjectByName("origin") as UIText;
                    if (ui_origin != null) {
                        if (property != null) {
                            string sumAtkStr = ((int)property.origin + property.extra + (int)property.otb).ToString();
                            ui_origin.Text = sumAtkStr;
                            // adjust changeable text color
                            if (property.otb != 0) {
                                ui_origin.TextColor = Color.green;
                            } else {
                                ui_origin.TextColor = Color.white;
                            }
                        } else {
                            ui_origin.Text = "0";
                            ui_origin.TextColor = Color.white;
                        }
                    } 
				}
			}
		}
	}

	/// <summary>
	/// Sets the unit name with selected node.
	/// </summary>
	private void setUnitButtonFrame()
	{
		// get the correct ID
		int selectedTargetIndex = (int)ExtractButtonID(m_SelectedCharacterButton.Name, "unit");
		
		uint index = 1;
		// Walks slots 1 to teamUnitIds.Length; each slot object is expected to exist.
		for(int i = 0; i < UserData.Instance.data.teamUnitIds.Length; ++i)
		{
			UIObject uiTeamUnit = GetTeamUnitByIndex(index);
			UISprite el = uiTeamUnit.GetObjectByName("img_portrait_eff") as UISprite;
			if (el != null) {
				if (index == selectedTargetIndex) {
					el.isVisible = true;
				}
				else {
					el.isVisible = false;
				}
			}
            index++;
		}
	}
	
	/// <summary>
	/// go through node, make them null
	/// </summary>
	private void disableAllSelectedGreenFrame()
	{
		// get the correct ID
		uint index = 1;

		// Hides the highlight frame on every slot from 1 to teamUnitIds.Length.
		for(int i = 0; i < UserData.Instance.data.teamUnitIds.Length; ++i)
		{
			UIObject uiTeamUnit = GetTeamUnitByIndex(index);
			UISprite el = uiTeamUnit.GetObjectByName("img_portrait_eff") as UISprite;
            if (el != null) {
                el.isVisible = false;
            }
			index++;
		}
	}
	
	/// <summary>
	/// show left screen.(expand the select tab)
	/// </summary>
	/// <param name="receiver"></param>
	[UIMethod("OnPreviousTab")]
	public void OnPreviousTab(UIObject receiver) {
		// Moves the tab strip back one step, then refreshes the arrow buttons.
		tab.Previous();
		UpdateTabStatus();
	}
	
	/// <summary>
	/// show right screen.
	/// </summary>
	/// <param name="receiver"></param>
	[UIMethod("OnNextTab")]
	public void OnNextTab(UIObject receiver) {
		// Moves the tab strip forward one step, then refreshes the arrow buttons.
		tab.Next();
		UpdateTabStatus();
	}
	
	/// <summary>
	/// Updates the tab status.
	/// </summary>
	private void UpdateTabStatus(bool invalidateTab = false) {
		// Redraws the tab strip only when asked to; Start passes false.
		if (invalidateTab) {
			if (tab != null) {
				tab.Invalidate();
			}
		}

		UIObject prevButton = GetObjectByName("previous_tab");
		if (prevButton != null) {
			// In special-team mode the arrows stay hidden, as Initial set them; otherwise each
			// arrow shows only while the strip can still move that way.
			if (m_IsEnteringIntoTheGameWhenConfirm == false)
				prevButton.MakeVisible(!tab.ReachedFront);
		}

		UIObject nextButton = GetObjectByName("next_tab");
		if (nextButton != null) {
			if (m_IsEnteringIntoTheGameWhenConfirm == false)
				nextButton.MakeVisible(!tab.ReachedEnd);
		}
	}
}
