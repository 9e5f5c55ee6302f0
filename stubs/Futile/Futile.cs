// Stand-in for Futile's Futile, FScreen and FutileException. Futile is made on first use (nobody calls Futile.Init):
// a MonoBehaviour on the player loop whose Update feeds the frame's touches to the touch manager (and the keyboard's
// text to the focused FTextbox), then raises
// SignalUpdate, and whose LateUpdate raises SignalLateUpdate. Screen 640 x 960 at resolution scale 1, stage origin
// bottom-left, so stage coordinates are screen pixels. PlayerLoop.Reset forgets it all.
using System;
using UnityEngine;

public class FutileException : Exception
{
	public FutileException(string message) : base(message)
	{
	}
}

public class FScreen
{
	public float width, height, halfWidth, halfHeight;

	public FScreen(float width, float height)
	{
		this.width = width;
		this.height = height;
		halfWidth = width / 2f;
		halfHeight = height / 2f;
	}
}

public class Futile : MonoBehaviour
{
	public delegate void FutileUpdateDelegate();

	static Futile s_Instance;
	static FStage s_Stage;
	static FScreen s_Screen;
	static FAtlasManager s_AtlasManager;
	static FTouchManager s_TouchManager;

	bool _shouldCollectNextUpdate;

	public event FutileUpdateDelegate SignalUpdate;
	public event FutileUpdateDelegate SignalLateUpdate;

	static Futile()
	{
		PlayerLoop.reset += Forget;
	}

	public static Futile instance { get { EnsureInit(); return s_Instance; } }
	public static FStage stage { get { EnsureInit(); return s_Stage; } }
	public static FScreen screen { get { EnsureInit(); return s_Screen; } }
	public static FAtlasManager atlasManager { get { EnsureInit(); return s_AtlasManager; } }
	public static FTouchManager touchManager { get { EnsureInit(); return s_TouchManager; } }
	public static FAtlasElement whiteElement { get { return atlasManager.GetElementWithName("Futile_White"); } }
	public static Color white { get { return Color.white; } }
	public static float resourceScaleInverse { get { return 1f; } }

	static void EnsureInit()
	{
		if (s_Instance == null)
			new GameObject("Futile").AddComponent<Futile>();
	}

	// The player loop calls it as the component is added: the first Futile (since a reset) becomes the instance,
	// with a new stage, screen, atlases and touch targets.
	void Awake()
	{
		if (s_Instance != null)
			return;
		s_Instance = this;
		s_Screen = new FScreen(Screen.width, Screen.height);
		s_AtlasManager = new FAtlasManager();
		s_AtlasManager.LoadImage("Futile_White", 16, 16);
		s_TouchManager = new FTouchManager();
		s_Stage = new FStage();
	}

	static void Forget()
	{
		s_Instance = null;
		s_Stage = null;
		s_Screen = null;
		s_AtlasManager = null;
		s_TouchManager = null;
	}

	public void ForceGarbageCollectionNextUpdate() { _shouldCollectNextUpdate = true; }

	void Update()
	{
		if (s_Instance != this)
			return;
		if (_shouldCollectNextUpdate)
		{
			_shouldCollectNextUpdate = false;
			GC.Collect();
		}
		s_TouchManager.Update();
		FTextbox.TakeKeyboardText();
		// A snapshot: handlers may add or remove handlers while it is raised.
		FutileUpdateDelegate handlers = SignalUpdate;
		if (handlers != null)
			handlers();
	}

	void LateUpdate()
	{
		FutileUpdateDelegate handlers = SignalLateUpdate;
		if (s_Instance == this && handlers != null)
			handlers();
	}
}
