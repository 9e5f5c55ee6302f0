using GalriVo.UIFramework;

namespace GalriVo.UITutorial
{
	// The end of the UI tutorial (finished, skipped, or resumed at a step with nothing left to show): marks it complete
	// in the save, stops the tutorial's updates, gives back the back key and the main menu, and leaves the player at
	// home (the news).
	public class FinalState : State
	{
		public FinalState(TutorialContext context) : base(context)
		{
		}

		public override void Handle()
		{
			UserData.Instance.data.UITutorialState = (int)TutorialStateType.COMPLETE;
			UserData.Instance.Save(false);

			context.StateType = TutorialStateType.COMPLETE;
			context.RemoveContentFromMainFrame();
			Futile.instance.SignalUpdate -= context.Update;
			UIBackButtonManager.EnableBackButton(true);

			MainFrameScene frame = context.MainFrame;
			frame.SetEnableSlidingMenu = true;
			if (frame.GetContentViewType() != typeof(NewsMenu))
			{
				frame.SwichViewAnimation = MainFrameScene.SwichViewAnimationType.ALPHA_FADE;
				frame.SwitchContentView(new NewsMenu(frame));
				frame.HideSlidingMenu();
				frame.EnableSlidingMenu(true);
			}
		}
	}
}
