/*
 * Continues the tutorial inside the team selection screen. It points the player to the team entry,
 * then to a team slot, then to a unit and finally to the done bar, before handing over to
 * TardisTutorial. Guidance uses a highlight built in the main frame's left, right, top and bottom
 * containers, plus pop and push rect animations. The local mask_list sprite is taken out and put
 * back as steps change. Handle and the tap handlers run the first steps, and the public methods
 * move the later ones along.
 */
using System.Collections.Generic;
using UnityEngine;
using GalriVo;
using GalriVo.Text;
using GalriVo.UIFramework;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Content;
using GalriVo.Utility.Text;

namespace GalriVo.UITutorial
{
	public class TeamSelectTutorial : State
	{
		const string TEAM_ENTER = "id_uitutorial_team_enter_team";
		const string GO_TEAM_SELECT = "id_uitutorial_team_select_go";
		const string CHECK_OK = "id_uitutorial_team_select_check_ok";
		const string TAP_TEAM = "id_uitutorial_team_select_tap_team";
		const string TAP_UNIT = "id_uitutorial_team_select_tap_unit";
		
		readonly string COMPLETE = "id_uitutorial_team_select_complete";

		const float FADE_TIME = 0.5f;
		const float BOX_FADE_TIME = 0.1f;
		/// <summary>
		/// Wrap width for dialog text in this state.
		/// </summary>
		const int BOX_TEXT_WIDTH = 30;

		/// <summary>
		/// IsEntryTeam and IsOK gate their tap handlers and are cleared on use. IsSelectComplete is
		/// only ever set, and is read back through GetSelectComplete.
		/// </summary>
		bool IsEntryTeam = false;
		bool IsOK = false;
		bool IsSelectComplete = false;
		
		/// <summary>
		/// Cached in Start because ShowTeamEnter and ShowSelectTeam clear mask_list;
		/// ChangeViewToTeamSelect and ExitTeamSelectView add this same sprite back.
		/// </summary>
		UISprite mask;
		/// <summary>
		/// Index 0 is the check dialog, whose child "text" receives each instruction; index 1 is
		/// its OK button.
		/// </summary>
		List<UIObject> team_dialog;

		public TeamSelectTutorial(TutorialContext context) : base(context)
		{
			UIEventBinder.Register(typeof(TeamSelectTutorial).FullName, this);
			Start();
		}
		
		public override bool Start()
		{
			if(LoadFromFile("UI/UITutorial/TeamSelectLayout", false))
			{
				UIBackButtonManager.EnableBackButton(false);
				UIBackButtonManager.Register(OnOK);
				
				//set position right
				x += 240;
				
				mask = GetObjectByPath("mask_list.mask") as UISprite;
				team_dialog = new List<UIObject>();
				team_dialog.Add(GetObjectByPath("check_dialog.dialog"));
				team_dialog.Add(GetObjectByPath("check_dialog.ok_button"));
				
				context.AddContentFromMainFrame(this);
				// The sliding menu starts shown and enabled; AddMainFrameMask turns it off while a
				// highlight is up.
				context.MainFrame.ShowSlidingMenu();
				context.MainFrame.EnableSlidingMenu(true);
				
				// Resets the five team slots: the first two take the bag's default units and the
				// other three are set to 0.
				UserData.Instance.data.teamUnitIds[0] = UserData.Instance.data.bag_data.default_unit[0];
                UserData.Instance.data.teamUnitIds[1] = UserData.Instance.data.bag_data.default_unit[1];
                UserData.Instance.data.teamUnitIds[2] = 0;
                UserData.Instance.data.teamUnitIds[3] = 0;
                UserData.Instance.data.teamUnitIds[4] = 0;
				
				return true;
			}
			return false;
		}

		void InitialAnimation()
		{
			GoTweenConfig config = Factory.PopConfig();
			// Same two-stage intro as the previous state: the ring fades in, then the light pulses
			// endlessly to alpha 0.3 and team taps are accepted.
			Factory.CreateGoTo(GetObjectByPath("ring_light"), FADE_TIME, config.floatProp("alpha", 1)).setOnCompleteHandler((obj)=>
			{
				var cfg = Factory.PopConfig();
				Factory.CreateGoTo(GetObjectByPath("ring_light.lght_button.light"), 1, cfg.floatProp("alpha", 0.3f).setIterations(-1, GoLoopType.PingPong));

				IsEntryTeam = true;
				
				cfg.returnToPool();
			});
			config.returnToPool();
			
			UIText text = GetObjectByPath("dialog_frame.text") as UIText;
			text.Text = GalriVo.Utility.Text.WordWrap.Wrap(Localization.GetString(GO_TEAM_SELECT), BOX_TEXT_WIDTH);
			
			GoTween tween_box = Factory.CreateGoTo(GetObjectByName("dialog_frame"), BOX_FADE_TIME, Configs.Alpha2One);
		}
		
		public override void Handle()
		{
			InitialAnimation();
		}
		
		/// <summary>
		/// Restores the back button and unregisters OnOK, detaches this overlay, then makes
		/// TardisTutorial the current state.
		/// </summary>
		public override void SwitchState()
		{
			UIBackButtonManager.EnableBackButton(true);
			UIBackButtonManager.UnRegister(OnOK);
				
			//change state
			context.StateType = TutorialStateType.TARDIS;
			context.RemoveContentFromMainFrame();
			context.State = new TardisTutorial(context);
			context.HaveActive = false;
		}	
		
		void DeleteMainFrameMask()
		{
			// Empties the four containers that AddMainFrameMask hands to CreateRectMask, and
			// enables the sliding menu again.
			context.MainFrame.MainFrameView.GetObjectByName("left").RemoveAllObject();
            context.MainFrame.MainFrameView.GetObjectByName("right").RemoveAllObject();
            context.MainFrame.MainFrameView.GetObjectByName("top").RemoveAllObject();
            context.MainFrame.MainFrameView.GetObjectByName("bottom").RemoveAllObject();
			
			context.MainFrame.SetEnableSlidingMenu = true;
		}
		
		void AddMainFrameMask(Rect rect)
		{
			// The sliding menu stays disabled from here until DeleteMainFrameMask runs.
			CreateRectMask(
                context.MainFrame.MainFrameView.GetObjectByName("left"),
                context.MainFrame.MainFrameView.GetObjectByName("right"),
                context.MainFrame.MainFrameView.GetObjectByName("top"),
                context.MainFrame.MainFrameView.GetObjectByName("bottom"),
                rect
            );
			
			context.MainFrame.SetEnableSlidingMenu = false;
		}
		
		void ShowTeamEnter()
		{
			//show dialog box
			Go.killAllTweensWithTarget(GetObjectByPath("ring_light.lght_button.light"));
			
			GoTween tween_ring = Factory.CreateGoTo(GetObjectByPath("ring_light"), FADE_TIME, Configs.Alpha2Zero);
			Factory.CreateGoTo(GetObjectByName("dialog_frame"), BOX_FADE_TIME, Configs.Alpha2Zero).setOnCompleteHandler((obj)=>
			{
				// Once faded, the ring and the dialog are removed outright, and the check dialog
				// takes over the instructions.
				RemoveObjectByName("ring_light");
				RemoveObjectByName("dialog_frame");
				
				//check_dialog.dialog
				//check_dialog.ok_button
				UIText text = team_dialog[0].GetObjectByName("text") as UIText;
				text.Text = GalriVo.Utility.Text.WordWrap.Wrap(Localization.GetString(TEAM_ENTER), BOX_TEXT_WIDTH);
				
				team_dialog[1].MakeVisible(false);
				
				// Clearing mask_list also drops the cached mask sprite, which
				// ChangeViewToTeamSelect puts back.
				GetObjectByName("mask_list").RemoveAllObject();
				// Unity Rect order is x, y, width, height: here x 109, y 747, 420 wide and 210
				// high.
				AddMainFrameMask(new Rect(109, 747, 420, 210));
				
				GoTween tween_check = Factory.CreateGoTo(GetObjectByName("check_dialog"), BOX_FADE_TIME, Configs.Alpha2One);
			});
			
			// Opens the team view through the sliding menu's delegator while the overlay fades.
			context.MainFrame.SlidingViewMenu.TeamDelegator(null);
		}
		
		
		public void ChangeViewToTeamSelect()
		{
			//remove mask
			DeleteMainFrameMask();
			
			GetObjectByName("mask_list").AddObject(mask);
			team_dialog[1].MakeVisible(true);
			
			UIText text = team_dialog[0].GetObjectByName("text") as UIText;
			text.Text = GalriVo.Utility.Text.WordWrap.Wrap(Localization.GetString(CHECK_OK), BOX_TEXT_WIDTH);
			
			// From now on, OK (tap or back button) leads to ShowSelectTeam.
			IsOK = true;
			
			UIBackButtonManager.EnableBackButton(true);
		}
		
		void ShowSelectTeam()
		{
			//check_dialog.dialog
			//check_dialog.ok_button
			team_dialog[1].isVisible = false;
			UIText text = team_dialog[0].GetObjectByName("text") as UIText;
			text.Text = GalriVo.Utility.Text.WordWrap.Wrap(Localization.GetString(TAP_TEAM), BOX_TEXT_WIDTH);
			
			GetObjectByName("mask_list").RemoveAllObject();
			// The static mask and the pop animation use the same rect; ShowSelectUnit pushes this
			// rect back before moving on.
			AddMainFrameMask(new Rect(220, 765, 105, 160));
			
			PopRectMaskAnimation(new Rect(220, 765, 105, 160));
		}
		
		public void ShowSelectUnit()
		{	
			// The next highlight is built only in the push animation's callback. The old mask is
			// deleted first, then the unit rect (330, 490, 105, 130) is added and popped.
			PushRectMaskAnimation(new Rect(220, 765, 105, 160), delegate(int obj)
			{
				DeleteMainFrameMask();
				
				AddMainFrameMask(new Rect(330, 490, 105, 130));
				PopRectMaskAnimation(new Rect(330, 490, 105, 130));
				
				//check_dialog.dialog
				//check_dialog.ok_button
				UIText text = team_dialog[0].GetObjectByName("text") as UIText;
				text.Text = GalriVo.Utility.Text.WordWrap.Wrap(Localization.GetString(TAP_UNIT), BOX_TEXT_WIDTH);
			}, 0.001f);
		}
		
		public void ExitTeamSelectView()
		{
			// Leaves the main frame unmasked and mask_list restored before switching state;
			// SwitchState turns the back button on again.
			UIBackButtonManager.EnableBackButton(false);
			
			DeleteMainFrameMask();
			
			GetObjectByName("mask_list").AddObject(mask);
			
			SwitchState();
		}
		
		public bool GetSelectComplete()
		{
			return IsSelectComplete;
		}
		
		public void SelectComplete()
		{
			IsSelectComplete = true;
			
			// One-off flash at (275, 855). A 0.5 s fade to zero and a scale to 1.3 run together
			// from time 0 in one flow, which removes the sprite by name when it finishes.
			UISprite eff = new UISprite();
			eff.Name = "portrait_eff";
			eff.ImageSource = "portrait_eff";
			eff.SetPosition(275, 855);
			AddObject(eff);
			
			GoTweenFlow flow = Factory.CreateTweenFlow();
            flow.autoRemoveOnComplete = true;
            flow.insert(0f, Factory.CreateGoTo(eff, 0.5f, Configs.Alpha2Zero));
			GoTweenConfig config = Factory.PopConfig();
            flow.insert(0f, Factory.CreateGoTo(eff , 0.5f, config.floatProp("scale", 1.3f)));
            flow.setOnCompleteHandler((obj) => 
			{
                RemoveObjectByName("portrait_eff");
            });
			
			flow.play();
			// The config is pooled after play; the scale tween was already built from it.
			config.returnToPool();
			
			PushRectMaskAnimation(new Rect(330, 490, 105, 130), delegate(int obj)
			{
				DeleteMainFrameMask();
				UIText text = team_dialog[0].GetObjectByName("text") as UIText;
				text.Text = GalriVo.Utility.Text.WordWrap.Wrap(Localization.GetString(COMPLETE), BOX_TEXT_WIDTH);
				
				UIBackButtonManager.EnableBackButton(true);
				
				// On TYPE_OTHER screens the dialog moves by +100 in y.
				if(SceneManager.instance.DeviceType == SceneManager.ScreenType.TYPE_OTHER)
				{
					Vector2 dialog_pos = team_dialog[0].GetPosition();
					team_dialog[0].SetPosition(dialog_pos.x, dialog_pos.y + 100);
				}
				
				// The done-bar highlight is added only when the active view is a TeamSelectionMenu
				// with a done_bar; otherwise the main frame stays unmasked. For example, a
				// done_bar at (100, 900) gives a mask rect at (132, 900), 210 by 60.
				TeamSelectionMenu menu = context.MainFrame.ActiveContentView as TeamSelectionMenu;
				if(menu != null)
				{
					UIObject done_bar = menu.GetObjectByPath("done_bar");
					if(done_bar == null)
						return;
					Vector2 done_bar_pos = done_bar.GetPosition();
					
					AddMainFrameMask(new Rect(done_bar_pos.x + 32, done_bar_pos.y, 210, 60));
				}
			}, 0.001f);
		}
		
		[UIMethod("OnOK")]
		public void OnOK(UIObject receiver)
		{
			// IsOK is set only by ChangeViewToTeamSelect, so OK does nothing before that runs.
			if(IsOK)
			{
				UIBackButtonManager.EnableBackButton(false);
				
				IsOK = false;
				ShowSelectTeam();
			}
		}
		
		[UIMethod("GoToTeamSelect")]
		public void GoToTeamSelect(UIObject receiver)
		{
			// Accepted only after the intro ring has faded in; the flag is cleared so a second tap
			// cannot replay the step.
			if(IsEntryTeam)
			{
				IsEntryTeam = false;
				ShowTeamEnter();
			}
		}
	}
}
