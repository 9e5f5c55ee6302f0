using Xunit;

// The start shows LogoScene; goScene swaps real scenes on the stage.
public class SceneManagerTests
{
	[Fact]
	public void StartShowsLogoSceneAndGoSceneSwapsAtTheSameDepth()
	{
		using var run = new GameRun();
		SceneManager manager = SceneManager.instance;
		Scene logo = manager.currentScene;
		Assert.IsType<LogoScene>(logo);
		Assert.Same(Futile.stage, logo.container);

		// An overlay put on the stage over the scene (as LogoScene's end does) stays in front of the next scene.
		FSprite overlay = new FSprite(Futile.whiteElement);
		Futile.stage.AddChild(overlay);
		// The logo's index before the swap; each later scene must take this same index, so the
		// overlay added above it stays in front.
		int depth = IndexOnStage(logo);

		EntryScene entry = new EntryScene();
		manager.goScene(entry);
		Assert.Same(entry, manager.currentScene);
		Assert.Null(logo.container);
		Assert.Equal(depth, IndexOnStage(entry));
		Assert.True(IndexOnStage(overlay) > depth);

		// EntryScene, started, hops to LoadingScene at its next update, once.
		run.Do("wait 0.1");
		Scene loading = manager.currentScene;
		Assert.IsType<LoadingScene>(loading);
		Assert.Null(entry.container);
		Assert.Equal(depth, IndexOnStage(loading));
		// Half a second more with the same scene shows the hop was not repeated.
		run.Do("wait 0.5");
		Assert.Same(loading, manager.currentScene);
		Assert.Empty(UnityEngine.PlayerLoop.exceptions);

		// The loading ends before the run does: contents left loading would stay queued for the next runs in this process.
		run.Do("wait 3");
	}

	/// <summary>
	/// The node's index among the stage's direct children, or -1 when it is not one of them.
	/// </summary>
	static int IndexOnStage(FNode node)
	{
		for (int i = 0; i < Futile.stage.GetChildCount(); i++)
		{
			if (Futile.stage.GetChildAt(i) == node)
				return i;
		}
		return -1;
	}
}
