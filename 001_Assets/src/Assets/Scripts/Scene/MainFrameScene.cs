/*
 * Hosts a main menu UI frame loaded from a layout file, holding a side menu that slides in and out
 * and a content area whose view can be swapped. Start looks up the named sub-objects, builds the
 * SlidingMenu and the first content view, and starts the glow tween on the drag nub; End tears
 * these down. The menu's position is the x of m_MainFrameView, tweened between -240 and 0 or
 * dragged by the nub touch handlers, and Update derives the content area's x and the menu mask
 * alpha from it each frame. Content views change through SwitchContentView, optionally animated,
 * with the static IsContentViewAnimating set during the animation. Update also refreshes the
 * crystal and star counters and replays a finger-slide hint after idle time.
 */
using UnityEngine;
using System;
using GalriVo;
using GalriVo.UIFramework;
using GalriVo.Utility;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Tools;
using GalriVo.UITutorial;

public class MainFrameScene : Scene {
	public enum SwichViewAnimationType { ALPHA_FADE, TRANSLATE_ALPHA_RIGHT_FADE, NONE };
	
	private GalriVo.UIFramework.UIObject m_MainFrameView = null;
	private GalriVo.UIFramework.UIObject m_SlidingMenuView = null;
	private GalriVo.UIFramework.UIObject m_ContentView = null;
	private GalriVo.UIFramework.UIObject m_BlockingPlane = null;

	private UIFrame m_MainFrame = new UIFrame();

	private ContentView m_ActiveContentView = null;
	private GalriVo.UIFramework.UISprite m_SlideEffectSprite = null;
	private GalriVo.UIFramework.UIObject m_SlideIndicator = null;
	
	private SlidingMenu m_SlidingMenu	= null;

	private Vector2 m_InitMousePosition = Vector2.zero;
	private Vector2 m_LastMousePosition = Vector2.zero;
	
	/// <summary>
	/// x of m_MainFrameView with the menu fully hidden and fully shown; drags are clamped to this
	/// range, and the 240 used in Update matches this distance.
	/// </summary>
	private const float m_HideSlidingMenuOffset = -240f;
	private const float m_ShowSlidingMenuOffset = 0.0f;
	/// <summary>
	/// Horizontal drag distance in pixels that must be exceeded on release to flip the menu's state
	/// rather than snap it back.
	/// </summary>
	private const float m_DetermineMovementOffset = 60f;

	private bool m_EnableSlidingMenu = false;
	private bool isSlidingMenuHidden = false;
	/// <summary>
	/// Set once a nub drag has gone more than 10 pixels horizontally from where it began;
	/// OnNubTouchEnded uses it to tell a drag from a tap.
	/// </summary>
	private bool isLeftFrameViewDragged = false;
	
	public SwichViewAnimationType SwichViewAnimation = SwichViewAnimationType.NONE;
	
	private ContentView m_DefaultContentView = null;
	
	private const float m_IndicatorEffectInterval = 1f;
	
	private TutorialContext t_context 					= null;
	
	public bool IsInGameTutorialEnd 					= false;

	private GalriVo.UIFramework.UISprite scaleSlide 	= null;
	/// <summary>
	/// Seconds without a nub touch before Update replays the finger-slide hint.
	/// </summary>
	private const float WAIT_TIME 						= 5f;
	private float lastWaitSlideTime						= 0f;
	/// <summary>
	/// True while the hint tween runs, so Update does not start a second one.
	/// </summary>
	private bool isSlideScale 							= false;
	private bool isSlideClick							= false;

	private Vector2 baseScaleSlide;

	public GalriVo.UIFramework.UIObject UICollectInfo = null;

	#region Properties
	public GalriVo.UIFramework.UIObject MainFrameView {
		get {
			return m_MainFrameView;
		}
		private set { }
	}

	public ContentView ActiveContentView {
		get {
			return m_ActiveContentView;
		}
		private set { }
	}

	public SlidingMenu SlidingViewMenu {
		get {
			return m_SlidingMenu;
		}
		private set { }
	}

	public bool SetEnableSlidingMenu {
		get {
			return m_EnableSlidingMenu;
		}
		set {
			m_EnableSlidingMenu = value;
		}
	}

	public bool IsSlidingHidden {
		get {
			return isSlidingMenuHidden;
		}
		private set {}
	}

	public static bool IsContentViewAnimating { get;set;}

	// if this is not null, TutorialContext is existed.
	public GalriVo.UITutorial.TutorialContext UITutorialContext {
		get {
			return t_context;
		}
		private set { }
	}

	/// <summary>
	/// Only false is stored; it also restarts the idle timer. Setting true is ignored, and only
	/// OnNubTouchBegan sets the field to true.
	/// </summary>
	public bool IsSlideClick {
		get {
			return isSlideClick;
		}
		set {
			if(value==false) {
				isSlideClick = value;
				lastWaitSlideTime = Time.time;
			}
		}
	}

	private Color defaultCrystalNumColor = Color.white;
	private GoTweenChain glowSlideEffectChain;

	#endregion
 	
	/// <summary>
	/// Registers this instance under the key MainFrameScene, which the finalizer removes when the
	/// object is collected.
	/// </summary>
	public MainFrameScene()
	{
		IsContentViewAnimating = false;
		
		UIEventBinder.Register("MainFrameScene", this);
	}
	
	~MainFrameScene()
	{
		UIEventBinder.Unregister("MainFrameScene");
	}
	
	public void SetDefaultContentView(ContentView view)
	{
		m_DefaultContentView = view;
	}

	private bool gotDefaultCrysalNumColor = false;
	
	public static void onGUI() {
	}
	
	/// <summary>
	/// Update is hooked to Futile's update signal only while on stage and unhooked in
	/// HandleRemovedFromStage.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		if (m_MainFrame != null)
		{
			Futile.touchManager.AddSingleTouchTarget(m_MainFrame);
			Futile.instance.SignalUpdate += Update;
		}
	}

	public override void HandleRemovedFromStage()
	{
		if (m_MainFrame != null)
		{
			Futile.touchManager.RemoveSingleTouchTarget(m_MainFrame);
			Futile.instance.SignalUpdate -= Update;
		}
		
		base.HandleRemovedFromStage();
	}

	public override void Start()
	{
		DebugUtils.Log("MainFrameScene.Start()");
		SceneManager.instance.setSceneAlign(SceneManager.SceneHorizonalAlign.Center, SceneManager.SceneVerticalAlign.Center);
		// If the layout fails to load, only the music and the cheating check below run and every
		// UI field stays null.
		if (m_MainFrame != null && m_MainFrame.LoadFromFile("UI/MainFrame/MainFrame", false)) {
			base.Start();
			
			AddChild(m_MainFrame);
			
			m_MainFrameView		= m_MainFrame.GetObjectByName("main_frame_view");
			m_SlidingMenuView	= m_MainFrameView.GetObjectByName("sliding_menu_view"); 
			m_ContentView		= m_MainFrameView.GetObjectByName("content_view");
			m_BlockingPlane		= m_MainFrame.GetObjectByPath("main_frame_view.content_view.blocking_plane");
			m_SlideEffectSprite = (m_MainFrame.GetObjectByPath("main_frame_view.nub_color.nub_eff")) as GalriVo.UIFramework.UISprite;
			m_SlideIndicator	= m_MainFrame.GetObjectByPath("main_frame_view.nub_color");
			
			m_SlidingMenu = new SlidingMenu(this);
			if (m_SlidingMenu.Start()) {
				UIObject content = m_SlidingMenuView.GetObjectByName("content");
				if (content != null) {
					content.AddObject(m_SlidingMenu);
				}
			}
			
			// With any tutorial state other than none, the menu starts hidden and dragging is
			// enabled.
			if(UserData.Instance.data.UITutorialState!=(int)TutorialStateType.none) {
				HideSlidingMenu();
				EnableSlidingMenu(true);
			}
			
			// A view set by SetDefaultContentView is used once and cleared; otherwise a NewsMenu
			// is shown.
			if (m_DefaultContentView != null) {
				m_ActiveContentView = m_DefaultContentView;
				m_DefaultContentView = null;
			} else {
				m_ActiveContentView = new NewsMenu(this);
			}
			
			// The view is added to the content area only when its Start succeeds, but it stays the
			// active view either way.
			if (m_ActiveContentView.Start()) {
				UIObject content = m_ContentView.GetObjectByName("content");
				if (content != null) {
					content.AddObject(m_ActiveContentView);
					m_ActiveContentView.OnPostContentViewTransition();
				}
			}
			
			CreateUITutorialContext();

			
			// With the frame at x 0 this gives the content area x = 0 + 0 + 240 = 240, and the
			// frame then moves to -240, so the menu starts off screen while the content stays
			// where it was.
			m_ContentView.x = m_MainFrameView.x + m_ShowSlidingMenuOffset - m_HideSlidingMenuOffset; 
			m_MainFrameView.x = m_HideSlidingMenuOffset;

			scaleSlide =(GalriVo.UIFramework.UISprite) m_MainFrameView.GetObjectByPath ("scale_slide");
			baseScaleSlide =scaleSlide.GetPosition ();
			lastWaitSlideTime = Time.time;

			m_SlideEffectSprite.alpha = 0;
			var GrowUp=Factory.CreateTween(m_SlideEffectSprite,0.5f,Configs.Alpha2One);
			var FadingOut=Factory.CreateTween(m_SlideEffectSprite,0.5f,Configs.Alpha2Zero);
			// -1 iterations repeats the chain without end: 0.5 s fade in, 0.5 s fade out, then a
			// 2.5 s pause, a 3.5 s cycle.
			glowSlideEffectChain=Factory.CreateTweenChain(Factory.CreateTweenCollectionConfig().setIterations(-1));

			glowSlideEffectChain.append(GrowUp)
                                .append(FadingOut)
                                .appendDelay(2.5f);
			glowSlideEffectChain.play();
			
			ModifyCollectElementPosition(false);

			// Paired with the UnRegister call in End.
			UIBackButtonManager.Register(HandleOnBackButtonUpToHideSlidingMenu);
		}

		SeedSoundManager.PlayMusicResource("mainmenu",1.0f);

		if (UserData.Instance.data.isCheating)
		{
			LoginManager.Instance.ShowCheatingDialog();
		}
	}
	
	public override void End()
	{
		DebugUtils.Log("MainFrameScene.End()");

		// Stops the looping glow before its chain is destroyed.
		Go.killAllTweensWithTarget(m_SlideEffectSprite);
		glowSlideEffectChain.destroy();

		if (m_ContentView != null) {
			UIObject content = m_ContentView.GetObjectByName("content");
			if (content != null && content.ChildrenList != null) {
				// Calls End on every ContentView child of the content area, not only the active
				// one.
				foreach (var pair in content.ChildrenList) {
					ContentView cView = pair.Value as ContentView;
					if (cView != null) {
						cView.End();
					}
				}
			}
		}
		
		if (m_MainFrame != null) {
			// Both background images are unloaded from the atlas manager so their textures do not
			// outlive the scene.
			UISprite background = m_MainFrame.GetObjectByName("background") as UISprite;
			if (background != null) {
				Futile.atlasManager.ActuallyUnloadAtlasOrImage(background.ImageSource,false);
			}
			
			background = m_MainFrame.GetObjectByName("background_top") as UISprite;
			if (background != null) {
				Futile.atlasManager.ActuallyUnloadAtlasOrImage(background.ImageSource,false);
			}
			
			Go.killAllTweensWithTarget(m_MainFrame);
		}
		
		RemoveSlidingMenuFromContainer();
		
		UIBackButtonManager.UnRegister(HandleOnBackButtonUpToHideSlidingMenu);
		
		base.End();
	}

	/// <summary>
	/// Also sets UICollectInfo, which Update and ModifyCollectElementPosition read; only the
	/// TYPE_0_56 screen moves it.
	/// </summary>
	public override void UIModifyByResolution(SceneManager.ScreenType now_resolution)
	{
		UICollectInfo = m_MainFrame.GetObjectByPath("main_frame_view.collect_info");
		if (now_resolution == SceneManager.ScreenType.TYPE_0_56)
		{
			UICollectInfo.y = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -43);
		}
	}
	
	public void CreateUITutorialContext()
	{
		// Builds the tutorial context at most once per scene and only while the stored tutorial
		// state is not DONE; activation is skipped once IsInGameTutorialEnd is set.
		if(UserData.Instance.data.UITutorialState!=(int)TutorialStateType.DONE && t_context==null) {			
			TutorialStateType curType = (TutorialStateType)UserData.Instance.data.UITutorialState;
			
			t_context = new TutorialContext(curType,this);
			if(!IsInGameTutorialEnd) {					
			   t_context.ActiveTutorial();
			}
		}
	}

	#region UIObject_registered_method
	/// <summary>
	/// Starts a nub touch: stores the start and last points, marks a click so the idle hint stays
	/// off, and counts touches up to 5, after which Update no longer shows the hint.
	/// </summary>
	[UIMethod("OnNubTouchBegan")]
	public void OnNubTouchBegan(UIObject receiver, UIMouseEvent uiEvent)
	{
		if (m_EnableSlidingMenu) {
			AddSlidingMenuToContainer();
		}
		
		m_InitMousePosition = uiEvent.MousePoint;
		m_LastMousePosition = uiEvent.MousePoint;
		
		isSlideClick=true;

		if(UserData.Instance.data.TouchSlideNum < 5)
		{
			UserData.Instance.data.TouchSlideNum++;
		}
	}
	
	[UIMethod("OnNubTouchMoved")]
	public void OnNubTouchMoved(UIObject receiver, UIMouseEvent uiEvent)
	{
		// Delta from the previous move event, so the frame follows the finger step by step; e.g. x
		// -200 dragged +80 gives -120, while +300 would be clamped to 0.
		Vector2 movementOffset = uiEvent.MousePoint - m_LastMousePosition;
			
		if (m_EnableSlidingMenu) {
			m_MainFrameView.x += movementOffset.x;
			
			if (m_MainFrameView.x <= m_HideSlidingMenuOffset) {
				m_MainFrameView.x = m_HideSlidingMenuOffset;
			}
			
			if (m_MainFrameView.x >= m_ShowSlidingMenuOffset) {
				m_MainFrameView.x = m_ShowSlidingMenuOffset;
			}
		}
		
		if (Math.Abs(uiEvent.MousePoint.x-m_InitMousePosition.x) > 10) {
			isLeftFrameViewDragged = true;
		}
		
		m_LastMousePosition = uiEvent.MousePoint;
	}
	
	[UIMethod("OnNubTouchEnded")]
	public void OnNubTouchEnded(UIObject receiver, UIMouseEvent uiEvent)
	{
		// On release after a drag, the travel from the start point decides: hidden and dragged 70
		// right (over 60) shows the menu, dragged 50 snaps back hidden; an open menu closes only
		// when dragged over 60 left. A tap without drag toggles the menu.
		if (m_EnableSlidingMenu) {
			if (isLeftFrameViewDragged) {
				if (isSlidingMenuHidden) {
					if (uiEvent.MousePoint.x - m_InitMousePosition.x > m_DetermineMovementOffset) {
						ShowSlidingMenu();
					} else {
						HideSlidingMenu();
					}
				} else {
					if (uiEvent.MousePoint.x - m_InitMousePosition.x < -m_DetermineMovementOffset) {
						HideSlidingMenu();
					} else {
						ShowSlidingMenu();
					}
				}
				
				isLeftFrameViewDragged = false;
			} else {
				if (isSlidingMenuHidden) {
					ShowSlidingMenu();
				} else {
					HideSlidingMenu();
				}
			}
		}
	}
	
	[UIMethod("OnContentViewClicked")]
	public void OnContentViewClicked(UIObject receiver, UIMouseEvent uiEvent)
	{
		HideSlidingMenu();
	}
	#endregion
	
	public bool IsSlidingMenuHidden()
	{
		return m_MainFrame.x <= m_HideSlidingMenuOffset;
	}
	
	/// <summary>
	/// Tweens the frame to -240 over 0.2 s. The hidden flag and blocking plane change at once,
	/// while the tween's completion empties the menu container and copies the flag to UserData.
	/// </summary>
	public void HideSlidingMenu()
	{
		if (m_MainFrameView != null) {
			// The config comes from Factory and goes back via PushConfig once the tween has been
			// created from it.
			GoTweenConfig config = Factory.PopConfig();
			Factory.CreateGoTo(m_MainFrameView, 0.2f, config.floatProp("x", m_HideSlidingMenuOffset, false))
				.setOnCompleteHandler((twn)=>{
					UIObject content = m_SlidingMenuView.GetObjectByName("content");
					if (content != null) {
						content.RemoveAllObject();
					}
					
					UserData.Instance.isSlidingMenuHidden = isSlidingMenuHidden;
				});
			Factory.PushConfig(config);
			
			if (m_BlockingPlane != null) {
				m_BlockingPlane.isVisible = false;
			}
			
			isSlidingMenuHidden = true;
		}
	}
	
	/// <summary>
	/// Re-adds the menu first, since hiding removes it from its container, and refreshes its
	/// new-item markers before sliding to 0.
	/// </summary>
	public void ShowSlidingMenu()
	{
		if (m_MainFrameView != null) {
			AddSlidingMenuToContainer();
			
			m_SlidingMenu.ShowPlayEpisodeNew();
			m_SlidingMenu.ShowPerkNew();
			m_SlidingMenu.ShowTardisNew();

			GoTweenConfig config = Factory.PopConfig();
			Factory.CreateGoTo(m_MainFrameView, 0.2f, config.floatProp("x", m_ShowSlidingMenuOffset, false))
				.setOnCompleteHandler((twn)=>{
					UserData.Instance.isSlidingMenuHidden = isSlidingMenuHidden;
				});
			Factory.PushConfig(config);
			
			if (m_BlockingPlane != null) {
				m_BlockingPlane.isVisible = true;
			}
			
			isSlidingMenuHidden = false;
		}
	}

	/// <summary>
	/// Back button closes the menu only when it is open.
	/// </summary>
	public void HandleOnBackButtonUpToHideSlidingMenu(UIObject receiver) {
		if (!isSlidingMenuHidden)
		{
			HideSlidingMenu();
		}
	}
	
	/// <summary>
	/// Switches views with a tween: the old view ends and the new one starts, the old view fades
	/// out (and for TRANSLATE_ALPHA_RIGHT_FADE also moves to x 100), and only then are the children
	/// swapped and the new view faded in. Dragging and picking stay off until the fade-in
	/// completes. With either view null nothing happens.
	/// </summary>
	void DoSwitchViewAnimation(UIObject content, ContentView pre_view, ContentView post_view)
	{
		if (pre_view == null || post_view == null) {
			return;
		}
		
		IsContentViewAnimating = true;
		pre_view.DestroyAnimation();
		pre_view.IsPickable = false;
		post_view.IsPickable = false;
		
		float animationTime = 0.3f;
		GoTweenFlow ani_out = Factory.CreateTweenFlow();
		GoTweenFlow ani_in = Factory.CreateTweenFlow();
		
		pre_view.End();
		// If the new view fails to start, the old one is just removed and the content area is left
		// empty.
		if (post_view.Start()) {
			switch (SwichViewAnimation) {
				
			case SwichViewAnimationType.ALPHA_FADE:
			{
				ani_out.insert(0f, Factory.CreateGoTo(pre_view, animationTime, Configs.Alpha2ZeroCubicInOut));
				
				post_view.alpha = 0;
				ani_in.insert(0f, Factory.CreateGoTo(post_view, animationTime, Configs.Alpha2OneCubicInOut));
			}
				break;
			case SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE:
			{
				ani_out.insert(0f, Factory.CreateGoTo(pre_view, animationTime, Configs.Alpha2ZeroCubicInOut));
				GoTweenConfig ani_config = Factory.PopConfig();
				ani_config.floatProp("x", 100f, false).setEaseType(GoEaseType.CubicInOut);
				
				ani_out.insert(0f, Factory.CreateGoTo(pre_view, animationTime, ani_config));
				Factory.PushConfig(ani_config);
				
				post_view.alpha = 0;
				post_view.x = 100;
				ani_in.insert(0f, Factory.CreateGoTo(post_view, animationTime, Configs.Alpha2OneCubicInOut));
				
				ani_config = Factory.PopConfig();
				ani_config.floatProp("x", 0f, false).setEaseType(GoEaseType.CubicInOut);
				
				ani_in.insert(0f, Factory.CreateGoTo(post_view, animationTime, ani_config));
				Factory.PushConfig(ani_config);
			}
				break;
			}
			
			ani_in.setOnCompleteHandler( (twn)=>{
				EnableSlidingMenu(true);
				
				if (post_view != null) {
					IsContentViewAnimating = false;
					post_view.IsPickable = true;
					post_view.OnPostContentViewTransition();
				}
				
				ani_in = null;
			});
			ani_out.setOnCompleteHandler( (twn)=>{
				// The swap is done between the two tweens so only one view is in the content area
				// at a time; the renderer is cleared and a collection forced before the fade-in
				// starts.
				if (content != null) {
					content.RemoveObject(pre_view);
					content.AddObject(post_view);
				}
				
				Futile.stage.renderer.Clear();
				Futile.instance.ForceGarbageCollectionNextUpdate();
				Futile.stage.Redraw(true, true);
				
				if (ani_in != null) {
					ani_in.play();
				}
			});
			
			ani_out.play();
			
			EnableSlidingMenu(false);
			// The animation type is reset after each switch, so callers must set it again before
			// every animated switch.
			SwichViewAnimation = SwichViewAnimationType.NONE;
		} else {
			if (content != null) {
				content.RemoveObject(pre_view);
			}
			IsContentViewAnimating = false;
			SwichViewAnimation = SwichViewAnimationType.NONE;
		}
	}
	
	/// <summary>
	/// Adds the menu only if no child with its name exists, so repeated touches do not add it
	/// twice.
	/// </summary>
	public void AddSlidingMenuToContainer() {
		UIObject content = m_SlidingMenuView.GetObjectByName("content");
		if (content != null && content.GetObjectByName(m_SlidingMenu.Name) == null) {
			content.AddObject(m_SlidingMenu);
		}
	}
	
	public void RemoveSlidingMenuFromContainer() {
		UIObject content = m_SlidingMenuView.GetObjectByName("content");
		if (content != null) {
			content.RemoveAllObject();
		}
		
		if (m_SlidingMenu != null) {
			m_SlidingMenu.End();
		}
	}
	
	public Type GetContentViewType() {
		if (m_ActiveContentView == null) {
			return null;
		}
		
		return m_ActiveContentView.GetType();
	}
	
	public UIObject GetActiveContentView() {
		return m_ActiveContentView;
	}
	
	/// <summary>
	/// A view of the same type as the active one is ignored unless forceSwitch is true; e.g. asking
	/// for a NewsMenu while a NewsMenu is shown does nothing.
	/// </summary>
	public void SwitchContentView(ContentView view, bool forceSwitch = false) {
		if (m_ContentView != null) {
			if (!forceSwitch && m_ActiveContentView.GetType() == view.GetType()) {
				DebugUtils.Log("Not switching, same content view types!  Pass 'true' to override.");
				return;
			}
			
			if (m_ActiveContentView != view) {
				UIObject content = m_ContentView.GetObjectByName("content");
				
				if (SwichViewAnimation != SwichViewAnimationType.NONE) {
					DoSwitchViewAnimation(content, m_ActiveContentView, view);
				} else {
					if (m_ActiveContentView != null) {
						content.RemoveObject(m_ActiveContentView);
						m_ActiveContentView.End();
						
						DebugUtils.Log("Removing content view type:" + m_ActiveContentView.GetType().ToString());
						m_ActiveContentView = null;
						
						Futile.stage.renderer.Clear();
						Futile.instance.ForceGarbageCollectionNextUpdate();
					}
					
					if (view != null && view.Start()) {
						content.AddObject(view);
						view.OnPostContentViewTransition();
					}
				}
			}
			
			// The given view becomes active even if its Start failed or its animation is still
			// running.
			m_ActiveContentView = view;
		}
	}

	/// <summary>
	/// Plays when the crystal count rises: the text flashes white and back over 0.5 s each, while
	/// its scale jumps to 3 and bounces down to 1.1. Running tweens on the text are killed first so
	/// a new rise restarts the effect.
	/// </summary>
	private void CrystalAnimation()
	{
		UIText crystal_num =(UIText) UICollectInfo.GetObjectByName("crystal_num");

		// The text's own colour is captured on the first run only, so a later call made mid-flash
		// does not keep white as the default.
		if(!gotDefaultCrysalNumColor)
		{
			defaultCrystalNumColor = crystal_num.TextNode.color;
			gotDefaultCrysalNumColor = true;
		}

		Go.killAllTweensWithTarget (crystal_num);
		Go.killAllTweensWithTarget (crystal_num.TextNode);
		
		GoTweenConfig temp_config_1 = Factory.PopConfig ();
		GoTween tween_text = Factory.CreateTween (crystal_num.TextNode, 0.5f, temp_config_1.colorProp("color", Color.white, false));
		// Recycle returns a fresh config object so the same variable can build the next tween.
		temp_config_1 =Factory.Recycle (temp_config_1);
		GoTween tween_text_2 = Factory.CreateTween (crystal_num.TextNode, 0.5f, temp_config_1.colorProp("color", defaultCrystalNumColor, false));
		GoTweenChain chain = Factory.CreateTweenChain ().append (tween_text).append (tween_text_2);

		crystal_num.scale = 3f;
		temp_config_1 =Factory.Recycle (temp_config_1);
		GoTween tween_scale = Factory.CreateGoTo (crystal_num, 0.5f, temp_config_1
		                               .floatProp("scale", 1.1f, false)
		                               .setEaseType(GoEaseType.BounceOut));

		tween_scale.setOnCompleteHandler((AbstractGoTween obj) =>
		                                 {
			Go.killAllTweensWithTarget (crystal_num);
		});
		
		GoTweenFlow tf = Factory.CreateTweenFlow();
		tf.insert (0, tween_scale);
		tf.insert (0, chain);
		tf.play ();

		temp_config_1.returnToPool();
	}
	
	/// <summary>
	/// Writes the crystal count from the bag and lays the counters out left to right with 5 pixel
	/// gaps; e.g. crystal icon 40 wide and number 30 wide put the number's centre at 40 + 5 + 15 =
	/// 60 and the star at 60 + 15 + 5 = 80. Any failure, such as a missing object or text that is
	/// not a number, is logged and the rest skipped.
	/// </summary>
	private void ModifyCollectElementPosition(bool animation)
	{
		
		try {
			float gap = 5.0f;
			UIText crystalNum =(UIText) UICollectInfo.GetObjectByName("crystal_num");
			foreach (ItemData item in UserData.Instance.data.bag_data.ItemList) {
				if (item.id == (uint)ItemList.CRYSTAL) {
					// The animation plays only when the bag's count is larger than the number now
					// shown.
					if(animation && item.count > Convert.ToInt32(crystalNum.Text)){
						CrystalAnimation();
					}
					crystalNum.Text = item.count.ToString();
					break;
				}
			}
			crystalNum.x = UICollectInfo.GetObjectByName("crystal").Bound.width + gap + crystalNum.Bound.width / 2;
			
			UISprite star =(UISprite) UICollectInfo.GetObjectByName("star");
			star.x = crystalNum.x + crystalNum.Bound.width / 2 + gap;
			UIText starNum =(UIText) UICollectInfo.GetObjectByName("star_num");
			starNum.Text = UserData.Instance.data.bag_data.CalculateStarNumber().ToString();
			starNum.x = star.x + star.Bound.width + gap;

		} catch (Exception e) {
			DebugUtils.LogWarningException(e);
		}
	}
	
	/// <summary>
	/// The hint starts only on the news view after the tutorial, with fewer than 5 nub touches so
	/// far, no touch since the last reset, no hint running and more than 5 s idle.
	/// </summary>
	public override void Update()
	{		
		// auto fade to right
		if (m_ActiveContentView.GetType() == typeof(NewsMenu) 
		    && UserData.Instance.data.UITutorialState  == (int)TutorialStateType.DONE 
		    && UserData.Instance.data.TouchSlideNum < 5 
		    && !isSlideClick 
		    && !isSlideScale 
		    && (Time.time - lastWaitSlideTime)>WAIT_TIME) {

			isSlideScale = true;
			FingerFadeRight();
		}

		// Frames in about half a second; with a fixed step of 0.02 s this is 25, and the Max keeps
		// it at least 1 when the step exceeds 0.5 s.
		int interval = Math.Max((int)(0.5f / Time.fixedDeltaTime), 1);
		if (Time.frameCount % interval == 0) {
			UICollectInfo.MakeVisible(true);
			ModifyCollectElementPosition(true);
		}
		
		if (m_SlidingMenu != null) {
			// Mask alpha grows as the menu opens: x -240 gives 0, x -120 gives 0.25, x 0 gives
			// 0.5.
			m_SlidingMenu.SetAlphaOfContentMask((1-Mathf.Abs(m_MainFrameView.x/240f))*0.5f);
		}
		
		if (m_ContentView != null) {
			// Reduces to minus the frame's x, so -240 gives 240 and 0 gives 0, making the sum with
			// the frame's x always 0.
			m_ContentView.x = -(m_MainFrameView.x + 240) + 240;
		}
	}

	public void RegisterPostponedExecution(UIFrame.HandlePostponedExecutionDelegate callback) {
		if (m_MainFrame != null) {
			m_MainFrame.HandlePostponedExecutionEvent += callback;
		}
	}
	
	public void UnRegisterPostponedExecution(UIFrame.HandlePostponedExecutionDelegate callback) {
		if (m_MainFrame != null) {
			m_MainFrame.HandlePostponedExecutionEvent -= callback;
		}
	}
	
	/// <summary>
	/// Besides the drag flag, shows or hides the nub and its glow so the handle is visible only
	/// while dragging is allowed.
	/// </summary>
	public void EnableSlidingMenu(bool enable) {
		m_EnableSlidingMenu = enable;
		
		if (m_SlideIndicator != null) {
			m_SlideIndicator.isVisible = enable;
		}
		
		if (m_SlideEffectSprite != null) {
			m_SlideEffectSprite.isVisible = enable;
		}
	}
	
	public override void Pause()
	{
		if (m_ActiveContentView != null) {
			m_ActiveContentView.Pause();
		}
		
		base.Pause();
	}
	
	public override void Resume()
	{
		if (m_ActiveContentView != null) {
			m_ActiveContentView.Resume();
		}
		// Logs in again on resume, and the completion callback clears IsGetBonusData.
		LoginManager.Instance.PerformLogin(null, () => {
			LoginManager.Instance.IsGetBonusData = false;	
		});
		base.Resume();
	}

	/// <summary>
	/// Pixels the hint sprite travels right from its base position.
	/// </summary>
	const float auto_slide_move =70;
	/// <summary>
	/// Hint timeline: fade in over 0 to 0.2 s, slide right by auto_slide_move over 0.3 to 0.8 s,
	/// fade to 0.3 over 1 to 1.3 s. On completion the sprite is hidden and reset to its base x, and
	/// the idle timer restarts so the hint can repeat 5 s later.
	/// </summary>
	private void FingerFadeRight()
	{
		GoTweenFlow tf =Factory.CreateTweenFlow ();

		// preload
		if(scaleSlide != null)
		{
			scaleSlide.isVisible =true;
			scaleSlide.alpha =0;
			tf.autoRemoveOnComplete =true;
			tf.insert(0f,Factory.CreateGoTo(scaleSlide,0.2f,Configs.Alpha2One));
			
			// slide
			GoTweenConfig conf =Factory.PopConfig ();
			conf.floatProp("alpha",0.3f,false).setEaseType(GoEaseType.QuadInOut);
			tf.insert(1,Factory.CreateGoTo(scaleSlide,0.3f,conf));
			Factory.PushConfig(conf);
			conf =Factory.PopConfig();
			conf.floatProp("x",baseScaleSlide.x+auto_slide_move,false).setEaseType(GoEaseType.QuadInOut);
			tf.insert(0.3f,Factory.CreateGoTo(scaleSlide,0.5f,conf));
			tf.setOnCompleteHandler((AbstractGoTween obj) =>
			                        {
				scaleSlide.isVisible =false;
				scaleSlide.x =baseScaleSlide.x;
				lastWaitSlideTime = Time.time;
				isSlideScale = false;
			});
			tf.play ();
			Factory.PushConfig (conf);
		}
	}
}
