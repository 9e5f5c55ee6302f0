/*
 * Runs the perk-screen tutorial as a fixed sequence of dialog steps tracked by buttonStateType.
 * Steps that show the OK button advance through OnOK, a UIMethod that is also registered as the
 * back-button handler. Steps without the button are advanced by the public Click methods, each
 * setting up the step after the one before it, from ClickGroup to ClickSpecialPerk. Highlights are
 * four mask sprites in the main frame's left, right, top and bottom containers, with the sliding
 * menu off while they exist. The last OK saves the pass flag and empties the ui_tutorial
 * container.
 */
using UnityEngine;

using GalriVo.UIFramework;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Text;
using GalriVo.Utility.Tools;
using GalriVo.Text;

namespace GalriVo.UITutorial
{
    public class PerkTutorial : UIFrame
    {        
        /// <summary>
        /// Set true when the special-perk step is shown and never cleared in this class.
        /// </summary>
        public bool notSelectPerk;

        private MainFrameScene m_frame;
        /// <summary>
        /// Gates OnOK: only OnlyShowOKBox sets it, and OnOK and Complete clear it, so OK and back
        /// presses do nothing while a tap-only step is showing.
        /// </summary>
        private bool IsOK;      
        private UIText ui_dilog_text;
        private UIObject ui_dilog_button;
        private UISprite ui_arrow;
        private UIObject ui_mask;
        /// <summary>
        /// Step the next OK press acts on; set in Initial and advanced only in OnOK.
        /// </summary>
        private ButtonState buttonStateType;
        private enum ButtonState {
            Introduction_1,
            Introduction_2,
            Introduction_3,
            Tab,
            TotalStar,
            Perk,
            Detail,
            Summary,
            Complete
        }
        private readonly string TUTORIAL_INTRODUCTION_1 = Localization.GetString("id_perk_tutorial_introuction_1");
        private readonly string TUTORIAL_INTRODUCTION_2 = Localization.GetString("id_perk_tutorial_introuction_2");
        private readonly string TUTORIAL_INTRODUCTION_3 = Localization.GetString("id_perk_tutorial_introuction_3");
        private readonly string TUTORIAL_PERK = Localization.GetString("id_perk_tutorial_perk");
        private readonly string TUTORIAL_STAR = Localization.GetString("id_perk_tutorial_star");
        private readonly string TUTORIAL_GROUP = Localization.GetString("id_perk_tutorial_group");
        private readonly string TUTORIAL_ICON = Localization.GetString("id_perk_tutorial_icon");
        private readonly string TUTORIAL_PERK_CONFIRM = Localization.GetString("id_perk_tutorial_confirm");
        private readonly string TUTORIAL_PERK_SPECIAL = Localization.GetString("id_perk_tutorial_special");
        private readonly string TUTORIAL_CRYSTAL = Localization.GetString("id_perk_tutorial_crystal");
        private readonly string TUTORIAL_DETAIL = Localization.GetString("id_perk_tutorial_detail");
        private readonly string TUTORIAL_SUMMARY = Localization.GetString("id_perk_tutorial_summary");
        /// <summary>
        /// Column width passed to WordWrap.Wrap; the detail step uses 31, and the summary step uses
        /// 43 with its text scaled to 0.8.
        /// </summary>
        private int STRING_WIDTH = 33;
        /// <summary>
        /// Added to the x of every main-frame mask rect built here.
        /// </summary>
        private float SCREEN_OFFSET = 80f;

        public PerkTutorial(MainFrameScene main_frame)
        {
            this.m_frame = main_frame;
            // The instance is registered under its full type name before Start loads the layout.
            UIEventBinder.Register("GalriVo.UITutorial.PerkTutorial", this);
            Start();
        }

        public bool Start()
        {
            // If the layout fails to load, nothing else runs: the dialog, arrow and mask fields
            // stay unset and false is returned.
            if (LoadFromFile ("UI/UITutorial/PerkLayout", false)) {
                x += 240f;
                Initial ();
                return true;
            }

            return false;
        }

        private void Initial()
        {
            // The back button is disabled and bound to OnOK; OnlyShowOKBox turns it back on, so
            // back acts as OK only on steps that show the button.
            UIBackButtonManager.EnableBackButton (false);
            UIBackButtonManager.Register(OnOK);
            ui_dilog_text = GetObjectByPath ("dialog.team_select_box.text") as UIText;
            ui_dilog_button = GetObjectByPath ("dialog.Introduction_1");
            ui_mask = GetObjectByPath ("mask_obj.mask");    
            ui_arrow = GetObjectByPath ("arrow") as UISprite;

            OnlyShowOKBox (WordWrap.Wrap(TUTORIAL_INTRODUCTION_1, STRING_WIDTH));
            buttonStateType = ButtonState.Introduction_1;        
        }

        private void OnlyShowOKBox(string str)
        {
            ui_arrow.MakeVisible (false);
            ui_dilog_button.MakeVisible (true);

            ui_dilog_text.Text = str;
            IsOK = true;
            UIBackButtonManager.EnableBackButton (true);
        }

        /// <summary>
        /// Hides the OK button and leaves IsOK and the back button untouched; after OnOK both are
        /// off, so the step can only end through a Click method.
        /// </summary>
        private void OnlyShowBox(string str)
        {
            ui_arrow.MakeVisible (false);
            ui_dilog_button.MakeVisible (false);

            ui_dilog_text.Text = str;
        }

        /// <summary>
        /// Places and rotates the shared arrow sprite; each step that needs the arrow passes its
        /// own angle and position.
        /// </summary>
        private void ShowArrow(float degree, Vector2 pos)
        {
            ui_arrow.MakeVisible (true);
            ui_arrow.SetPosition (pos);
            RotationArrow (degree);
        }
        
        public void ClickGroup()
        {
            // Removes the previous step's highlight before drawing the next one;
            // DeleteMainFrameMask also re-enables the sliding menu until AddMainFrameMask turns it
            // off again.
            DeleteMainFrameMask ();
            OnlyShowBox (WordWrap.Wrap(TUTORIAL_ICON, STRING_WIDTH));
            ShowArrow (-90f, new Vector2(373f, 558f));
            // With rect (333, 632, 100, 100) the sprites cover y 732 to 1136 above, y 0 to 632
            // below, x -200 to 333 on the left and x 433 to 800 on the right, leaving the
            // 100-by-100 square open.
            AddMainFrameMask (new Rect(SCREEN_OFFSET + 253f, 632f, 100f, 100f));
            
        }

        public void ClickPerkSkill()
        {            
            // This step and the detail step move the dialog to y 350; the steps that follow each
            // of them move it back to 150.
            GetObjectByName("dialog").SetPosition(0f, 350f);
            DeleteMainFrameMask();
            OnlyShowBox (WordWrap.Wrap(TUTORIAL_PERK_CONFIRM, STRING_WIDTH));            
            // On TYPE_0_56 screens the arrow and mask are placed relative to the bottom edge
            // through GetPositionByScreen instead of at fixed y values.
            if (SceneManager.instance.DeviceType == SceneManager.ScreenType.TYPE_0_56) {
                float adjust_y = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10f);
                ShowArrow(90f, new Vector2(510f, 150f + adjust_y));
                AddMainFrameMask (new Rect (SCREEN_OFFSET + 320f, adjust_y, 200f, 60f));
            } else {
                ShowArrow(90f, new Vector2(510f, 215f));
                AddMainFrameMask (new Rect (SCREEN_OFFSET + 320f, 90f, 200f, 60f));
            }            
        }

        public void ClickPerkConfirm()
        {            
            GetObjectByName("dialog").SetPosition(0f, 150f);
            DeleteMainFrameMask();
            OnlyShowBox (WordWrap.Wrap(TUTORIAL_PERK_SPECIAL, STRING_WIDTH));            
            ShowArrow(-90f, new Vector2(550f, 864f));            
            AddMainFrameMask (new Rect(SCREEN_OFFSET + 400f, 930f, 162f, 52f));
            notSelectPerk = true;
        }

        public void ClickSpecialPerk()
        {
            DeleteMainFrameMask();
            // Restores the OK button and IsOK, handing control back to OnOK while buttonStateType
            // is still Perk.
            OnlyShowOKBox (WordWrap.Wrap(TUTORIAL_CRYSTAL, STRING_WIDTH));
            ui_arrow.MakeVisible (false);
        }

        private void Complete()
        {
            // Re-enables the back button and unregisters OnOK so back presses stop reaching this
            // tutorial.
            UIBackButtonManager.EnableBackButton (true);
            UIBackButtonManager.UnRegister(OnOK);
            IsOK = false;
            // The pass flag is set and saved before the ui_tutorial container is emptied.
            UserData.Instance.data.PassPerkTutorial = true;
            UserData.Instance.Save(false);
            RemoveThisFrameToMainframe (); 
        }

        private void RotationArrow(float degree)
        {
            ui_arrow.rotation = degree;
        }

        [UIMethod("OnOK")]
        public void OnOK(UIObject receiver)
        {
            // IsOK is cleared and the back button disabled on entry, so a repeated press is
            // ignored until the next step's OnlyShowOKBox turns both back on.
            if (IsOK)
            {
                UIBackButtonManager.EnableBackButton (false);
                IsOK = false;
                switch (buttonStateType)
                {                    
                    case ButtonState.Introduction_1:
                        OnlyShowOKBox (WordWrap.Wrap(TUTORIAL_INTRODUCTION_2, STRING_WIDTH));
                        buttonStateType = ButtonState.Introduction_2;
                        break;                    
                    case ButtonState.Introduction_2:                        
                        OnlyShowOKBox (WordWrap.Wrap(TUTORIAL_INTRODUCTION_3, STRING_WIDTH));
                        buttonStateType = ButtonState.Introduction_3;
                        break;          
                    case ButtonState.Introduction_3:
                        OnlyShowOKBox (WordWrap.Wrap(TUTORIAL_PERK, STRING_WIDTH));
                        // ShowArrow comes after OnlyShowOKBox because that call hides the arrow.
                        ShowArrow (-90f, new Vector2 (68f, 874f));
                        buttonStateType = ButtonState.Tab;
                        break;
                    case ButtonState.Tab:
                        OnlyShowOKBox (WordWrap.Wrap(TUTORIAL_STAR, STRING_WIDTH));
                        ShowArrow (0f, new Vector2 (265f, 890f));
                        buttonStateType = ButtonState.TotalStar;
                        break;
                    case ButtonState.TotalStar:
                        // No OK button here, and the group area is highlighted, so the tutorial
                        // waits for ClickGroup; buttonStateType already moves to Perk for the OK
                        // that follows ClickSpecialPerk.
                        OnlyShowBox (WordWrap.Wrap(TUTORIAL_GROUP, STRING_WIDTH));
                        ShowArrow (-90f, new Vector2 (295f, 645f));
                        AddMainFrameMask (new Rect(SCREEN_OFFSET, 710f, 482f, 112f));                        
                        buttonStateType = ButtonState.Perk;                        
                        break;
                    // Reached on the first OK after ClickSpecialPerk.
                    case ButtonState.Perk:
                        GetObjectByName("dialog").SetPosition(0f, 350f);
                        OnlyShowOKBox (WordWrap.Wrap(TUTORIAL_DETAIL, STRING_WIDTH-2));
                        if (SceneManager.instance.DeviceType == SceneManager.ScreenType.TYPE_0_56) {
                            float adjust_y = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 150f);
                            ShowArrow (90f, new Vector2 (490f, adjust_y));
                        } else {
                            ShowArrow (90f, new Vector2 (490f, 230f));
                        }
                        buttonStateType = ButtonState.Detail;
                        break;  
                    case ButtonState.Detail:
                        GetObjectByName("dialog").SetPosition(0f, 150f);
                        OnlyShowOKBox (WordWrap.Wrap(TUTORIAL_SUMMARY, STRING_WIDTH+10));
                        ui_dilog_text.scale = 0.8f;
                        ui_arrow.MakeVisible (false);
                        buttonStateType = ButtonState.Complete;
                        break;  
                    case ButtonState.Complete:
                        Complete();
                        break;                      
                }
            }
        }        

        public void AddThisFrameToMainframe()
        {
            m_frame.MainFrameView.GetObjectByName("ui_tutorial").AddObject(this);    
            
        }

        /// <summary>
        /// Empties the whole ui_tutorial container, not just this frame.
        /// </summary>
        public void RemoveThisFrameToMainframe()
        {            
            m_frame.MainFrameView.GetObjectByName("ui_tutorial").RemoveAllObject();
        }

        /// <summary>
        /// Same layout as State.CreateRectMask but fully transparent; the top, bottom and left
        /// pieces start 200 units left of the screen edge, and the top and bottom ones still end at
        /// 800.
        /// </summary>
        protected void CreateRectMask(UIObject l, UIObject r, UIObject t, UIObject b, Rect rect)
        {
            float alpha = 0f;
            Color color = Color.black;
            Vector2 pivot = new Vector2(0, 0);
            Rect screenRect = new Rect(0f, 0f, 800f, 1136f);

            UISprite sp_top = new UISprite ();
            sp_top.Name = "top";
            sp_top.SetRectSize (screenRect.x - 200f, rect.y + rect.height, screenRect.width + 200f, screenRect.height - (rect.y + rect.height));
            sp_top.color = color;
            sp_top.alpha = alpha;
            sp_top.Sprite.SetAnchor (pivot);

            UISprite sp_bottom = new UISprite ();
            sp_bottom.Name = "bottom";
            sp_bottom.SetRectSize (screenRect.x - 200f, screenRect.y, screenRect.width + 200f, rect.y);
            sp_bottom.color = color;
            sp_bottom.alpha = alpha;
            sp_bottom.Sprite.SetAnchor (pivot);

            UISprite sp_left = new UISprite ();
            sp_left.Name = "left";
            sp_left.SetRectSize (screenRect.x - 200f, rect.y, rect.x + 200f, rect.height);
            sp_left.color = color;
            sp_left.alpha = alpha;
            sp_left.Sprite.SetAnchor (pivot);

            UISprite sp_right = new UISprite ();
            sp_right.Name = "right";
            sp_right.SetRectSize (rect.x + rect.width, rect.y, screenRect.width - (rect.x + rect.width), rect.height);
            sp_right.color = color;
            sp_right.alpha = alpha;
            sp_right.Sprite.SetAnchor (pivot);

            t.AddObject (sp_top);
            b.AddObject (sp_bottom);
            l.AddObject (sp_left);
            r.AddObject (sp_right);            
        }

        /// <summary>
        /// Undoes AddMainFrameMask; each step with a highlight calls this before building its own
        /// mask.
        /// </summary>
        private void DeleteMainFrameMask()
        {
            m_frame.MainFrameView.GetObjectByName ("left").RemoveAllObject ();
            m_frame.MainFrameView.GetObjectByName ("right").RemoveAllObject ();
            m_frame.MainFrameView.GetObjectByName ("top").RemoveAllObject ();
            m_frame.MainFrameView.GetObjectByName ("bottom").RemoveAllObject ();
            GetObjectByName ("mask_obj").AddObject (ui_mask);
            m_frame.SetEnableSlidingMenu = true;
        }

        /// <summary>
        /// While a main-frame highlight exists, this frame's own mask is removed and the sliding
        /// menu is disabled.
        /// </summary>
        private void AddMainFrameMask(Rect rect)
        {            
            CreateRectMask (m_frame.MainFrameView.GetObjectByName("left"), m_frame.MainFrameView.GetObjectByName("right"),
                        m_frame.MainFrameView.GetObjectByName("top"), m_frame.MainFrameView.GetObjectByName("bottom"), rect);
            GetObjectByName ("mask_obj").RemoveAllObject ();
            m_frame.SetEnableSlidingMenu = false;
        }

    }
}
