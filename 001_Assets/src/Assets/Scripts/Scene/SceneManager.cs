using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.MonkeyFramework;

/// <summary>
/// The game's start component, on the only GameObject of the game. It measures the screen, loads the save and shows
/// LogoScene; then it swaps the scenes on Futile's stage, places them by the alignment the scenes ask for, runs the
/// back key each frame and hands the scenes the application's pause/resume and GUI calls; a pause saves to the cloud
/// when the last such save is old enough (UserData.ShouldPerformCloudSaveOnPause).
/// Scenes update themselves (they hook Futile's SignalUpdate): the manager never calls their Update.
/// </summary>
public class SceneManager : MonoBehaviour
{
	public enum ScreenType
	{
		TYPE_0_56,		// 16:9 (640 x 1136 points)
		TYPE_OTHER,		// 2:3, 3:4
	}

	public enum SceneHorizonalAlign
	{
		Left,
		Center,
		Right,
	}

	public enum SceneVerticalAlign
	{
		Top,
		Center,
		Bottom,
	}

	// The frame the scenes are laid out in, in stage points.
	public const float DesignWidth = 640f;
	public const float DesignHeight = 960f;

	// Width / height below which a screen is taken for 16:9 (0.5625); 2:3 is 0.667.
	private const float TallScreenRatio = 0.6f;

	private static SceneManager m_Instance = null;

	private Scene m_CurrentScene = null;
	private SceneHorizonalAlign m_HorizonalAlign = SceneHorizonalAlign.Center;
	private SceneVerticalAlign m_VerticalAlign = SceneVerticalAlign.Center;
	private ScreenType m_DeviceType = ScreenType.TYPE_OTHER;
	private float m_DeviceScreenWidth = DesignWidth;
	private float m_DeviceScreenHeight = DesignHeight;
	private float m_SceneOffsetX = 0f;
	private float m_SceneOffsetY = 0f;
	private float m_SceneUIOffsetY = 0f;

	private readonly Dictionary<Type, MethodInfo> m_GUIHooks = new Dictionary<Type, MethodInfo>();

	public static SceneManager instance
	{
		get { return m_Instance; }
	}

	public Scene currentScene
	{
		get { return m_CurrentScene; }
	}

	public ScreenType DeviceType
	{
		get { return m_DeviceType; }
	}

	// The screen in stage points.
	public float deviceScreenWidth
	{
		get { return m_DeviceScreenWidth; }
	}

	public float deviceScreenHeight
	{
		get { return m_DeviceScreenHeight; }
	}

	// Where the current scene's origin is on the stage: scene positions plus these are stage positions.
	public float sceneOffsetX
	{
		get { return m_SceneOffsetX; }
	}

	public float sceneOffsetY
	{
		get { return m_SceneOffsetY; }
	}

	// How far a centred UI frame sits above the current scene's origin (0 for centred scenes such as MainFrameScene).
	public float sceneUIOffsetY
	{
		get { return m_SceneUIOffsetY; }
	}

	void Awake()
	{
		m_Instance = this;

		// The game's data and layouts write decimals with a dot, whatever the language the phone is set to.
		System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

		// Futile sets itself up on first use: the stage is the screen, origin bottom-left, in points.
		FScreen screen = Futile.screen;
		m_DeviceScreenWidth = screen.width;
		m_DeviceScreenHeight = screen.height;
		m_DeviceType = (m_DeviceScreenWidth / m_DeviceScreenHeight < TallScreenRatio) ? ScreenType.TYPE_0_56 : ScreenType.TYPE_OTHER;

		// Offsets must be ready before Start places LogoScene.
		setSceneAlign(m_HorizonalAlign, m_VerticalAlign);
	}

	void Start()
	{
		UserData.Instance.CreateNewOrLoad(false);

		// The store's billing service is bound once, at the start of the app.
		GalriVo.InAppPurchase.IAPBindingsAndroid.init(GalriVo.DoctorWho.Config.AppInformation.GOOGLE_PLAY_PUBLIC_KEY);

		goScene(new LogoScene());
	}

	void Update()
	{
		UIBackButtonManager.Update();
		// Not clamped here, so it keeps going below zero.
		UserData.DelayBeforeNextCloudSaveOnPause -= Time.deltaTime;
	}

	void OnGUI()
	{
		if (m_CurrentScene != null)
		{
			MethodInfo hook = GetGUIHook(m_CurrentScene.GetType());
			if (hook != null)
			{
				hook.Invoke(null, null);
			}
		}

		// Runs even when no scene is set.
		MonkeyBuilder.onGUI();
	}

	void OnApplicationPause(bool paused)
	{
		// Pauses before the first scene exists neither pause anything nor trigger a cloud save.
		if (m_CurrentScene == null)
		{
			return;
		}

		if (paused)
		{
			m_CurrentScene.Pause();
			UserData.ShouldPerformCloudSaveOnPause();
		}
		else
		{
			m_CurrentScene.Resume();
		}
	}

	void OnDestroy()
	{
		// Only the current instance clears the static, so a stale copy's destruction leaves a
		// newer instance in place.
		if (m_Instance == this)
		{
			m_Instance = null;
		}
	}

	/// <summary>
	/// Ends and removes the current scene, then puts the next one in its place on the stage, at the current
	/// alignment, and starts it. When it returns, the next scene is started and is the current scene.
	/// </summary>
	public void goScene(Scene next)
	{
		FStage stage = Futile.stage;
		Scene previous = m_CurrentScene;
		int index = 0;

		if (previous != null)
		{
			// The old scene is ended while it is still on the stage.
			previous.End();

			// The next scene takes the old one's depth: overlays added to the stage stay in front.
			index = IndexOnStage(stage, previous);
			stage.RemoveChild(previous);
		}

		// Set before Start, so the new scene already is currentScene in its Start, and a goScene
		// called from there replaces it.
		m_CurrentScene = next;
		next.SetPosition(m_SceneOffsetX, m_SceneOffsetY);
		stage.AddChildAtIndex(next, index);
		next.Start();
	}

	/// <summary>
	/// Sets where the scenes sit on the screen when it is larger than the 640 x 960 frame; the current scene moves
	/// now, the next ones are placed so by goScene.
	/// </summary>
	public void setSceneAlign(SceneHorizonalAlign horizonal, SceneVerticalAlign vertical)
	{
		m_HorizonalAlign = horizonal;
		m_VerticalAlign = vertical;

		// Negative when the screen is smaller than the frame; centring then crops both sides
		// equally.
		float spareWidth = m_DeviceScreenWidth - DesignWidth;
		float spareHeight = m_DeviceScreenHeight - DesignHeight;

		switch (horizonal)
		{
			case SceneHorizonalAlign.Left:
				m_SceneOffsetX = 0f;
				break;
			case SceneHorizonalAlign.Right:
				m_SceneOffsetX = spareWidth;
				break;
			default:
				m_SceneOffsetX = spareWidth * 0.5f;
				break;
		}

		switch (vertical)
		{
			case SceneVerticalAlign.Bottom:
				m_SceneOffsetY = 0f;
				break;
			case SceneVerticalAlign.Top:
				m_SceneOffsetY = spareHeight;
				break;
			default:
				m_SceneOffsetY = spareHeight * 0.5f;
				break;
		}

		// The gap between a centred frame and the scene's origin. On a 640 x 1136 screen,
		// spareHeight is 176: Top gives 88 - 176 = -88, Bottom gives 88 - 0 = 88, and Center gives
		// 0.
		m_SceneUIOffsetY = spareHeight * 0.5f - m_SceneOffsetY;

		if (m_CurrentScene != null)
		{
			m_CurrentScene.SetPosition(m_SceneOffsetX, m_SceneOffsetY);
		}
	}

	/// <summary>
	/// The y, in the current scene's coordinates, of the screen's top, centre or bottom edge, plus offset.
	/// </summary>
	public float GetPositionByScreen(SceneVerticalAlign align, float offset)
	{
		float screenY;
		switch (align)
		{
			case SceneVerticalAlign.Top:
				screenY = m_DeviceScreenHeight;
				break;
			case SceneVerticalAlign.Bottom:
				screenY = 0f;
				break;
			default:
				screenY = m_DeviceScreenHeight * 0.5f;
				break;
		}

		// Example: on a 1136-point screen with centred scenes, sceneOffsetY is 88, so Top with
		// offset 0 gives 1136 - 88 = 1048.
		return screenY - m_SceneOffsetY + offset;
	}

	private static int IndexOnStage(FStage stage, FNode node)
	{
		for (int i = 0; i < stage.GetChildCount(); ++i)
		{
			if (stage.GetChildAt(i) == node)
			{
				return i;
			}
		}

		// Not found: the count, so the next scene is added in front of everything.
		return stage.GetChildCount();
	}

	// A scene's IMGUI drawing is its static onGUI(), where it has one (LoadingScene, MainFrameScene, SelectLevelScene...).
	private MethodInfo GetGUIHook(Type sceneType)
	{
		MethodInfo hook;
		if (!m_GUIHooks.TryGetValue(sceneType, out hook))
		{
			hook = sceneType.GetMethod("onGUI", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
			// A missing hook is cached as null too, so each scene type is looked up only once.
			// Only a public static onGUI without parameters counts.
			m_GUIHooks[sceneType] = hook;
		}

		return hook;
	}
}
