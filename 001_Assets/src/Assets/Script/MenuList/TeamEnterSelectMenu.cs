/*
 * Shows a hub with three entries, team selection, perks and tardis. Each entry switches the
 * parent's content view with a right-slide fade and closes the sliding menu. Start loads the
 * layout, hooks OnBack to the back button and sets the "new" badges from saved user data, and End
 * unhooks OnBack. Entering team or tardis first advances a matching tutorial state, and entering
 * perks starts the perk tutorial if it has not been passed.
 */
using UnityEngine;
using AdAgent;
using GalriVo.Store;
using GalriVo.UIFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.UITutorial;

/// <summary>
/// This menu is showed for select other menu.
/// </summary>
public class TeamEnterSelectManu : ContentView
{
	/// <summary>
	/// Initializes a new instance of the <see cref="TeamEnterSelectManu"/> class.
	/// </summary>
	public TeamEnterSelectManu(MainFrameScene parent) : base(parent)
	{
		// Registers with UIEventBinder under its own name before Start loads the layout.
		UIEventBinder.Register ("TeamEnterSelectManu", this);
	}

	public override bool Start()
	{
		// On load failure this returns false without calling base.Start, registering the back
		// handler or setting badges.
		if (LoadFromFile("UI/UIPerk/TeamEnterSelectLayout", false))
		{
			base.Start ();
            // Paired with UnRegister in End so the back handler does not stay hooked after the
            // view ends.
            UIBackButtonManager.Register(OnBack);

            // Badges are set once here; the empty Update never refreshes them.
            ShowPerkNew();
            ShowTardisNew();

            return true;
		}
		return false;
	}
	
	public override void UIModifyByResolution (SceneManager.ScreenType now_resolution)
	{
		// Only the TYPE_0_56 screen type moves anything: the title goes to x 320 with offset -25
		// from the top, and the back bar to x 0 with offset 10 from the bottom, both through
		// GetPositionByScreen. Other types keep the layout's positions.
		if (now_resolution == SceneManager.ScreenType.TYPE_0_56) 
		{
			float bottom = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Bottom , 10);
			float top = SceneManager.instance.GetPositionByScreen(SceneManager.SceneVerticalAlign.Top , -25);

			GetObjectByPath("menu_title").SetPosition(320, top);
			GetObjectByPath("back_bar").SetPosition(0, bottom);
		}
	}

	public override void End ()
	{
		UIBackButtonManager.UnRegister(OnBack);
		base.End();
	}
	
	/// <summary>
	/// Called every frame.
	/// </summary>
	public override void Update()
    {
    }


    /* check perk have new */
    private void ShowPerkNew()
    {
        // Same rules as the perk check in SlidingMenu: skip the doctor bag, require a finished
        // season for seasonal bags, and count only the companion among bags without a season. This
        // version only turns the badge on and never hides it first.
        for (int i = 0; i < 4; i++)
        {
            if (i == (int)PerkBagData.BAG_TYPE.DOCTOR)
                continue;
            string season = PerkData.GetSeasonString(i);
            if (season != string.Empty)
            {
                if (UserData.Instance.data.levelProgressData.IsFinishedSeason(season))
                {
                    if (UserData.Instance.data.newPerkRegister.CheckPerkHaveNew(i))
                    {
                        GetObjectByPath("perk_select.new").MakeVisible(true);
                        break;
                    }
                }
            }
            else
            {
                if (i == (int)PerkBagData.BAG_TYPE.COMPANION)
                {
                    if (UserData.Instance.data.newPerkRegister.CheckPerkHaveNew(i))
                    {
                        GetObjectByPath("perk_select.new").MakeVisible(true);
                        break;
                    }
                }
            }
        }

    }

    /* check tardis have new unit */
    public void ShowTardisNew()
    {
        // Hidden first so the badge clears once no unit carries the new mark.
        GetObjectByPath("tardis.new").MakeVisible(false);
        foreach (UnitData l_unit in UserData.Instance.data.bag_data.DoctorUnit)
        {
            if (l_unit.new_logo_data.new_tardis_unit)
            {
                GetObjectByPath("tardis.new").MakeVisible(true);
                return;
            }
        }

        foreach (UnitData l_unit in UserData.Instance.data.bag_data.CompanionUnit)
        {
            if (l_unit.new_logo_data.new_tardis_unit)
            {
                GetObjectByPath("tardis.new").MakeVisible(true);
                return;
            }
        }
    }

    /// <summary>
    /// Changes the view to the team menu.
    /// </summary>
    /// <param name="receiver">Receiver.</param>
    [UIMethod("ChangeViewToTeam")]
    public void ChangeViewToTeam( UIObject receiver )
    {
        if (m_Parent != null)
        {
            // Advance the running tutorial
            if (m_Parent.UITutorialContext != null)
            {
                // The as cast tests the tutorial's current state; only a TeamSelectTutorial is
                // told to advance, and this happens before the view changes.
                if (m_Parent.UITutorialContext.State as TeamSelectTutorial != null)
                {
                     ((TeamSelectTutorial)m_Parent.UITutorialContext.State).ChangeViewToTeamSelect();
                }
            }

            m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
            MainFrameSceneSwitchToView(new TeamSelectionMenu(m_Parent, false));
            m_Parent.HideSlidingMenu();
            m_Parent.EnableSlidingMenu(true);
        }
    }

    /// <summary>
    /// Changes the view to the perk menu.
    /// </summary>
    /// <param name="receiver">Receiver.</param>
    [UIMethod("ChangeViewToPerk")]
    public void ChangeViewToPerk( UIObject receiver )
    {
        if (m_Parent != null)
        {
            // Start the perk tutorial if not passed yet
            if (UserData.Instance.data.PassPerkTutorial == false)
            {
                // The tutorial frame is added before the perk view is switched in.
                PerkTutorial l_tutorial = new PerkTutorial(m_Parent);
                l_tutorial.AddThisFrameToMainframe();
            }

            m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
            MainFrameSceneSwitchToView(new PerkSkillMenu(m_Parent));
            m_Parent.HideSlidingMenu();
            m_Parent.EnableSlidingMenu(true);
        }
    }

    /// <summary>
    /// Changes the view to the tardis menu.
    /// </summary>
    /// <param name="receiver">Receiver.</param>
    [UIMethod("ChangeViewToTardis")]
    public void ChangeViewToTardis( UIObject receiver )
    {
        if (m_Parent != null)
        {
            // Advance the running tutorial
            if (m_Parent.UITutorialContext != null)
            {
                // Same pattern for TardisTutorial; any other tutorial state is left untouched.
                if (m_Parent.UITutorialContext.State as TardisTutorial != null)
                {
                    ((TardisTutorial)m_Parent.UITutorialContext.State).ChangeViewToGoToTardis();
                }
            }

            m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.TRANSLATE_ALPHA_RIGHT_FADE;
            MainFrameSceneSwitchToView(new BagDoctorMenu(m_Parent));
            m_Parent.HideSlidingMenu();
            m_Parent.EnableSlidingMenu(true);
        }
    }

    /// <summary>
    /// Raises the back event.
    /// </summary>
    /// <param name="receiver">Receiver.</param>
    [UIMethod("OnBack")]
    public void OnBack(UIObject receiver)
    {
        if (m_Parent != null)
        {
            // The first press closes an open sliding menu; only when the menu is already hidden
            // does back leave for NewsMenu with a fade.
            if (UserData.Instance.isSlidingMenuHidden == false)
            {
                m_Parent.HideSlidingMenu();
            }
            else
            {
                m_Parent.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.ALPHA_FADE;
                MainFrameSceneSwitchToView(new NewsMenu(m_Parent));
                m_Parent.HideSlidingMenu();
                m_Parent.EnableSlidingMenu(true);
            }
        }
    }
}
