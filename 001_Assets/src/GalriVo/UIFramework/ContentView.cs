namespace GalriVo.UIFramework
{
	/// <summary>
	/// A page of the main frame (news, episodes, team, bag, store, options...), shown in MainFrameScene's content
	/// area one at a time. MainFrameScene starts it (Start loads its layout; false if that failed), adds it, and ends
	/// it when another page takes its place. While on the stage it is updated each frame.
	/// </summary>
	public abstract class ContentView : UIFrame
	{
		protected MainFrameScene m_Parent;

		public ContentView(MainFrameScene parent)
		{
			m_Parent = parent;
		}

		// Subclasses load their layout first, then call this to fit it to the screen.
		public virtual bool Start()
		{
			UIModifyByResolution(SceneManager.instance.DeviceType);
			return true;
		}

		public virtual void End()
		{
			Futile.instance.SignalUpdate -= Update;
		}

		public virtual void Update()
		{
		}

		public virtual void Pause()
		{
		}

		public virtual void Resume()
		{
		}

		public virtual void UIModifyByResolution(SceneManager.ScreenType now_resolution)
		{
		}

		// Called once the page is shown, after its switch animation if there was one.
		public virtual void OnPostContentViewTransition()
		{
		}

		public void MainFrameSceneSwitchToView(ContentView view)
		{
			m_Parent.SwitchContentView(view);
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
	}
}
