using UnityEngine;
using GalriVo.Text;
using GalriVo.UIFramework;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Text;
using GalriVo.Utility.Tools;

namespace GalriVo.UITutorial
{
	// The TARDIS guide, after the team selection's: from the team hub into the TARDIS (the collection), to the
	// companions, one companion's attributes and its profile; then the UI tutorial is complete (FinalState). Each
	// step darkens the main frame but for the control to tap (the main frame's left/right/top/bottom mask objects, as
	// the team selection's guide does), once the page holding it is shown; the pages report
	// the taps (ChangeViewToGoToTardis, ShowCompanionPage, ShowAttributePage, ShowProfilePage).
	public class TardisTutorial : State
	{
		const string TAP_TARDIS = "id_uitutorial_tardis_tap_tardis";
		const string TAP_COMPANION = "id_uitutorial_tardis_tap_companion";
		const string TAP_UNIT = "id_uitutorial_tardis_tap_unit";
		const string TAP_PROFILE = "id_uitutorial_tardis_tap_profile";
		const string COMPLETE = "id_uitutorial_tardis_complete";

		const float BOX_FADE_TIME = 0.1f;
		const int BOX_TEXT_WIDTH = 30;
		const float DIALOG_HIGH_Y = 700f;
		const float DIALOG_LOW_Y = 200f;

		enum Step
		{
			None,
			Tardis,
			Companion,
			Unit,
			Profile,
			Complete,
		}

		Step m_Step = Step.None;
		bool m_StepShown;
		bool m_IsOK;
		UIObject m_Dialog;

		public TardisTutorial(TutorialContext context) : base(context)
		{
			UIEventBinder.Register(typeof(TardisTutorial).FullName, this);
			Start();
		}

		public override bool Start()
		{
			if (LoadFromFile("UI/UITutorial/TardisLayout", false))
			{
				// set position right
				x += 240;

				m_Dialog = GetObjectByName("dialog_frame");
				m_Dialog.alpha = 0f;
				m_Dialog.isVisible = false;

				UserData.Instance.data.UITutorialState = (int)TutorialStateType.TARDIS;
				UserData.Instance.Save(false);

				UIBackButtonManager.EnableBackButton(false);
				context.AddContentFromMainFrame(this);
				return true;
			}
			return false;
		}

		public override void Handle()
		{
			// Resumed at start-up, the guide first takes the player to the team hub.
			if (!(context.MainFrame.ActiveContentView is TeamEnterSelectManu))
			{
				context.MainFrame.SlidingViewMenu.TeamDelegator(null);
			}
			GoToStep(Step.Tardis);
		}

		public override void SwitchState()
		{
			UIBackButtonManager.UnRegister(OnOK);
			UIBackButtonManager.EnableBackButton(true);
			ClearMask();
			context.MainFrame.SetEnableSlidingMenu = true;

			//change state
			context.StateType = TutorialStateType.COMPLETE;
			context.RemoveContentFromMainFrame();
			context.State = new FinalState(context);
			context.HaveActive = false;
		}

		public override void HandleAddedToStage()
		{
			base.HandleAddedToStage();
			Futile.instance.SignalUpdate += Update;
		}

		public override void HandleRemovedFromStage()
		{
			Futile.instance.SignalUpdate -= Update;
			base.HandleRemovedFromStage();
		}

		public void ChangeViewToGoToTardis()
		{
			if (m_Step == Step.Tardis)
			{
				GoToStep(Step.Companion);
			}
		}

		public void ShowCompanionPage()
		{
			if (m_Step == Step.Companion)
			{
				GoToStep(Step.Unit);
			}
		}

		public void ShowAttributePage()
		{
			if (m_Step == Step.Unit)
			{
				GoToStep(Step.Profile);
			}
		}

		public void ShowProfilePage()
		{
			if (m_Step == Step.Profile)
			{
				GoToStep(Step.Complete);
			}
		}

		void GoToStep(Step step)
		{
			ClearMask();
			Go.killAllTweensWithTarget(m_Dialog);
			m_Dialog.alpha = 0f;
			m_Dialog.isVisible = false;
			m_Step = step;
			m_StepShown = false;
		}

		// A step shows once its page is in place (after the page switch's animation).
		void Update()
		{
			if (m_StepShown || m_Step == Step.None || MainFrameScene.IsContentViewAnimating)
			{
				return;
			}

			if (m_Step == Step.Complete)
			{
				ShowDialog(COMPLETE, DIALOG_LOW_Y, true);
				m_IsOK = true;
				UIBackButtonManager.Register(OnOK);
				UIBackButtonManager.EnableBackButton(true);
				m_StepShown = true;
				return;
			}

			UIObject target = FindTarget();
			if (target == null)
			{
				return;
			}

			UnityEngine.Rect hole = ToMaskRect(target.Bound);
			UIObject frameView = context.MainFrame.MainFrameView;
			CreateRectMask(frameView.GetObjectByName("left"), frameView.GetObjectByName("right"),
				frameView.GetObjectByName("top"), frameView.GetObjectByName("bottom"), hole);
			context.MainFrame.SetEnableSlidingMenu = false;

			// the dialog keeps clear of the control to tap
			ShowDialog(StepText(), hole.y + hole.height / 2f > 480f ? DIALOG_LOW_Y : DIALOG_HIGH_Y, false);
			m_StepShown = true;
		}

		UIObject FindTarget()
		{
			ContentView view = context.MainFrame.ActiveContentView;
			switch (m_Step)
			{
			case Step.Tardis:
				return view is TeamEnterSelectManu ? view.GetObjectByPath("tardis") : null;
			case Step.Companion:
				return view is BagDoctorMenu ? view.GetObjectByPath("menu_option.tab_companion") : null;
			case Step.Unit:
				return view is BagDoctorMenu ? view.GetObjectByPath("tab_switch_view.item_list") : null;
			case Step.Profile:
				BagUnitBackgroundLayout layout = view as BagUnitBackgroundLayout;
				return (layout != null && layout.Tab != null) ? layout.Tab.GetTabObject(1) : null;
			}
			return null;
		}

		string StepText()
		{
			switch (m_Step)
			{
			case Step.Tardis:
				return TAP_TARDIS;
			case Step.Companion:
				return TAP_COMPANION;
			case Step.Unit:
				return TAP_UNIT;
			default:
				return TAP_PROFILE;
			}
		}

		// A stage rectangle in the space of the main frame's mask objects.
		UnityEngine.Rect ToMaskRect(UnityEngine.Rect bound)
		{
			UIObject left = context.MainFrame.MainFrameView.GetObjectByName("left");
			Vector2 min = left.StageToLocal(new Vector2(bound.xMin, bound.yMin));
			Vector2 max = left.StageToLocal(new Vector2(bound.xMax, bound.yMax));
			return new UnityEngine.Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}

		void ClearMask()
		{
			UIObject frameView = context.MainFrame.MainFrameView;
			frameView.GetObjectByName("left").RemoveAllObject();
			frameView.GetObjectByName("right").RemoveAllObject();
			frameView.GetObjectByName("top").RemoveAllObject();
			frameView.GetObjectByName("bottom").RemoveAllObject();
		}

		void ShowDialog(string textId, float y, bool withOK)
		{
			UIText text = m_Dialog.GetObjectByName("text") as UIText;
			text.Text = WordWrap.Wrap(Localization.GetString(textId), BOX_TEXT_WIDTH);
			m_Dialog.GetObjectByName("ok_button").MakeVisible(withOK);
			m_Dialog.y = y;
			m_Dialog.isVisible = true;
			Factory.CreateGoTo(m_Dialog, BOX_FADE_TIME, Configs.Alpha2One);
		}

		[UIMethod("OnOK")]
		public void OnOK(UIObject receiver)
		{
			if (m_IsOK)
			{
				m_IsOK = false;
				SwitchState();
			}
		}
	}
}
