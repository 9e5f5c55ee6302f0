/*
 * Shows an options screen whose four tabs each swap in a different OptionContainView as the single
 * child of "options_list.listview_frame.contain_view". Start loads the layout, then Initial caches
 * the container and tab objects, styles the tabs and builds the app info view. Start also creates
 * a keyboard and stores it in the static UITextbox.SeedKeyboard; End detaches it, clears its key
 * handlers and nulls the static. The back handler registered in Start either hides the sliding
 * menu or fades to NewsMenu.
 */
using System.Collections.Generic ;

using UnityEngine ;

using GalriVo ;
using GalriVo.UIFramework ;
using GalriVo.Utility ;
using GalriVo.Utility.Tools ;

public class OptionsMenu : ContentView
{
	/// <summary>
	/// These values are passed straight to UITab.FocusOn and IndexOfTabIsVisible, so each number
	/// must match that tab's position in the layout.
	/// </summary>
	public enum OptionTab
	{
		AppInfo = 0,
		Promo = 1,
		Support = 2,
		Setting = 3
	}

	private UIObject ui_contain ;
	private UITab tab ;
	/// <summary>
	/// Holds the content type that the next ChangeView builds; it is always set before ChangeView
	/// is called.
	/// </summary>
	private OptionContainView.OptionContainType contain_type ;
	
	public OptionsMenu(MainFrameScene parent) : base(parent)
	{
		UIEventBinder.Register("OptionsMenu", this) ;
	}
	
	public override bool Start()
	{
		// If the layout fails to load, no UI setup runs and Start returns false.
		if(LoadFromFile("UI/OptionsMenu/OptionsLayout", false) == true)
		{
			base.Start() ;
			Initial() ;
			
			// Register back button
			UIBackButtonManager.Register(OnBack) ;
			
			// Create keyboard object
			UITextbox.SeedKeyboard = new UIKeyboard() ;
			if(UITextbox.SeedKeyboard != null)
			{
				UITextbox.SeedKeyboard.LoadKeyboardLayout(UIKeyboard.KeyboardType.KEYBOARD_TYPE_DEFAULT) ;
				
				// The keyboard is added as a child of this menu and stays hidden until a textbox
				// shows it.
				AddObject(UITextbox.SeedKeyboard) ;
				UITextbox.SeedKeyboard.SetVisible(false) ;
			}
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
			// Only the TYPE_0_56 screen type moves the title and back bar, using offsets from the
			// top and bottom screen edges; other types keep the layout's positions.
			float bottom = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10f) ;
			float top = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -25f) ;
			
			// Menu Title
			this.GetObjectByPath("menu_title").SetPosition(320f, top) ;
			
			// Back bar
			this.GetObjectByPath("back_bar").SetPosition(0f, bottom) ;
		}
	}
	
	public override void End()
	{
		// Clearing the handlers and the static reference keeps later screens from reaching a
		// keyboard that was removed with this menu.
		if(UITextbox.SeedKeyboard != null)
		{
			RemoveObject(UITextbox.SeedKeyboard) ;
			UITextbox.SeedKeyboard.SetOnKeyUp(null) ;
			UITextbox.SeedKeyboard.SetOnKeyDown(null) ;
			UITextbox.SeedKeyboard = null ;
		}
		
		UIBackButtonManager.UnRegister(OnBack) ;
		
		base.End() ;
	}
	
	private void Initial()
	{
		// Initial needs the loaded layout because it looks objects up by path, and "option_menu"
		// must be a UITab.
		ui_contain = GetObjectByPath("options_list.listview_frame.contain_view") ;
		tab = GetObjectByPath("option_menu") as UITab ;
		// Default entries style unfocused tabs with "tag_off_bg"; effect entries style the focused
		// tab with "tag_on_bg".
		tab.DefaultButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_off_bg", new Color(1f, 1f, 1f), string.Empty, -1)) ;
		tab.DefaultButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", string.Empty, new Color(1f, 1f, 1f, 1f), "FontNicotine40", -1)) ;
		tab.EffectButton.Add(new UITab.UITabElementAttribute(false, true, "tag_bg", "tag_on_bg", new Color(1f, 1f, 1f), string.Empty, -1)) ;
		tab.EffectButton.Add(new UITab.UITabElementAttribute(true, false, "tag_text", string.Empty, new Color(1f, 1f, 1f, 1f), "FontNicotine40", -1)) ;
		// Tab 0 is AppInfo, which matches the APPINFO content type set just below.
		tab.FocusOn(0) ;
		
		contain_type = OptionContainView.OptionContainType.APPINFO ;
		ChangeView() ;
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage() ;
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage() ;
	}
	
	public override void Update()
	{
		// Update notice box
		int update_interval = Mathf.Max((int)(1 / Time.fixedDeltaTime), 1) ;
		// The interval is the number of fixed steps per second, counted in rendered frames; with
		// fixedDeltaTime 0.02 the notice box refreshes every 50 frames. Mathf.Max keeps the
		// interval at least 1 so the modulo never divides by zero.
		if(Time.frameCount % update_interval == 0)
		{
			UserData.Instance.data.ChosePerk.ShowNoticeBox(UserData.Instance.data.ChosePerk.CalculateUnlockNormalNumber()) ;
		}
	}
	
	private void ChangeView()
	{
		// The container is cleared first, so it only ever holds the current tab's view, which is
		// started before it is added.
		ui_contain.RemoveAllObject() ;
		OptionContainView container_view = new OptionContainView(m_Parent, contain_type) ;
		container_view.Start() ;
		ui_contain.AddObject(container_view) ;
		
		// Hides a keyboard left open by the previous tab.
		if(UITextbox.SeedKeyboard != null)
		{
			UITextbox.SeedKeyboard.SetVisible(false) ;
		}
	}
	
	[UIMethod("OnBack")]
	public void OnBack(UIObject receiver)
	{
		// While the sliding menu is showing, back only hides it; otherwise the menu fades to
		// NewsMenu and re-enables the sliding menu.
		if(m_Parent != null)
		{
			if(UserData.Instance.isSlidingMenuHidden == false)
			{
				m_Parent.HideSlidingMenu() ;
			}
			else
			{
				m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.ALPHA_FADE ;

				MainFrameSceneSwitchToView(new NewsMenu(m_Parent)) ;

				m_Parent.HideSlidingMenu() ;
				m_Parent.EnableSlidingMenu(true) ;
			}
		}
	}
	
	public void SwitchToTab(OptionTab toTab)
	{
		// If the focus change fails, the content view is left as it was.
		if(!tab.FocusOn((int)toTab))
		{
			return ;
		}
		
		// Enum names and content type names differ; for example, Promo maps to PROMOTION.
		switch (toTab)
		{
		case OptionTab.AppInfo :
			contain_type = OptionContainView.OptionContainType.APPINFO ;
			break ;
			
		case OptionTab.Support :
			contain_type = OptionContainView.OptionContainType.SUPPORT ;
			break ;
			
		case OptionTab.Promo :
			contain_type = OptionContainView.OptionContainType.PROMOTION ;
			break ;
			
		case OptionTab.Setting :
			contain_type = OptionContainView.OptionContainType.SETTING ;
			break ;
		}
		
		ChangeView() ;
	}
	
	/// <summary>
	/// Each of these layout handlers ignores its receiver and forwards to SwitchToTab.
	/// </summary>
	[UIMethod("ChangeViewToSetting")]
	public void ChangeViewToSetting(UIObject receiver)
	{
		SwitchToTab(OptionTab.Setting) ;
	}
	
	[UIMethod("ChangeViewToSupport")]
	public void ChangeViewToSupport(UIObject receiver)
	{
		SwitchToTab(OptionTab.Support) ;
	}
	
	[UIMethod("ChangeViewToPromoCode")]
	public void ChangeViewToPromoCode(UIObject receiver)
	{
		SwitchToTab(OptionTab.Promo) ;
	}
	
	[UIMethod("ChangeViewToAppInfo")]
	public void ChangeViewToAppInfo(UIObject receiver)
	{
		SwitchToTab(OptionTab.AppInfo) ;
	}

	public override void Pause()
	{
		// Pause reaches the hosted tab view first, so its content pauses along with this menu.
		foreach(KeyValuePair<string, UIObject> element in ui_contain.ChildrenList)
		{
			ContentView contain_view = element.Value as ContentView ;
			if(contain_view != null)
			{
				contain_view.Pause() ;
			}
		}

		base.Pause() ;
	}
	
	public void HideTabsForOfflineDemo()
	{
		// Does nothing if called before Initial has found the tab object; otherwise it hides the
		// Promo and Support tabs by index.
		if(tab == null)
		{
			return ;
		}
		
		tab.IndexOfTabIsVisible((int)OptionTab.Promo, false) ;
		tab.IndexOfTabIsVisible((int)OptionTab.Support, false) ;
	}
}
