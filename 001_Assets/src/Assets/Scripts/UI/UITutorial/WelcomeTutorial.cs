using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.Text;
using GalriVo.Utility.Text;
using GalriVo.Utility.GoKitTween;
using GalriVo.Utility.Tools;

namespace GalriVo.UITutorial
{
	/// <summary>
	/// First tutorial step. The player can go on to the ring-light slide or skip the whole
	/// tutorial.
	/// </summary>
	public class WelcomeTutorial : State
	{        
        private const string contain_text = "id_uitutorial_welcome_text";
        private const string contain_text_2 = "id_uitutorial_welcome_text2";
        private const float FADE_TIME = 0.5f;
        private const float BOX_FADE_TIME = 0.1f;
        private const int BOX_TEXT_WIDTH = 32;
                
        private UIObject dialog;
        private bool IsOk = false;
        private bool IsSlide = false;
        private bool IsSkip = false;

        public WelcomeTutorial(TutorialContext context) : base(context)
		{            
            UIEventBinder.Register("GalriVo.UITutorial.WelcomeTutorial", this);            
            Start ();
		}

        public override bool Start()
        {
            if (LoadFromFile ("UI/UITutorial/WelcomeLayout", false)) {
                x += 240f;
                dialog = GetObjectByName ("dialog_frame");
                UIText text = dialog.GetObjectByPath("text") as UIText;
                text.Text = WordWrap.Wrap (Localization.GetString (contain_text), BOX_TEXT_WIDTH);
                // Main content stays hidden until HiddenRingLight or SkipTutorial fades it back
                // in.
                context.MainFrame.ActiveContentView.alpha = 0f;
                context.AddContentFromMainFrame (this);
                // Back means "no" here, which skips the tutorial.
                UIBackButtonManager.Register(OnNO);
                return true;
            }

            return false;
        }

		public override void SwitchState()
		{            
            UIBackButtonManager.EnableBackButton (true);
            UIBackButtonManager.UnRegister(OnNO);
            // Only skipping saves progress, as COMPLETE. Going on to EPISODE_SELECT is not saved.
            if (IsSkip) {
                UserData.Instance.data.UITutorialState = (int)TutorialStateType.COMPLETE;
                UserData.Instance.Save (false);
                context.StateType = TutorialStateType.COMPLETE;
                context.RemoveContentFromMainFrame ();
                context.State = new FinalState (context);
                context.HaveActive = false;                
            } else {
                context.StateType = TutorialStateType.EPISODE_SELECT;
                context.RemoveContentFromMainFrame ();
                context.State = new EpisodeSelectTutorial (context);
                context.HaveActive = false;   
            }
		}
        
        private void InitialAnimation()
        {
            GoTweenConfig tweenConfig = Factory.PopConfig ();
            Factory.CreateGoTo (GetObjectByPath ("mask"), 0.8f, tweenConfig.floatProp ("alpha", 0.5f));
            Factory.CreateGoTo (dialog, 0.8f, Configs.Alpha2One).setOnCompleteHandler ((obj) => {
                // OK and NO are ignored until the 0.8 s fade-in ends.
                IsOk = true;
            });
            tweenConfig.returnToPool();
        }

        private void ShowRingLight()
        {
            UIButton button = dialog.GetObjectByPath("ok_button") as UIButton;
            button.isVisible = false;
            button = dialog.GetObjectByPath("no_button") as UIButton;
            button.isVisible = false;
            UIText text = dialog.GetObjectByPath("text") as UIText;
            text.Text = WordWrap.Wrap (Localization.GetString (contain_text_2), BOX_TEXT_WIDTH);
            Factory.CreateGoTo (GetObjectByPath ("ring_light"), 0.5f, Configs.Alpha2One).setOnCompleteHandler ((obj) => {
                GoTweenConfig tweenConfig = Factory.PopConfig ();
                // This pulse loops forever (-1 iterations). HiddenRingLight must kill it.
                Factory.CreateGoTo (GetObjectByPath ("ring_light.light"), 1f, tweenConfig.floatProp ("alpha", 0.3f).setIterations(-1, GoLoopType.PingPong));
                tweenConfig.returnToPool();
                // Touches are forwarded only after the ring light has fully appeared.
                IsSlide = true;
            });
        }

        private void HiddenRingLight()
        {       
            Factory.CreateGoTo (dialog, BOX_FADE_TIME, Configs.Alpha2Zero);
            // Ends the endless pulse before fading its parent out.
            Go.killAllTweensWithTarget (GetObjectByPath ("ring_light.light"));
            Factory.CreateGoTo (GetObjectByPath ("ring_light"), 0.5f, Configs.Alpha2Zero);
            Factory.CreateGoTo (context.MainFrame.ActiveContentView, 0.5f, Configs.Alpha2One).setOnCompleteHandler ((obj) => {                
                SwitchState ();
            });
        }

        private void SkipTutorial()
        {
            Factory.CreateGoTo (GetObjectByPath ("mask"), 0.5f, Configs.Alpha2Zero);
            Factory.CreateGoTo (context.MainFrame.ActiveContentView, 0.5f, Configs.Alpha2One);
            Factory.CreateGoTo (dialog, 0.5f, Configs.Alpha2Zero).setOnCompleteHandler ((obj) => {
                // Set before SwitchState, which reads it to choose the skip path.
                IsSkip = true;
                SwitchState ();
            });
        }

        public override void Handle()
		{			
            InitialAnimation ();
		}

        [UIMethod("OnOK")]
        public void OnOK(UIObject receiver)
        {
            
            if (IsOk) {
                // Back stays off until SwitchState turns it back on.
                UIBackButtonManager.EnableBackButton (false);
                // Cleared so repeated taps can't show the ring light twice.
                IsOk = false;                
                ShowRingLight ();
            }                                  
        }

        [UIMethod("OnNO")]
        public void OnNO(UIObject receiver)
        {            
            if (IsOk) {                                
                // Cleared so OK and NO can't both act.
                IsOk = false;
                SkipTutorial ();
            }
        }

        [UIMethod("OnTouchBegan")]
        public void OnTouchBegan(UIObject receiver, UIMouseEvent uiEvent)
        {
            if (IsSlide) {
                context.MainFrame.OnNubTouchBegan (receiver, uiEvent);
            }            
        }

        [UIMethod("OnTouchMoved")]
        public void OnTouchMoved(UIObject receiver, UIMouseEvent uiEvent)
        {
            if (IsSlide) {
                context.MainFrame.OnNubTouchMoved (receiver, uiEvent);
            }            
        }

        [UIMethod("OnTouchEnded")]
        public void OnTouchEnded(UIObject receiver, UIMouseEvent uiEvent)
        {
            if (IsSlide) {
                context.MainFrame.OnNubTouchEnded (receiver, uiEvent);
                // The ring light step ends once a touch leaves the sliding menu shown. IsSlide is
                // cleared first so this runs only once.
                if(!context.MainFrame.IsSlidingHidden) {                    
                    IsSlide = false;
                    HiddenRingLight ();
                }    
            }
        }
	}
}
