using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.Utility.Tools;

// The credits, opened from the options' app info: they roll up the page, again and again, until the player goes back
// to the options.
public class CreditsMenu : ContentView
{
	const float ROLL_SPEED = 40f;
	const float ROLL_BOTTOM = 120f;
	const float ROLL_TOP = 860f;

	UIObject m_Credits;
	float m_CreditsHeight;

	public CreditsMenu(MainFrameScene parent) : base(parent)
	{
		UIEventBinder.Register("CreditsMenu", this);
	}

	public override bool Start()
	{
		if (LoadFromFile("UI/CreditsMenu/CreditsLayout", false))
		{
			base.Start();
			m_Credits = GetObjectByName("credits");
			m_CreditsHeight = m_Credits.Bound.height;
			m_Credits.y = ROLL_BOTTOM;
			UIBackButtonManager.Register(OnBack);
			return true;
		}
		return false;
	}

	public override void UIModifyByResolution(SceneManager.ScreenType now_resolution)
	{
		if (now_resolution == SceneManager.ScreenType.TYPE_0_56)
		{
			float bottom = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom, 10f);
			float top = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top, -25f);
			GetObjectByPath("menu_title").SetPosition(320f, top);
			GetObjectByPath("back_bar").SetPosition(0f, bottom);
		}
	}

	public override void End()
	{
		UIBackButtonManager.UnRegister(OnBack);
		base.End();
	}

	// The lines hang below the credits' origin: once the last one has passed the top, they start again from the bottom.
	public override void Update()
	{
		if (m_Credits == null)
		{
			return;
		}

		m_Credits.y += ROLL_SPEED * Time.deltaTime;
		if (m_Credits.y - m_CreditsHeight > ROLL_TOP)
		{
			m_Credits.y = ROLL_BOTTOM;
		}
	}

	[UIMethod("OnBack")]
	public void OnBack(UIObject receiver)
	{
		if (m_Parent == null)
		{
			return;
		}

		if (!UserData.Instance.isSlidingMenuHidden)
		{
			m_Parent.HideSlidingMenu();
			return;
		}

		m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.ALPHA_FADE;
		MainFrameSceneSwitchToView(new OptionsMenu(m_Parent));
		m_Parent.HideSlidingMenu();
		m_Parent.EnableSlidingMenu(true);
	}
}
