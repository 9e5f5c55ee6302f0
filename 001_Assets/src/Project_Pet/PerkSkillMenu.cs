/*
 * Shows the perk menu: a tabbed list where each tab is one perk kind and each row is one skill
 * group of that kind, drawn as locked or unlocked. InitialUI runs once from Start in a fixed
 * order: focus the tab, count the player's stars, install the list callbacks, build ui_perk_data
 * from the perk config plus saved choices, fill the list for the current tab, then mark tabs that
 * have new perks. The static tab_type and ScrollValue outlive each instance, so a reopened menu
 * comes back on the last tab and scroll position. Tapping a row opens PerkSelectMenu with
 * ui_perk_data, while the back and summary handlers switch to other views.
 */
using UnityEngine;
using System;

using GalriVo.UIFramework;
using GalriVo.Text;
using GalriVo.Utility;
using GalriVo.Utility.Animation;
using GalriVo.Utility.Text;
using GalriVo.Utility.Tools;
using GalriVo.UITutorial;

using Holoville.HOTween;
using Holoville.HOTween.Plugins;

/// <summary>
/// Class of show skill perk in Game.
/// </summary>
public class PerkSkillMenu : ContentView
{
    
    //==============================
    // [ Member data area ]
    //==============================
    private int                  star_number = 0;                    //collect star number
    /// <summary>
    /// Filled by SetUpPerkData with one TypeData per configured perk kind. ShowTabNew and
    /// ResetListViewItem read it, list items hold its SkillGroup objects, and
    /// ChangeViewToPerkSelect hands the whole object to PerkSelectMenu.
    /// </summary>
    private PerkData             ui_perk_data = new PerkData();      //perk data in UI
    
    /// <summary>
    /// These strings are localized once per instance, when the field initializers run at
    /// construction.
    /// </summary>
    private readonly string      STR_UNLOCKED = Localization.GetString("id_perk_unlocked");      //unlock.
    private readonly string      STR_LOCKED = Localization.GetString("id_perk_lock");           //lock.
    private readonly string      STR_LOCKED_DESC = Localization.GetString("id_perk_locked_desc"); //locked.
    private readonly string      STR_COST_STAR = Localization.GetString("id_perk_cost_star");   //cost star
    
    private UITab                tab = null;             //select tab which perk you collect
    /// <summary>
    /// Static, so the chosen kind survives leaving and reopening the menu. InitialUI focuses its
    /// tab, and ResetListViewItem and the draw callback look up their data by it.
    /// </summary>
    private static PerkData.PerkKind tab_type = PerkData.PerkKind.PERK_1;
    private UIListView           list_view = null;       //listview
    /// <summary>
    /// Static scroll ratio. The scroll callback writes it and a tab change resets it to 0.
    /// ResetListViewItem scrolls back to it after refilling the list.
    /// </summary>
    private static float  ScrollValue = 0;
    
    private TickerLineAnimation  ticker_ani;            //title ticker animation
    
    /// <summary>
    /// Set by OnTouchCancelled and consumed by the next ChangeViewToPerkSelect, which then does
    /// nothing else.
    /// </summary>
    private bool                m_IsClickCancelled;     //check cliked cancelled
    
    //==============================
    // [ Implement Function ]
    //==============================
    public PerkSkillMenu(MainFrameScene parent) : base(parent) 
    {
        // Binds this instance to the "PerkSkillMenu" name so that UI events can reach its
        // UIMethod-tagged handlers.
        UIEventBinder.Register("PerkSkillMenu", this);
    }
    
    public override bool Start()
    {
        // If the layout fails to load, Start returns false before base.Start and before any of the
        // UI setup below runs.
        if (!LoadFromFile("UI/UIPerk/PerkSkillLayout", false)) return false;
        base.Start();
         
        //── Register receiver ────────────────────
        UIBackButtonManager.Register(OnBack);
        InitialUI();
        
        return true;
    }
    
    public override void UIModifyByResolution(SceneManager.ScreenType now_resolution)
    {
        // Only the TYPE_0_56 screen type is adjusted. The title moves to x 320 at the Top-aligned
        // position with offset -25, and the back bar moves to the Bottom-aligned position with
        // offset 10. Other types keep the layout positions.
        if (now_resolution == SceneManager.ScreenType.TYPE_0_56) 
        {
            float bottom_pos_vert = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10);
            float top_pos_vert = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -25);
            
            GetObjectByPath("menu_title").SetPosition(320, top_pos_vert);
            GetObjectByPath("back_bar").SetPosition(0, bottom_pos_vert);
        }
    }
    
    //==============================
    // [ Member function area ]
    //==============================
    private void InitialUI()
    {
        // Each tab state gets two attribute sets, one for the background sprite and one for the
        // label. The custom S-Perk sets carry 3, the tab index that perk kind 0 maps to below.
        tab = GetObjectByPath("menu_option") as UITab;
        
        //default tab
        tab.DefaultButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_off_bg", new Color(1, 1, 1), string.Empty, -1));
        tab.DefaultButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", string.Empty, new Color(1, 1, 1, 1), "FontNicotine40", -1));
        
        //effect tab
        tab.EffectButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_on_bg", new Color(1, 1, 1), string.Empty, -1));
        tab.EffectButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", string.Empty, new Color(1, 1, 1, 1), "FontNicotine40", -1));
        
        //special tab
        tab.CustomDefaultButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_off_bg", new Color(1, 1, 1), string.Empty, 3));
        tab.CustomDefaultButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", "<color:EB31FF>S</color><color:FFFFFF>-Perk</color>", new Color(1, 1, 1, 1), "FontNicotine40", 3));
        
        //special focus tab
        tab.CustomEffectButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_on_bg", new Color(1, 1, 1), string.Empty, 3));
        tab.CustomEffectButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", "<color:EB31FF>S</color><color:FFFFFF>-Perk</color>", new Color(1, 1, 1, 1), "FontNicotine40", 3));
        
        // Maps perk kind to tab index by shifting one left with wrap-around: kind 1 goes to 0, 2
        // to 1, 3 to 2, and kind 0 gives -1 % 4 = -1, then +4 = 3. The C# remainder keeps the sign
        // of the dividend, which is why the negative case is corrected.
        int setIndex = ((int)tab_type - 1) % 4;
        if (setIndex < 0) setIndex += 4;
        
        // If the saved tab can't take focus, the first tab is forced only while the perk tutorial
        // is unfinished. Otherwise focus stays as FocusOn left it.
        if (!tab.FocusOn(setIndex))
        {
            if (UserData.Instance.data.PassPerkTutorial == false)
            {
                tab.FocusOn(0);
            }
        }
        
        list_view = GetObjectByPath("listview_frame") as UIListView;
        // The ticker animates the title within the width of the parent's collect-info bound.
        // Update advances it and End destroys it.
        ticker_ani = new TickerLineAnimation(GetObjectByName("menu_title"), this, GetType().Name, m_Parent.UICollectInfo.Bound.width);
        
        // Stars must be counted before SetUpPerkData, whose unlock checks compare against
        // star_number, and before any row is drawn, because locked rows show group_star minus
        // star_number.
        CalculateStarNumber();
        UIText total_star_text = list_view.GetObjectByPath("total_field.total_number") as UIText;
        total_star_text.Text = star_number.ToString(); 
        
        // Callbacks are installed before items are added, so the first fill is drawn by them.
        // ShowTabNew runs last because it reads the kind lock state built by SetUpPerkData.
        InitialListView();
        SetUpPerkData();
        ResetListViewItem();
        
        ShowTabNew();
    }
    
    
    private void ShowTabNew()
    {
        // Only kinds 1 to 3 get a new marker, since kind 0, the special tab, is skipped. Kind i
        // sits at tab index i - 1, and the wrap-around never triggers for i of 1 or more. The
        // marker shows when the register has something new for that kind and the kind is not
        // season-locked.
        for (int i = 0; i < 4; ++i)//four type
        {
            if (i == 0) continue;//特殊技能
            
            int index = (i - 1) % 4;
            if (index < 0) index += 4;
            
            UIButton tab_button = tab.GetTabObject(index) as UIButton;
            
            if(UserData.Instance.data.newPerkRegister.CheckPerkHaveNew(i) && ui_perk_data.GetPerkTypeByID(i).IsLock == false)
            {
                //show new icon
                tab_button.GetObjectByName("new").MakeVisible(true);
            }
            else
            {
                //hide new icon
                tab_button.GetObjectByName("new").MakeVisible(false);
            }
        }
    }
    
    private void InitialListView()
    {
        if (list_view == null)
        {
            return;
        }        
          
        //設置此物件繪製時，相關刷新機制
        list_view.SetOnDrawEachItem (
        (UIObject obj) => {
            // Runs each time the list draws a row. The row's item object is the SkillGroup added
            // by ResetListViewItem, and the skill shown is the one at LookIndex, which
            // SetUpPerkData points at the saved choice.
            obj.MakeVisible(true);
            
            UIListItemData item_data = obj.CustomData as UIListItemData;
            
            PerkData.SkillGroup skill_group = item_data.ItemObject as PerkData.SkillGroup;
            PerkData.SkillData skill_data = skill_group.SkillContainer[skill_group.LookIndex];
            
            try
            {
                // Config lookups go from the kind (tab_type) to the group to the skill. Any
                // exception in this block is caught below and logged, which leaves the row as far
                // as it was set.
                PerkConfigContent content = ContentManager.instance.findContent(ContentType.PerkConfig) as PerkConfigContent;
                PerkConfigContent.PerkData perk = content.getPerkByID((uint) tab_type);
                PerkConfigContent.GroupData group = perk.getGroupByID((uint) skill_group.GroupID);
                PerkConfigContent.SkillData skill = group.getSkillByID((uint) skill_data.SkillID);
                
                //asign the element
                UIText group_name = obj.GetObjectByPath("group_name") as UIText; //組別
                UIText status = obj.GetObjectByPath("state") as UIText;      //狀態
                UIText desc = obj.GetObjectByPath("perk_button.desc") as UIText;    //描述
                
                UISprite default_bg = obj.GetObjectByPath("perk_button.bg") as UISprite;    //背景
                UISprite select_bg = obj.GetObjectByPath("perk_button.select") as UISprite; //選取時
                UISprite icon_sprite = obj.GetObjectByPath("perk_button.icon") as UISprite; //技能icon
                
                UIObject cost_condition = obj.GetObjectByPath("cost_info");            //get the cost condition
                
                
                //設置組別名
                group_name.Text = group.group_name;

                // Locked groups show lock art, the locked description and the cost panel instead
                // of the skill.
                if (skill_group.IsLock == true)
                {
                    //組別未開放
                    group_name.TextColor = Color.red;
                    status.TextColor = Color.red;
                    
                    //狀態更新
                    status.Text = STR_LOCKED;
                    
                    //背景設為鎖方式
                    default_bg.ImageSource = "level_bg_played";
                    
                    //隱藏選取時已打開的標誌
                    select_bg.MakeVisible(false);
                    
                    //上一層的icon用鎖代替
                    icon_sprite.ImageSource = "icon_lock";
                    
                    //下方敘述只顯示鎖住
                    desc.Text = STR_LOCKED_DESC;
                    
                    //有鎖住時的內容，會顯示出，如何鎖住。
                    cost_condition.MakeVisible(true);
                    
                    UIText cost_desc = cost_condition.GetObjectByPath("desc") as UIText;
                    UISprite cost_star = cost_condition.GetObjectByPath("star") as UISprite;
                    
                    cost_desc.Text = STR_COST_STAR;
                    
                    // Star-gated groups show how many stars are still missing: group_star 30 with
                    // star_number 12 shows 18. Such a group is locked only while star_number is
                    // below group_star, so the count is at least 1. The extra blank line in desc
                    // leaves room for the cost line, and the star sprite sits 5 units right of the
                    // cost text's measured width. Groups with group_star 0 open only through a
                    // saved choice, so they show no cost.
                    if (group.group_star > 0)
                    {
                        desc.Text = desc.Text + Environment.NewLine + " ";
                        cost_star.MakeVisible(true);
                        cost_desc.Text = "<color:FFFF35>" + STR_COST_STAR + "</color><space/><color:FF0000>"
                                        + (group.group_star - star_number) + "</color>";
                        
                        cost_star.SetPosition(cost_desc.Bound.width + 5, 0);
                    }
                    else//SP技能要隱藏星星及消耗描述
                    {
                        cost_star.MakeVisible(false);
                        cost_desc.Text = string.Empty;
                    }
                
                }
                else
                {
                    //組別已開放
                    group_name.TextColor = Color.green;
                    // Unlocked rows use green text, load the chosen skill's icon, wrap its
                    // description with WordWrap at width 33, and hide the cost panel.
                    status.TextColor = Color.green;
                    
                    //狀態更新
                    status.Text = STR_UNLOCKED;
                    
                    //背景設為打開方式
                    default_bg.ImageSource = "level_bg_unlock";
                    
                    //選取後該技能已打開
                    select_bg.MakeVisible(true);
                    
                    //更新icon
                    ResourceManager.HelperLoadTexture(icon_sprite, skill.getImageName());
                    
                    //說明更新
                    desc.Text = WordWrap.Wrap(skill.skill_description, 33);
                    
                    //隱藏花費條件
                    cost_condition.MakeVisible(false);
                }
                
                //畫面最後，針對是否顯示new圖示
                if(UserData.Instance.data.newPerkRegister.SearchHaveNewByID((int)tab_type, skill_group.GroupID))
                {
                    //show new icon
                    obj.GetObjectByPath("perk_button.new").MakeVisible(true);
                }
                else
                {
                    //hide new icon
                    obj.GetObjectByPath("perk_button.new").MakeVisible(false);
                }
            }
            catch(Exception e)
            {
                // The exception is logged as a warning and the callback returns normally, so
                // drawing of the other rows goes on.
                DebugUtils.LogWarningException(e);
            }
            
            return;
        }
        );
        
        //設置此物件回復時，相關刷新機制
        list_view.SetOnRestoreEachItem (
        (UIObject obj) => {
            // Restored rows are hidden, and the draw callback makes them visible again when it
            // redraws them.
            obj.MakeVisible(false);
            return;
        }
        );
        
        //設置拉動時相關刷新機制
        UIObject scroll = list_view.GetObjectByName("scroll");
        if (scroll != null)
        {
            Vector2 vect = scroll.GetPosition();
            Vector2 defaultPosition = new Vector2(vect.x, vect.y);
            float offset = 60;
            
            list_view.SetOnUpdateScroll(delegate(float ratio)
            {
                // Saved statically so that a later instance can return to this position through
                // ResetListViewItem.
                ScrollValue = ratio;
            
                scroll.SetAlpha(1.0f);
                // The indicator's y runs linearly from its layout y at ratio 0 to the offset 60 at
                // ratio 1. With a layout y of 400, ratio 0.5 gives 0.5 × 340 + 60 = 230.
                scroll.SetPosition(defaultPosition.x, (1- ratio) * (defaultPosition.y - offset) + offset);
            });
            
            list_view.SetSlideMomentumTerminate(delegate(float obj) {
                // When a slide's momentum ends, the indicator fades to zero alpha with a 0.1
                // tween. The next scroll update sets it back to full alpha.
                GoKitTween.Factory.CreateGoTo(scroll, 0.1f, GoKitTween.Configs.Alpha2Zero);
            });
        }
    }
    
    /// <summary>
    /// 計算星星的數量。
    /// </summary>
    private void CalculateStarNumber()
    {
        star_number = UserData.Instance.data.bag_data.CalculateStarNumber(); 
    }
    
    /// <summary>
    /// 設定所有perk技能內容。
    /// </summary>
    private void SetUpPerkData()
    {
        // Builds ui_perk_data: one TypeData per perk, one SkillGroup per group and one SkillData
        // per skill, each with its lock state and the skill to show. It appends to EveryType
        // without clearing it, and InitialUI calls it once per instance.
        PerkConfigContent content = ContentManager.instance.findContent(ContentType.PerkConfig) as PerkConfigContent;
        try
        {
            if (content != null)
            {
                foreach (PerkConfigContent.PerkData perk in content.perk_list)
                {
                    PerkData.TypeData aType = new PerkData.TypeData((int)perk.perk_id);
                    ui_perk_data.EveryType.Add(aType);
                    
                    // A kind tied to a season stays locked until that season is finished. An empty
                    // season name leaves the kind open.
                    string season_name = PerkData.GetSeasonString(aType.TypeID);
                    
                    if (season_name != string.Empty)
                    {
                        if (UserData.Instance.data.levelProgressData.IsFinishedSeason(season_name) == true)
                        {
                            aType.IsLock = false;
                        }
                        else
                        {
                            aType.IsLock = true;
                        }
                    }
                    else
                    {
                        aType.IsLock = false;
                    }
                            
                    if (perk.group_list != null)
                    {
                        foreach (PerkConfigContent.GroupData group in perk.group_list)
                        {
                            // With group_star above 0, the group opens when star_number is at
                            // least group_star, so 30 stars open a 30-star group. Below that, and
                            // always when group_star is 0, the group opens only if ChosePerk
                            // already holds a choice for this kind and group.
                            PerkData.SkillGroup skillGroup = new PerkData.SkillGroup((int)group.group_id);
                            aType.GroupContainer.Add(skillGroup);
                            
                            //需要星星解鎖
                            if (group.group_star > 0)
                            {
                                //star足夠
                                if (star_number >= group.group_star)
                                {
                                    skillGroup.IsLock = false;
                                }
                                else
                                {//如果該perk，已選擇同樣技能組別中的某項，就直接解鎖並顯示。
                                    ChosePerkList chosePerk = UserData.Instance.data.ChosePerk;
                                    if (chosePerk.HaveSameInCrystalGroup(aType.TypeID, skillGroup.GroupID))
                                    {
                                        skillGroup.IsLock = false;
                                    }
                                    else//未選擇過
                                    {
                                        skillGroup.IsLock = true;
                                    }
                                }
                            }
                            else
                            {//免解鎖但需考量下一項                   Re:應為知道一下技能要解鎖需要選新的某技能。所關連新的技能都應解鎖
                                //如果該表已有訊息，他該選項應開放。
                                //如果沒有則加入一個，並鎖住。
                                ChosePerkList chosePerk = UserData.Instance.data.ChosePerk;
                                if (chosePerk.HaveSameInCrystalGroup(aType.TypeID, skillGroup.GroupID))
                                {
                                    skillGroup.IsLock = false;
                                }
                                else//未選擇過
                                {
                                    skillGroup.IsLock = true;
                                }
                            }
                            
                            //有技能
                            if (group.skill_list != null)
                            {
                                foreach (PerkConfigContent.SkillData skill in group.skill_list)
                                {
                                    PerkData.SkillData skillData = new PerkData.SkillData((int)skill.skill_id);
                                    skillGroup.SkillContainer.Add(skillData);
                                    ChosePerkList chosePerk = UserData.Instance.data.ChosePerk;
                                    // When the saved choice names this skill, LookIndex points the
                                    // row at it.
                                    if (chosePerk.SearchFoundListData(aType.TypeID, skillGroup.GroupID, skillData.SkillID))
                                    {
                                        /*讓更新技能，找到選擇的技能，並更新項目。*/
                                        skillGroup.LookIndex = skillGroup.SkillContainer.IndexOf(skillData);
                                        
                                        PerkTutorial tutorial = m_Parent.MainFrameView.GetObjectByPath("ui_tutorial.main_frame") as PerkTutorial;
                                        
                                        // During the unfinished tutorial, kind 1 group 0 is forced
                                        // back to its first skill unless the tutorial's
                                        // notSelectPerk is set. This override only happens for a
                                        // group that has a saved choice.
                                        if(UserData.Instance.data.PassPerkTutorial == false && tutorial != null &&
                                           aType.TypeID == 1 && skillGroup.GroupID == 0 && tutorial.notSelectPerk == false)
                                        {
                                            skillGroup.LookIndex = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch(Exception e)
        {
            // If an exception occurs here, ui_perk_data keeps only the kinds, groups and skills
            // added before it.
            DebugUtils.LogWarningException(e);
        }
    }
    
    /// <summary>
    /// 更新各頁籤內容。
    /// </summary>
    private void ResetListViewItem()
    {
        // A season-locked kind gets the mask with the unlock message naming its season, and
        // sliding is switched off. Otherwise sliding is on and the mask is hidden.
        UIObject lock_mask = GetObjectByPath("listview_frame.mask");
        UIText lock_text = lock_mask.GetObjectByName("text") as UIText;
        
        if(ui_perk_data.GetPerkTypeByID((int)tab_type).IsLock)
        {
            list_view.IsActiveSlide = false;
            
            lock_mask.MakeVisible(true);
            lock_text.Text = string.Format(Localization.GetString("id_perk_unlock_perk"),                                                         
                                                UserData.Instance.data.levelProgressData.ReNameSaesonName(PerkData.GetSeasonString((int)tab_type)));
        }
        else
        {
            list_view.IsActiveSlide = true;
            lock_mask.MakeVisible(false);
        }
        
        if (list_view != null) 
        {
            list_view.RemoveAllItemData();
            
            //set the datail list item data.
            PerkData.TypeData getTypeData = ui_perk_data.GetPerkTypeByID((int)tab_type);
            // When no TypeData exists for tab_type, the list stays empty and the kind is logged.
            if(getTypeData !=null)
            {
              foreach (PerkData.SkillGroup skillGroup in getTypeData.GroupContainer)
              {
                  UIListItemData aItem = list_view.CreateNewItemData();
                  aItem.ItemObject = skillGroup;
              }
            }
            else
            {
                DebugUtils.Log("ResetListViewItem : null in " + tab_type.ToString());
            }
            
            // ScrollValue is 0 right after a tab switch, and it is the last saved ratio when the
            // menu is reopened.
            list_view.ShowItemAtScrollRate(PerkSkillMenu.ScrollValue);
        }
    }
    
    public override void End()
    {
        // Releases the ticker and the back-button receiver before base.End. The unregister pairs
        // with the registration in Start.
        ticker_ani.Destroy();
        
        UIBackButtonManager.UnRegister(OnBack);
        base.End();
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }
    
    public override void Update()
    {
        // Each frame advances the title ticker and sets list sliding from the tutorial flag alone:
        // sliding is off until the perk tutorial is passed.
        ticker_ani.Play();
        
        if (UserData.Instance.data.PassPerkTutorial == false)
        {
            list_view.IsActiveSlide = false;
        }
        else
        {
            list_view.IsActiveSlide = true;
        }
    }
    
    //==============================
    // [ Event handler area ]
    //==============================
    
    /// <summary>
    /// 這是一個特殊訊息。他讓切年換後不會到下一個畫面。
    /// </summary>
    /// <param name="receiver"></param>
    [UIMethod("OnTouchCancelled")]
    public void OnTouchCancelled(UIObject receiver)
    {
        // The next ChangeViewToPerkSelect call only clears this flag, so a cancelled touch does
        // not open the selection view.
        m_IsClickCancelled = true;
    }
    
    [UIMethod("ChangeViewToChoseTab")]
    public void ChangeViewToChoseTab(UIObject receiver)
    {
        // The receiver's name must equal a PerkKind name for a value from 0 to 3. Otherwise
        // chose_type stays NONE and the tab is left unchanged.
        PerkData.PerkKind chose_type = PerkData.PerkKind.NONE;
        
        for (int i = 0; i < 4; ++i)
        {
            if (receiver.Name == ((PerkData.PerkKind) i).ToString())
            {
                chose_type = (PerkData.PerkKind)i;
            }
        }
        
        // Uses the same kind-to-index mapping as InitialUI, where kind 0 goes to tab 3.
        int setIndex = ((int)chose_type - 1) % 4;
        if (setIndex < 0) setIndex += 4;
        
        // The switch happens only when the tab accepts focus, and the new tab starts at scroll
        // ratio 0.
        if (chose_type != PerkData.PerkKind.NONE && tab.FocusOn(setIndex))
        {
            tab_type = chose_type;
            PerkSkillMenu.ScrollValue = 0;
            ResetListViewItem();
        }
        
        PerkTutorial tutorial = m_Parent.MainFrameView.GetObjectByPath("ui_tutorial.main_frame") as PerkTutorial;
                                        
        // This checks the current tab_type, so the tutorial step fires whenever kind 0 is showing,
        // even when the tap did not change tabs.
        if (UserData.Instance.data.PassPerkTutorial == false && tutorial != null &&
            tab_type == (PerkData.PerkKind)0)
        {
           tutorial.ClickSpecialPerk();
        }
    }
    
    [UIMethod("ChangeViewToPerkSelect")]
    public void ChangeViewToPerkSelect(UIObject receiver)
    {
        //「取消」事件結束點
        if (m_IsClickCancelled)
        {
            // Consumes the cancel flag set by OnTouchCancelled and ignores this tap.
            m_IsClickCancelled = false;
            return;
        }

        // The tapped button's parent is the list row, whose CustomData carries the SkillGroup.
        UIObject item_object = receiver.Parent as UIObject;
        
        if (m_Parent.GetContentViewType() != typeof(PerkSelectMenu) && item_object != null)
        {
            UIListItemData item_data = item_object.CustomData as UIListItemData;
            PerkData.SkillGroup skillGroup = item_data.ItemObject as PerkData.SkillGroup;
            // Skill ID 0 is the value that PerkSummaryMenu treats as no chosen skill.
            ChosePerkList.SavePerkData save_data = new ChosePerkList.SavePerkData((int)tab_type, skillGroup.GroupID, 0);
            
            RegisterShowPerkNew.RegiserData tmp = UserData.Instance.data.newPerkRegister.SearchByID((int)tab_type, skillGroup.GroupID);
            
            if(tmp != null)
            {
                // Only an IsNew value of 1 is changed. It becomes 2 and the user data is saved at
                // once, so the change persists.
                if(tmp.IsNew == 1)
                {
                    tmp.IsNew = 2;
                    UserData.Instance.Save(false);
                }
            }
            
            // The new view gets ui_perk_data itself as well as the save data holding the kind and
            // group.
            m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
            MainFrameSceneSwitchToView(new PerkSelectMenu(save_data, ui_perk_data, m_Parent));
            m_Parent.HideSlidingMenu();
            m_Parent.EnableSlidingMenu(true);
        }
    }
    
    [UIMethod("ChangeViewToSummary")]
    public void ChangeViewToSummary(UIObject receiver)
    {
        // Passes this view's type, so PerkSummaryMenu's back handler can rebuild a PerkSkillMenu.
        if (m_Parent.GetContentViewType() != typeof(PerkSummaryMenu))
        {
            m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
            MainFrameSceneSwitchToView(new PerkSummaryMenu(m_Parent, this.GetType()));
            m_Parent.HideSlidingMenu();
            m_Parent.EnableSlidingMenu(true);
        }
    }
    
    [UIMethod("OnBack")]
    public void OnBack(UIObject receiver)
    {
        // Back is ignored while the tutorial is unfinished. If the sliding menu is open, the first
        // back only closes it, and the next back goes to TeamEnterSelectManu.
        if (m_Parent != null && m_Parent.GetContentViewType() != typeof(TeamSelectionMenu))
        {
            if (UserData.Instance.data.PassPerkTutorial == false)
                return;
            
            if (UserData.Instance.isSlidingMenuHidden == false)
            {
                m_Parent.HideSlidingMenu();
                return;
            }
            
            m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
            MainFrameSceneSwitchToView(new TeamEnterSelectManu(m_Parent));
            m_Parent.HideSlidingMenu();
            m_Parent.EnableSlidingMenu(true);
        }
    }
}
