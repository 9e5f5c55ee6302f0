/*
 * Hosts a unit's detail screen: a titled frame with two tabs whose content area, tab_switch_view,
 * holds at most one child view at a time. Tab 0 shows an upgrade attribute menu and tab 1 a
 * profile view. Start loads the layout and calls Initial, which styles the tabs, sets the title by
 * unit type and opens the attribute view. Every switch first ends and removes the current child,
 * and End does the same before the base teardown, while Update periodically refreshes the new
 * marker on the profile tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.DebugExtension;
using GalriVo.Utility.Tools;
using GalriVo.Text;
using P31RestKit;



public class BagUnitBackgroundLayout : ContentView
{
    private UnitData unit_data;
    private UIObject switch_view;
	private UITab tab;
	
	public BagUnitBackgroundLayout(MainFrameScene parent, UnitData unit) : base(parent)
	{
        unit_data = unit;
        UIEventBinder.Register("BagUnitBackgroundLayout", this);
    }

    /// <summary>
    /// Exposes the tab found in Initial; it is null until Start has loaded the layout.
    /// </summary>
    public UITab Tab
    {
        get { return tab; }
        private set {}
    }
	
	public override bool Start()
	{
		if (LoadFromFile("UI/BagMenu/BagUnitBackgroundLayout", false))
		{
			// Base start runs after the layout is loaded and before Initial looks up objects
			// inside it.
			base.Start();
			
			Initial();
			
			return true;
		}
		
		return false;
	}

    public override void UIModifyByResolution(SceneManager.ScreenType now_resolution)
    {
        if (now_resolution == SceneManager.ScreenType.TYPE_0_56)
        {
            // Only the TYPE_0_56 screen type moves the title, to x 320 and a y offset of -25 from
            // the top alignment.
            float top_ypos = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -25.0f);
            GetObjectByPath("menu_title").SetPosition(320.0f, top_ypos);
        }
    }

    public override void End()
    {
        // Child views are ended before the base teardown so their own End logic runs.
        RemoveAttachedView();
        base.End();
    }

    public override void Update()
    {
        // Frames per second of fixed steps, e.g. a fixedDeltaTime of 0.02 gives 50, so the marker
        // refreshes on every 50th frame. Math.Max keeps the divisor at least 1 when the step is
        // longer than one second.
        int FPS = System.Math.Max((int)(1.0f / Time.fixedDeltaTime), 1);
        if (Time.frameCount % FPS == 0)
        {
            UpdateTabNew();
        }
    }
	
	private void Initial()
	{
        UnitContent unit_content = ContentManager.instance.findContent(unit_data.id, ContentType.Unit) as UnitContent;

        switch_view = GetObjectByPath("tab_switch_view");

        tab = GetObjectByPath("menu_option") as UITab;
		UIText title = (GetObjectByPath("menu_title.title_text") as UIText);

		// Default and effect entries differ only in the background sprite, tag_off_bg versus
		// tag_on_bg.
		tab.DefaultButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_off_bg", new Color(1f, 1f, 1f), string.Empty, -1));
		tab.DefaultButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", string.Empty, new Color(1f, 1f, 1f, 1f), "FontNicotine40", -1));
		
		tab.EffectButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_on_bg", new Color(1f, 1f, 1f), string.Empty, -1));
		tab.EffectButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", string.Empty, new Color(1f, 1f, 1f, 1f), "FontNicotine40", -1));	

        // Both branches focus tab 0 and open the attribute view; only the title key differs by
        // unit type.
        if (unit_content.unit_type == (int)EpisodeType.EP_TYPE_DOCTOR)
		{
            title.LocID = "id_menu_doctor";
            tab.FocusOn(0);
            InitialAttribute();
        }
        else
        {
            title.LocID = "id_menu_companion";
            tab.FocusOn(0);
            InitialAttribute();
        }
	}


    private void InitialUnitInfo()
    {
        // Clears the previous child first so the switch view never holds both views.
        RemoveAttachedView();

        BagDoctorInfoView profile = new BagDoctorInfoView(m_Parent, unit_data);
        profile.Start();
        switch_view.AddObject(profile);
    }

    private void InitialAttribute()
    {
        RemoveAttachedView();

        UpgradeAttributeMenu attribute = new UpgradeAttributeMenu(m_Parent, unit_data);
        if(attribute != null)
        {
            attribute.Start();
            switch_view.AddObject(attribute);
        }
    }

    private void RemoveAttachedView()
    {
        if (switch_view != null && switch_view.ChildrenList != null)
        {
            // Ends each child view before RemoveAllObject so its teardown runs; the null checks
            // let this run before Initial has found the switch view.
            foreach (KeyValuePair<string, UIObject> child_pair in switch_view.ChildrenList)
            {
                ContentView list_item = child_pair.Value as ContentView;
                if (list_item != null)
                {
                    list_item.End();
                }
            }
            switch_view.RemoveAllObject();
        }
    }

    private void UpdateTabNew()
    {
        // Tab index 1 is the profile tab; its new child is shown while the unit's
        // new_change_outfit flag is set.
        UIButton profile_button = tab.GetTabObject(1) as UIButton;
        profile_button.GetObjectByName("new").MakeVisible(unit_data.new_logo_data.new_change_outfit);
    }

    [UIMethod("ChangeViewToAttribute")]
    public void ChangeViewToAttribute(UIObject receiver)
    {
        // The attribute view is rebuilt only when FocusOn reports true.
        if (tab.FocusOn(0))
        {
            InitialAttribute();
        }
    }

    [UIMethod("ChangeViewToProfile")]
    public void ChangeViewToProfile(UIObject receiver)
    {
        if (tab.FocusOn(1))
        {
            // The running tutorial state is told the profile page opened before the view is built.
            if (m_Parent.UITutorialContext != null)
            {
                GalriVo.UITutorial.TardisTutorial tutorial = m_Parent.UITutorialContext.State as GalriVo.UITutorial.TardisTutorial;
                if (tutorial != null)
                {
                    tutorial.ShowProfilePage();
                }
            }

            InitialUnitInfo();
        }
    }
}
