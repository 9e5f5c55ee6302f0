/*
 * Runs the content patch as soon as the scene starts and moves to the static nextScene by itself
 * when ContentPatchProxy reports a total of 0. Progress goes to two labels found by name in the
 * PatchScene layout. While on stage, the scene registers itself for multi-touch with an empty
 * handler.
 */
using GalriVo.UIFramework;
using GalriVo.Utility;
using UnityEngine;
using GalriVo.Utility.Tools;
 
public class PatchScene : Scene, FMultiTouchableInterface
{
	public static Scene nextScene = null;

	private UIFrame mainFrame = null;
	private UIText patchText = null;
	private UIText patchFile = null;
	
	public PatchScene() : base()
	{
		mainFrame = new UIFrame();
	}

	public override void HandleAddedToStage()
	{
		Futile.touchManager.AddMultiTouchTarget(this);
		base.HandleAddedToStage();
	}
	public override void HandleRemovedFromStage()
	{
		Futile.touchManager.RemoveMultiTouchTarget(this);
		base.HandleRemovedFromStage();
	}

	public override void Start()
	{
		ContentManager.instance.release();

		if (mainFrame != null && mainFrame.LoadFromFile("UI/PatchScene/PatchScene"))
		{
			AddChild(mainFrame);

			patchText = mainFrame.GetObjectByName("text_patchtext") as UIText;
			patchFile = mainFrame.GetObjectByName("text_patchfile") as UIText;
		}

		// Patching starts even if the layout failed to load.
		startPatch();
	}

	protected void startPatch()
	{
		ContentPatchProxy.notifyProgress += notifyPatchProgress;
		ContentPatchProxy.instance.start();	
	}

	public void notifyPatchProgress(int progressLoaded, int progressTotal, string file)
	{
		patchText.Text = "Progress Loaded : " + progressLoaded + ", Total : " + progressTotal;
		patchFile.Text = "File: " + file;
		DebugUtils.Log(patchFile.Text);

		// A total of 0 ends patching: the handler unsubscribes before the scene switches, so it is
		// not called again.
		if (progressTotal == 0)
		{
			ContentPatchProxy.notifyProgress -= notifyPatchProgress;
			nextState();
		}
	}

	protected void nextState()
	{
		if (nextScene != null)
		{
			SceneManager.instance.goScene(nextScene);
		}
	}

	public void HandleMultiTouch( FTouch[] touches )
	{
	}
}
