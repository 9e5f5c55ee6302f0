/*
 * Walks the player through picking a season, then an episode, then the team-select slider, as one
 * tutorial state laid over the main frame. Handle starts the first animation. Each later step is
 * opened by a UIMethod tap handler whose flag is set only in the completion callback of the
 * previous step's fade, and is cleared on entry. Along the way the steps drive the real main
 * frame: they store the selected season, open an EpisodeMenu, set the current level and switch to
 * team selection. Releasing the slide hands the context over to TeamSelectTutorial.
 */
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
	public class EpisodeSelectTutorial : State
	{
		/// <summary>
		/// Durations in seconds: FADE_TIME is for panels and the ring light, BOX_FADE_TIME for the
		/// quick dialog fades.
		/// </summary>
		const float FADE_TIME = 0.5f;
		const float BOX_FADE_TIME = 0.1f;
		/// <summary>
		/// Column width passed to WordWrap.Wrap for every localized string set in this class.
		/// </summary>
		const int BOX_TEXT_WIDTH = 32;
		const string TAP_PLAY_EPISODE = "id_uitutorial_episode_play_episode";
		const string CHOOSE_SEASON = "id_uitutorial_episode_choose_seaon";
		const string CHOOSE_EPISODE = "id_uitutorial_episode_choose_episode";
		const string TEAM_SELECT = "id_uitutorial_episode_team_select";
		const string TEAM_SELECT_2 = "id_uitutorial_episode_team_select2";

		/// <summary>
		/// Step gates. Each is set true in a tween completion callback and cleared by the handler
		/// that uses it, so a tap before the fade ends, or a second tap, is ignored.
		/// </summary>
		bool IsOk = false;
		bool IsSlide = false;

		bool IsEntrySeason = false;
		bool IsEntryEposode = false;
		bool IsEntryTeam = false;
		
		/// <summary>
		/// Set in ShowSeason7 to the first season with available_play equal to 1. It stays null if
		/// none matches, and ChangeViewToEpisodeSelect then falls back to a fixed season name.
		/// </summary>
		SeasonConfigContent.Season reg_season = null;

		/// <summary>
		/// Registers this instance under its type's full name so the layout's UIMethod bindings
		/// reach it, then loads and attaches the layout at once.
		/// </summary>
		public EpisodeSelectTutorial(TutorialContext context) : base(context)
		{
			UIEventBinder.Register(typeof(EpisodeSelectTutorial).FullName, this);
			Start();
		}
		
		public override bool Start()
		{
			// If the load fails, nothing is registered or added and Start returns false.
			if(LoadFromFile("UI/UITutorial/EpisodeSelectLayout", false))
			{
				UIBackButtonManager.EnableBackButton(false);
				
				//set position right
				x += 240;
				
				context.AddContentFromMainFrame(this);
				// OnOK also serves as the back-button handler until SwitchState unregisters it;
				// IsOk keeps it inert until the team-select box has faded in.
				UIBackButtonManager.Register(OnOK);
				
				return true;
			}
			return false;
		}

		void InitialAnimation()
		{
			// The ring fades in first. Only when that completes does the inner light start an
			// endless ping-pong between full alpha and 0.3, one second per leg, and season taps
			// start being accepted.
			Factory.CreateGoTo(GetObjectByPath("ring_light"), FADE_TIME, Configs.Alpha2One).setOnCompleteHandler((obj)=>
			{
				var cfg = Factory.PopConfig();
				Factory.CreateGoTo(GetObjectByPath("ring_light.lght_button.light"), 1, cfg.floatProp("alpha", 0.3f).setIterations(-1, GoLoopType.PingPong));
				IsEntrySeason = true;
				cfg.returnToPool();
			});
			
			UIText text = GetObjectByPath("dialog_frame.text") as UIText;
			text.Text = GalriVo.Utility.Text.WordWrap.Wrap(Localization.GetString(TAP_PLAY_EPISODE), BOX_TEXT_WIDTH);
			
			GoTween tween_box = Factory.CreateGoTo(GetObjectByName("dialog_frame"), BOX_FADE_TIME, Configs.Alpha2One);
		}

		void ChangeViewToSeasonSelect()
		{
			// Stops the endless pulse started in InitialAnimation before the ring fades out.
			Go.killAllTweensWithTarget(GetObjectByPath("ring_light.lght_button.light"));
			
			GoTween tween_ring = Factory.CreateGoTo(GetObjectByPath("ring_light"), FADE_TIME, Configs.Alpha2Zero);
			// The season panel is shown only after the dialog has finished fading out.
			Factory.CreateGoTo(GetObjectByName("dialog_frame"), BOX_FADE_TIME, Configs.Alpha2Zero).setOnCompleteHandler((obj)=>
			{
				ShowSeason7();
			});
			
			// Drives the main frame's sliding menu through its play-episode delegator while the
			// overlay fades.
			context.MainFrame.SlidingViewMenu.PlayEpisodeDelegator(null);
		}
		
		void ChangeViewToEpisodeSelect()
		{
			UIObject top_season = GetObjectByName("season");
			Factory.CreateGoTo(top_season, FADE_TIME, Configs.Alpha2Zero).setOnCompleteHandler((obj)=>
			{
				top_season.isVisible = false;
				
				if(reg_season == null)
					UserData.Instance.data.selectedSeason = "Season 7";
				else
					UserData.Instance.data.selectedSeason = reg_season.name;
				
				// Replaces the main frame's view with a new EpisodeMenu before the episode hint is
				// shown over it.
				context.MainFrame.ActiveContentView.MainFrameSceneSwitchToView(new EpisodeMenu(context.MainFrame));
				ShowEpisode();
			});
		}
		
		void ChangeViewToTeamSelect()
		{
			UISprite mask_up = GetObjectByName("mask_up") as UISprite;
			GoTweenConfig config = Factory.PopConfig();
			// Lowers mask_up's y by 65 and raises mask_down's y by 45, both with CubicInOut easing
			// over FADE_TIME. The config is recycled between the two tweens and pooled after both
			// exist.
			GoTween tween_mask_up = Factory.CreateGoTo(mask_up, FADE_TIME, config.floatProp("y", mask_up.y - 65f).setEaseType(GoEaseType.CubicInOut));
			
			UISprite mask_down = GetObjectByName("mask_down") as UISprite;
			config = Factory.Recycle(config);
			GoTween tween_mask_down = Factory.CreateGoTo(mask_down, FADE_TIME, config.floatProp("y", mask_down.y + 45f).setEaseType(GoEaseType.CubicInOut));
			config.returnToPool();
			
			UIObject episode = GetObjectByName("episode");
			Factory.CreateGoTo(episode, FADE_TIME, Configs.Alpha2Zero).setOnCompleteHandler((obj)=>
			{
				episode.isVisible = false;
				
				// The active view is the EpisodeMenu installed in ChangeViewToEpisodeSelect. Its
				// latest unlocked level becomes the current level before the team selection menu
				// opens.
				EpisodeMenu menu = context.MainFrame.ActiveContentView as EpisodeMenu;
				UserData.Instance.data.currentLevel = menu.GetLatestUnlockedLevel();
				menu.SwitchToTeamSelectionMenu(true);
				
				ShowTeamSelect();
			});
		}
		
		void ShowTeamSelect()
		{	
			UIObject team_select_ok = GetObjectByName("team_select_ok");
			UIText text = team_select_ok.GetObjectByPath("team_select_box.text") as UIText;
			text.Text = GalriVo.Utility.Text.WordWrap.Wrap(Localization.GetString(TEAM_SELECT), BOX_TEXT_WIDTH);

			team_select_ok.isVisible = true;
			Factory.CreateGoTo(team_select_ok, FADE_TIME, Configs.Alpha2One).setOnCompleteHandler((obj)=>
			{
				// From here on, OK (tap or back button) can advance to the slide step.
				IsOk = true;
				
				UIBackButtonManager.EnableBackButton(true);
			});
		
		}
		
		void ShowSlideBar()
		{
			UIObject team_select_ok = GetObjectByName("team_select_ok");
			UIText text = team_select_ok.GetObjectByPath("team_select_box.text") as UIText;
			text.Text = GalriVo.Utility.Text.WordWrap.Wrap(Localization.GetString(TEAM_SELECT_2), BOX_TEXT_WIDTH);	
				
			UIButton ok_button = team_select_ok.GetObjectByName("ok_button") as UIButton;
			// The OK button is hidden for the slide step; the box stays and now shows the second
			// team-select text.
			ok_button.isVisible = false;

			UIObject slide = GetObjectByPath("slide");
			slide.isVisible = true;
			
			GoTweenConfig config = Factory.PopConfig();
			// The slide fades to full alpha. After that its light pulses endlessly and IsSlide
			// turns on touch forwarding.
			Factory.CreateGoTo(slide, FADE_TIME, config.floatProp("alpha", 1)).setOnCompleteHandler((obj)=>
			{
				var cfg = Factory.PopConfig();
				Factory.CreateGoTo(GetObjectByPath("slide.light"), 1, cfg.floatProp("alpha", 0.3f).setIterations(-1, GoLoopType.PingPong));
				
				IsSlide = true;
				cfg.returnToPool();
			});
			// The config is pooled right after the tween is built from it; the callback pops its
			// own.
			config.returnToPool();
			
		}
		
		void HiddenRingLight()
		{
			GoTween tween_ring = Factory.CreateGoTo(GetObjectByPath("team_select_ok"), BOX_FADE_TIME, Configs.Alpha2Zero);
			
			// Stops the slide light's endless pulse; the state switch waits for the slide's
			// fade-out to finish.
			Go.killAllTweensWithTarget(GetObjectByPath("slide.light"));
			Factory.CreateGoTo(GetObjectByPath("slide"), FADE_TIME, Configs.Alpha2Zero).setOnCompleteHandler((obj)=>
			{
				SwitchState();
			});
		}
		
		void ShowEpisode()
		{
			// The full mask is swapped for the upper and lower strips. mask_up's y rises by 45 and
			// mask_down's falls by 65.
			UISprite mask = GetObjectByName("mask") as UISprite;
			mask.isVisible = false;

			UISprite mask_up = GetObjectByName("mask_up") as UISprite;
			mask_up.isVisible = true;
			GoTweenConfig config = Factory.PopConfig();
			GoTween tween_mask_up = Factory.CreateGoTo(mask_up, FADE_TIME, config.floatProp("y", mask_up.y + 45).setEaseType(GoEaseType.CubicInOut));
			
			UISprite mask_down = GetObjectByName("mask_down") as UISprite;
			mask_down.isVisible = true;
			config = Factory.Recycle(config);
			GoTween tween_mask_down = Factory.CreateGoTo(mask_down, FADE_TIME, config.floatProp("y", mask_down.y - 65f).setEaseType(GoEaseType.CubicInOut));
			config.returnToPool();

			UIObject episode = GetObjectByName("episode");
			UISprite episode_arrow = episode.GetObjectByPath("episode_arrow") as UISprite;
			episode_arrow.rotation = 90;

			UIText episode_box_text = episode.GetObjectByPath("episode_box.text") as UIText;
			episode_box_text.Text = GalriVo.Utility.Text.WordWrap.Wrap(Localization.GetString(CHOOSE_EPISODE), BOX_TEXT_WIDTH);	
			
			episode.isVisible = true;
			Factory.CreateGoTo(episode, FADE_TIME, Configs.Alpha2One).setOnCompleteHandler((obj)=>
			{
				IsEntryTeam = true;
			});
			
		}
		
		private void ShowSeason7()
		{
			SeasonConfigContent contents = (SeasonConfigContent)ContentManager.instance.findContent(ContentType.SeasonConfig);
			// Takes the first season whose available_play is 1 and stops. If none match, no image
			// is loaded, the season panel never appears and IsEntryEposode stays false.
			foreach(var season in contents.season_data)
			{
				if(season.available_play == 1)
				{
					reg_season = season;
					
					// The panel is filled and faded in only inside this load callback, so it
					// appears once the season image resource is ready; reg_season is already set
					// by then.
					ResourceManager.instance.LoadResource(season.getPlaySeasonImageName(), (obj)=>
					{
						UIObject season7 = GetObjectByName("season");
						UIText season7_box_text = season7.GetObjectByPath("season_box.text") as UIText;
						UISprite season7_img = season7.GetObjectByPath("season.img") as UISprite;
						UIText season7_text = season7.GetObjectByPath("season.text") as UIText;
						UISprite season7_arrow = season7.GetObjectByPath("season_arrow") as UISprite;
						
						season7_img.ImageSource = season.getPlaySeasonImageName();
						season7_text.Text = season.title;
						season7_arrow.rotation = 90;
						
						season7_box_text.Text = GalriVo.Utility.Text.WordWrap.Wrap(Localization.GetString(CHOOSE_SEASON), BOX_TEXT_WIDTH);		
						season7.isVisible = true;
						Factory.CreateGoTo(season7, FADE_TIME, Configs.Alpha2One).setOnCompleteHandler((obj2)=>
						{
							IsEntryEposode = true;
						});
					});
					break;
				}
			}
		}
		
		/// <summary>
		/// Restores the back button and drops the OnOK handler, then records tutorial progress as 4
		/// and saves it. Finally it replaces the context's state with a TeamSelectTutorial, whose
		/// constructor loads and attaches its own layout.
		/// </summary>
		public override void SwitchState()
		{
			UIBackButtonManager.EnableBackButton(true);
			UIBackButtonManager.UnRegister(OnOK);
				
			UserData.Instance.data.UITutorialState = 4;
			UserData.Instance.Save(false);
			
			//change state
			context.StateType = TutorialStateType.TEAM_SELECT;
			// This overlay is removed before the next state's constructor adds its own content.
			context.RemoveContentFromMainFrame();
			context.State = new TeamSelectTutorial(context);
			context.HaveActive = false;
		}	

		public override void Handle()
		{
			InitialAnimation();
		}

		/// <summary>
		/// Tap entry points bound by name from the layout; each runs its step once per setting of
		/// its flag.
		/// </summary>
		[UIMethod("GoToSeasonSelect")]
		public void GoToSeasonSelect(UIObject receiver)
		{
			if(IsEntrySeason)
			{
				IsEntrySeason = false;
				ChangeViewToSeasonSelect();
			}
		}
		
		[UIMethod("GoToEpisodeSelect")]
		public void GoToEpisodeSelect(UIObject receiver)
		{
			if(IsEntryEposode)
			{
				IsEntryEposode = false;
				ChangeViewToEpisodeSelect();
			}
		}
		
		[UIMethod("GoToTeamSelect")]
		public void GoToTeamSelect(UIObject receiver)
		{
			if(IsEntryTeam)
			{
				IsEntryTeam = false;
				ChangeViewToTeamSelect();
			}
		}
		
		[UIMethod("OnOK")]
		public void OnOK(UIObject receiver)
		{
			if(IsOk)
			{
				UIBackButtonManager.EnableBackButton(false);
				IsOk = false;
				ShowSlideBar();
			}
		}
		
		[UIMethod("OnTouchBegan")]
		public void OnTouchBegan(UIObject receiver, UIMouseEvent uiEvent)
		{
			// Touches reach the main frame's nub handlers only while the slide step is active.
			if(IsSlide)
				context.MainFrame.OnNubTouchBegan(receiver, uiEvent);
		}
		
		[UIMethod("OnTouchMoved")]
		public void OnTouchMoved(UIObject receiver, UIMouseEvent uiEvent)
		{
			if(IsSlide)
				context.MainFrame.OnNubTouchMoved(receiver, uiEvent);
		}
		
		[UIMethod("OnTouchEnded")]
		public void OnTouchEnded(UIObject receiver, UIMouseEvent uiEvent)
		{
			if(IsSlide)
			{
				context.MainFrame.OnNubTouchEnded(receiver, uiEvent);
				// The step ends once a touch release leaves the sliding view not hidden. IsSlide
				// is cleared first, so later touches are no longer forwarded.
				if(!context.MainFrame.IsSlidingHidden)
				{
					IsSlide = false;
					HiddenRingLight();
				}
			}
		}
	}
}
