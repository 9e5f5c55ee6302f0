/*
 * Shows the startup logo layout, fades its logo sprites in two timed groups with one tween flow,
 * then places edge sprites on the stage and switches to EntryScene. Start loads the layout, runs
 * AnimateLogo (which may first swap the logo.evledex image by screen size), attaches the frame and
 * starts TVEpisodeDataLoader loading. End unloads the images of the three logo sprites before the
 * base resource cleanup. Every step reaches the sprites through the same m_LogoFrame paths, so the
 * layout file must keep those names.
 */
using GalriVo.UIFramework;
using UnityEngine;
using GalriVo.Utility.Tools;
using GalriVo.Utility;
using GalriVo.Utility.GoKitTween;

public class LogoScene : Scene
{
	private UIFrame m_LogoFrame = null;
	/// <summary>
	/// Length of every fade in the flow, in seconds; it is also part of the second group's start
	/// time.
	/// </summary>
	private float m_FadingTime = 0.5f;
	/// <summary>
	/// Start time of the first fade group: logo.evledex fades out while logo.seed and logo.bearwfez
	/// fade in.
	/// </summary>
	private float m_EVLEDEXDelayTime = 2.5f;
	/// <summary>
	/// Pause between the end of the first group and the start of the second: 2.5 + 0.5 + 1.5 = 4.5
	/// seconds.
	/// </summary>
	private float m_SeedDelayTime = 1.5f;

	public LogoScene() : base()
	{
		// Registers this instance with UIEventBinder under the name "LogoScene".
		UIEventBinder.Register("LogoScene", this);
	}

	public override void Start()
	{
		base.Start();
		m_LogoFrame = new UIFrame();

		// If the layout fails to load, no animation runs and the scene never moves on.
		if (m_LogoFrame.LoadFromFile("UI/LogoMenu/LogoMenu"))
		{
			AnimateLogo();
			AddChild(m_LogoFrame);
			TVEpisodeDataLoader.StartLoad();
		}
	}

	public override void End()
	{
		// Only UISprite objects carry an ImageSource to unload; a missing object or one of another
		// type is skipped.
		var uiSprite = m_LogoFrame.GetObjectByPath("logo.evledex") as UISprite;
		if (uiSprite != null)
			Futile.atlasManager.ActuallyUnloadAtlasOrImage(uiSprite.ImageSource,false);
		
		uiSprite = m_LogoFrame.GetObjectByPath("logo.seed") as UISprite;
		if (uiSprite != null)
			Futile.atlasManager.ActuallyUnloadAtlasOrImage(uiSprite.ImageSource,false);

		uiSprite = m_LogoFrame.GetObjectByPath("logo.bearwfez") as UISprite;
		if (uiSprite != null)
			Futile.atlasManager.ActuallyUnloadAtlasOrImage(uiSprite.ImageSource,false);

		// Runs after the per-image unloads and before base.End, which asks ResourceManager to trim
		// its cache.
		Futile.atlasManager.ForceUnloadResources();

		base.End();
	}

	protected void AnimateLogo()
	{
		CheckForReplaceEVLEDEXLogo();

		var evledexLogo = m_LogoFrame.GetObjectByPath("logo.evledex");
		var seedLogo = m_LogoFrame.GetObjectByPath("logo.seed");
		var bearLogo = m_LogoFrame.GetObjectByPath("logo.bearwfez");
		var back = m_LogoFrame.GetObjectByPath("logo.bg_color");

		// If logo.evledex or logo.seed is missing, no flow is built and the scene never moves on.
		if (evledexLogo != null && seedLogo != null)
		{
			var flow = GoKitTween.Factory.CreateTweenFlow();
			flow.id = 77777777;
			var fade1 = GoKitTween.Factory.CreateTween(evledexLogo, m_FadingTime, GoKitTween.Configs.Alpha2Zero);
			fade1.id = 100;
			var fade2 = GoKitTween.Factory.CreateTween(seedLogo, m_FadingTime, GoKitTween.Configs.Alpha2One);
			fade2.id = 101;
			var fade3 = GoKitTween.Factory.CreateTween(bearLogo, m_FadingTime, GoKitTween.Configs.Alpha2One);
			fade3.id = 102;
			var fade4 = GoKitTween.Factory.CreateTween(bearLogo, m_FadingTime, GoKitTween.Configs.Alpha2Zero);
			fade4.id = 103;
			var fade5 = GoKitTween.Factory.CreateTween(seedLogo, m_FadingTime, GoKitTween.Configs.Alpha2Zero);
			fade5.id = 104;
            var fade6 = GoKitTween.Factory.CreateTween(back, m_FadingTime, GoKitTween.Configs.Alpha2Zero);
			fade6.id = 105;

			// Each tween in the flow starts at its inserted time. fade1 to fade3 run from 2.5 to
			// 3.0 s, and fade4 to fade6 run from 4.5 to 5.0 s.
			flow.insert(m_EVLEDEXDelayTime, fade1).insert(m_EVLEDEXDelayTime, fade2).insert(m_EVLEDEXDelayTime, fade3).insert(
				m_EVLEDEXDelayTime + m_FadingTime + m_SeedDelayTime, fade4).insert(m_EVLEDEXDelayTime + m_FadingTime + m_SeedDelayTime, fade5).insert(m_EVLEDEXDelayTime + m_FadingTime + m_SeedDelayTime,fade6);

			// Runs once the whole flow ends, at about 5.0 s.
			flow.setOnCompleteHandler(
				(tween)=> {

					float bclWidth = 43;
                    float bclHeight = 1024;
                    float whiteWidth = 320;

                    string evledex_left      = "UI/Resources/MegaTextures/ipad_r";
                    string evledex_right     = "UI/Resources/MegaTextures/ipad_r";


                    Futile.atlasManager.LoadImage(evledex_left);
					// The sprites made here are added to Futile.stage, not to this scene, so they
					// are not children of LogoScene.
					FSprite evledexLeft = new FSprite(evledex_left);
					evledexLeft.anchorX = 0;
					evledexLeft.anchorY = 0.5f;
					evledexLeft.SetPosition(0, 480);
					evledexLeft.width = bclWidth;
					evledexLeft.height = bclHeight;
					// Flipping scaleX while anchorX is 0 mirrors the strip so it extends left of x
					// 0. It sits beside the black cover, which spans -320 to 0.
					evledexLeft.scaleX = -evledexLeft.scaleX;
					FSprite hideLeft = new FSprite(Futile.whiteElement);
					hideLeft.color = Color.black;
					hideLeft.SetPosition(-whiteWidth, 480);
					hideLeft.width = whiteWidth;
					hideLeft.height = bclHeight;
					hideLeft.anchorX = 0;
					hideLeft.anchorY = 0.5f;
					Futile.stage.AddChild(hideLeft);
					Futile.stage.AddChild(evledexLeft);

					Futile.atlasManager.LoadImage(evledex_right);
					FSprite evledexRight = new FSprite(evledex_right);
					evledexRight.width = bclWidth;
					evledexRight.height = bclHeight;
					evledexRight.anchorX = 0;
					evledexRight.anchorY = 0.5f;
					// This mirrors the left side: the strip starts at x 640 and extends right, and
					// the black cover spans 640 to 960.
					evledexRight.SetPosition(640, 480);

					FSprite hideRight = new FSprite(Futile.whiteElement);
					hideRight.color = Color.black;
					hideRight.SetPosition(640, 480);
					hideRight.width = whiteWidth;
					hideRight.height = bclHeight;
					hideRight.anchorX = 0;
					hideRight.anchorY = 0.5f;
					Futile.stage.AddChild(hideRight);
					Futile.stage.AddChild(evledexRight);
					

					// go next scene
					SceneManager.instance.goScene(new EntryScene());
				}
				);
			flow.play();
		}
	}

	protected void CheckForReplaceEVLEDEXLogo()
	{
		var EVLEDEXLogo = m_LogoFrame.GetObjectByPath("logo.evledex") as UISprite;

		if (EVLEDEXLogo != null)
		{
			// Both dimensions must be multiples, and the first test wins. A 640x960 screen takes
			// this branch, while 768x1024 (768 % 320 = 128) falls to the next one. Any other size
			// keeps the layout's own image.
			if (Screen.width % 320 == 0 && Screen.height % 480 == 0)
			{
				// The image is loaded into the atlas manager before the sprite points at it.
				Futile.atlasManager.LoadImage("UI/Resources/MegaTextures/logo_evledex");
				EVLEDEXLogo.ImageSource = "UI/Resources/MegaTextures/logo_evledex";
				EVLEDEXLogo.SetRectSize(0, 0, 640, 960);
			}
			else if (Screen.width % 768 == 0 && Screen.height % 1024 == 0)
			{
				Futile.atlasManager.LoadImage("UI/Resources/MegaTextures/logo_evledex_ipad");
				EVLEDEXLogo.ImageSource = "UI/Resources/MegaTextures/logo_evledex_ipad";
				EVLEDEXLogo.SetRectSize(0,0,720,960);
			}
		}
	}

	/// <summary>
	/// Calls to this method are compiled only when at least one listed symbol is defined. It halves
	/// the scale of logo.evledex and rotates each logo it finds by 45 degrees.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG_ENABLE_PARTICLE_EMITER"), System.Diagnostics.Conditional("DEBUG_RUN_MONKEY"), System.Diagnostics.Conditional("SEED_DEBUG_LOAD_RECOVERY_FILE"), System.Diagnostics.Conditional("SEED_SKIP_UPGRADE_ANIM"), System.Diagnostics.Conditional("SEED_UI_EDITOR"), System.Diagnostics.Conditional("SEED_DEBUG"), System.Diagnostics.Conditional("CONTENT_SEED_INTERNAL"), System.Diagnostics.Conditional("SEED_ENABLE_DEBUG_MENU"), System.Diagnostics.Conditional("FACEBOOK_BETA"), System.Diagnostics.Conditional("FACEBOOK_DEV")]
	private void ModifyLogosForDebugBuilds()
	{
		var evledexLogo = m_LogoFrame.GetObjectByPath("logo.evledex") as UISprite;
		if ( evledexLogo != null )
		{
			evledexLogo.SetScale( new Vector2(0.5f, 0.5f) );
			evledexLogo.rotation = 45f;
		}

		var seedLogo = m_LogoFrame.GetObjectByPath("logo.seed");
		if ( seedLogo != null )
		{
			seedLogo.rotation = 45f;
		}

		var bearLogo = m_LogoFrame.GetObjectByPath("logo.bearwfez");
		if ( bearLogo != null )
		{
			bearLogo.rotation = 45f;
		}
	}

}
