/*
 * Lists the player's saved perk choices, grouped by perk kind, and goes back to the view type it
 * was opened from. ResetListViewItem turns ChosePerkList entries into DetailData rows: a title per
 * kind, one description per chosen skill, and a blank spacer between kinds. The draw callback
 * renders each row according to its DetailData type. OnBack rebuilds the stored return view
 * through Activator.
 */
using UnityEngine;
using System;

using GalriVo.UIFramework;
using GalriVo.Utility;
using GalriVo.Utility.Text;
using GalriVo.Utility.Tools;

using Holoville.HOTween;
using Holoville.HOTween.Plugins;

/// <summary>
/// show what you get perk skill so far.
/// </summary>
public class PerkSummaryMenu : ContentView
{
    
    //==============================
    // [ Member data area ]
    //==============================
    private UIListView    list_view = null;
  
    /// <summary>
    /// 紀錄返回的對象。
    /// </summary>
    private Type          return_view;
    
    //==============================
    // [ Implement Function ]
    //==============================
    public PerkSummaryMenu(MainFrameScene parent, Type view) : base(parent) 
    {
        // OnBack instantiates return_view with the parent scene as its only constructor argument.
        // It must therefore be a ContentView type with such a constructor, as PerkSkillMenu is.
        return_view = view;
        UIEventBinder.Register("PerkSummaryMenu", this);
    }
    
    public override bool Start()
    {
        if (!LoadFromFile("UI/UIPerk/PerkSummaryDetail", false)) return false;
        base.Start();
        
        InitialUI();
         
        //── Register receiver ────────────────────
        UIBackButtonManager.Register(OnBack);
        
        return true;
    }
    
    public override void UIModifyByResolution(SceneManager.ScreenType now_resolution)
    {
        // Same TYPE_0_56 repositioning of the title and back bar as in PerkSkillMenu.
        if (now_resolution == SceneManager.ScreenType.TYPE_0_56) 
        {
            float bottom_pos_vert = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10);
            float top_pos_vert = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -25);
            
            GetObjectByPath("menu_title").SetPosition(320, top_pos_vert);
            GetObjectByPath("back_bar").SetPosition(0, bottom_pos_vert);
        }
    }
    
    public override void End()
    {
        UIBackButtonManager.UnRegister(OnBack);
        base.End();
    }
    
    //==============================
    // [ Member function area ]
    //==============================
    
    private void InitialUI()
    {
        list_view = GetObjectByPath("listview_frame") as UIListView;
        
        InitialListView();
        // Callbacks are installed before the items are added, so the first page is drawn through
        // them.
        ResetListViewItem();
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
            obj.MakeVisible(true);

            UIListItemData item_data = obj.CustomData as UIListItemData;
            DetailData data = item_data.ItemObject as DetailData;
            
            UIObject skill = obj.GetObjectByPath("skill_desc");
            UIObject line = obj.GetObjectByPath("divide");
            
            // Both parts are reset to visible on every draw, and then each row type hides what it
            // doesn't use. Descriptions hide the divider, titles hide the skill block, and spacers
            // hide both, leaving a blank row.
            skill.MakeVisible(true);
            line.MakeVisible(true);
            switch (data.Type)
            {
                case DetailData.DetailDataType.Description :
                    
                    line.MakeVisible(false);
                    
                    UIText skill_desc = skill.GetObjectByName("skill_text") as UIText;
                    //modify the decription layout.
                    skill_desc.Text = WordWrap.Wrap(data.SkillDescription , 32);
                    
                    UISprite skill_img = skill.GetObjectByName("skill_img") as UISprite;
                    
                    ResourceManager.HelperLoadTexture(skill_img, data.Skillimage);
                    
                    break;
                
                case DetailData.DetailDataType.Tittle:
                    
                    skill.MakeVisible(false);
                    
                    // Title rows write the perk kind's name, carried in SkillDescription, into the
                    // divider's "season" label.
                    UIText header = line.GetObjectByName("season") as UIText;
                    header.Text = data.SkillDescription;
                    
                    break;
                
                case DetailData.DetailDataType.SpaceLine:
                    
                    skill.MakeVisible(false);
                    line.MakeVisible(false);
                    
                    break;
            }
             
            return;
        }
        );
        
        //設置此物件回復時，相關刷新機制
        list_view.SetOnRestoreEachItem (
        (UIObject obj) => {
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
            float offset = 2;
            
            list_view.SetOnUpdateScroll(delegate(float ratio)
            {
                scroll.SetAlpha(1.0f);
                // Uses the same indicator formula as PerkSkillMenu but with offset 2, so ratio 1
                // puts the indicator at y 2. This view does not save its ratio.
                scroll.SetPosition(defaultPosition.x, 
                (1- ratio) * (defaultPosition.y - offset) + offset);
            });
            
            list_view.SetSlideMomentumTerminate(delegate(float obj) {
                GoKitTween.Factory.CreateGoTo(scroll, 0.1f, GoKitTween.Configs.Alpha2Zero);
            });
        }
    }
    
    /// <summary>
    /// 更新列表後，然後跳到該更新的頁面。
    /// </summary>
    private void ResetListViewItem()
    {
        if (list_view != null) 
        {
            list_view.RemoveAllItemData();
            
            UIText text = list_view.GetObjectByPath("text") as UIText;
            
            // The hint text shows when nothing has been chosen: either the list is empty, or every
            // entry has SkillID 0. For example, three entries that all have SkillID 0 give a count
            // of 3, which equals the total.
            if (UserData.Instance.data.ChosePerk.ListData.Count == 0)
            {
                text.MakeVisible(true);
            }
            else
            {
                int count = 0;
                
                foreach (ChosePerkList.SavePerkData save_data in UserData.Instance.data.ChosePerk.ListData)
                {
                    if (save_data.SkillID == 0)
                    {
                        count += 1;
                    }
                }
                
                if (count == UserData.Instance.data.ChosePerk.ListData.Count)
                {
                    text.MakeVisible(true);
                }
                else
                {
                    text.MakeVisible(false);
                }
            }
            
            // type_ID starts at -1, so the first listed choice always opens a header. first_time
            // turns on after the first header, so spacers appear only between kinds. Kinds are
            // grouped only where their entries are adjacent in ListData: types 1, 1, 2 give Title,
            // Desc, Desc, Space, Title, Desc, while types 1, 2, 1 give a second title for kind 1.
            int type_ID = -1;
            bool first_time = false;
            
            PerkConfigContent content = ContentManager.instance.findContent(ContentType.PerkConfig) as PerkConfigContent;
            foreach (ChosePerkList.SavePerkData save_data in UserData.Instance.data.ChosePerk.ListData)
            {

                PerkConfigContent.PerkData perk = content.getPerkByID((uint)save_data.TypeID);
                PerkConfigContent.GroupData group = perk.getGroupByID((uint)save_data.GroupID);
                PerkConfigContent.SkillData skill = group.getSkillByID((uint)save_data.SkillID);
                
                // Entries with no chosen skill, or whose skill the config doesn't list, produce no
                // row and don't start a header.
                if (save_data.SkillID == 0 || skill == null)
                {
                    continue;
                }
                
                if (save_data.TypeID != type_ID)
                {
                    //離開重新換行
                    if (first_time == true)
                    {
                        UIListItemData empty_data = list_view.CreateNewItemData();
                        DetailData empty_detail = new DetailData(DetailData.DetailDataType.SpaceLine, string.Empty, string.Empty);
                        empty_data.ItemObject = empty_detail;
                    }
            
                    //return to line header
                    UIListItemData item_type_data = list_view.CreateNewItemData();
                    DetailData type_detail = new DetailData(DetailData.DetailDataType.Tittle, perk.perk_name, string.Empty);
                    item_type_data.ItemObject = type_detail;
                     
                    type_ID = save_data.TypeID;
                    first_time = true;
                }
            
                UIListItemData item_data = list_view.CreateNewItemData();
                DetailData detail = new DetailData(DetailData.DetailDataType.Description, skill.skill_description, skill.getDetailImageName());
                item_data.ItemObject = detail;
            }
            
            //↑為了換行會條件為type「初始值-１不存。但真正為０的類型也沒有，重新啟動list_view,位改動確切高度
            list_view.UpdatePage(0);
        }
    }
    
    //==============================
    // [ Event handler area ]
    //============================
    [UIMethod("OnBack")]
    public void OnBack(UIObject receiver)
    {
        // The return view is created before the sliding-menu check, so when back only closes the
        // sliding menu, that instance is dropped. If the cast yields null, nothing is switched.
        if (m_Parent != null && m_Parent.GetContentViewType() != return_view)
        {
            ContentView back_page = Activator.CreateInstance(return_view, m_Parent) as ContentView;
            
            if (back_page == null)
            {
                return;
            }
            
            if (UserData.Instance.isSlidingMenuHidden == false)
            {
                m_Parent.HideSlidingMenu();
                return;
            }
            
            m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
            MainFrameSceneSwitchToView(back_page);
            m_Parent.HideSlidingMenu();
            m_Parent.EnableSlidingMenu(true);
        }
    }
    

    //one item
    private class DetailData
    {
        /// <summary>
        /// Row kinds: SpaceLine is a blank gap, Tittle is a kind header, and Description is one
        /// chosen skill.
        /// </summary>
        public enum DetailDataType
        {
            SpaceLine,
            Tittle,
            Description
        }
        
        /// <summary>
        /// 資料項目類別
        /// </summary> 
        public DetailDataType Type;
        /// <summary>
        /// 技能敘述
        /// </summary>
        public string SkillDescription;
        /// <summary>
        /// 技能說明圖
        /// </summary>
        public string Skillimage;
        
        
        /// <summary>
        /// For Tittle rows, SkillDescription holds the perk name. The image is an empty string for
        /// every row type except Description.
        /// </summary>
        public DetailData(DetailDataType type , string description , string image)
        {
            Type = type;
            Skillimage = image;
            SkillDescription = description;
        }

        public DetailData()
        {
            // The parameterless form yields a blank spacer row.
            Type = DetailDataType.SpaceLine;
            Skillimage = string.Empty;
            SkillDescription = string.Empty;
        }
    };
}
