/*
 * Lets the user tune download settings and run a content patch by hand. The layout's buttons call
 * the UIMethod handlers: the thread buttons change DownloadWorker.maxNumberOfWorkerPerDownload,
 * DeletePatch removes the Data folder, and GoPatch shows the info group and starts
 * ContentPatchProxy. notifyPatchProgress writes progress, size and elapsed time to three labels.
 * When progressTotal is 0, it unsubscribes and shows the next button. GoNextScene goes to the
 * static nextScene only while that button is visible.
 */
using GalriVo.UIFramework;
using GalriVo.Utility;
using UnityEngine;
using GalriVo.Utility.Tools;
 
public class PatchConfigScene : Scene
{
	/// <summary>
	/// Must be assigned before GoNextScene is used; while it is null, nextState does nothing.
	/// </summary>
	public static Scene nextScene = null;

	private UIFrame mainFrame = null;
	private UIText patchText = null;
	private UIText patchFile = null;
	private UIText patchSize = null;
	private UIObject nextSceneButton = null;
	/// <summary>
	/// Realtime clock value taken in startPatch; the elapsed time shown in the labels is measured
	/// from it.
	/// </summary>
	private float beganTime;
	 
	
	public PatchConfigScene() : base()
	{
		mainFrame = new UIFrame();
		UIEventBinder.Register("PatchConfigScene", this);
	}

	public override void HandleAddedToStage()
	{
		if (mainFrame != null)
		{
			// The frame is a touch target only while on stage; HandleRemovedFromStage removes it
			// again.
			Futile.touchManager.AddSingleTouchTarget(mainFrame);
		}
		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		if (mainFrame != null)
		{
			Futile.touchManager.RemoveSingleTouchTarget(mainFrame);
		}
		base.HandleRemovedFromStage();
	}

	public override void Start()
	{
		ContentManager.instance.release();

		if (mainFrame != null && mainFrame.LoadFromFile("UI/PatchConfig/PatchConfigLayout"))
		{
			AddChild(mainFrame);

			var label = mainFrame.GetObjectByPath("thread_number_group.thread_number") as UIText;

			if (label != null)
			{
				// Shows the current worker count so the thread buttons start from the real value.
				label.Text = DownloadWorker.maxNumberOfWorkerPerDownload.ToString();
			}
			patchText = mainFrame.GetObjectByPath("info.text_patchtext") as UIText;
			patchFile = mainFrame.GetObjectByPath("info.text_patchfile") as UIText;
			patchSize = mainFrame.GetObjectByPath("info.text_patchsize") as UIText;

			nextSceneButton = mainFrame.GetObjectByName("next");
		}
	}

	protected void startPatch()
	{
		ContentManager.instance.release();

		// The handler stays subscribed until a report with progressTotal 0 arrives.
		ContentPatchProxy.notifyProgress += notifyPatchProgress;
		ContentPatchProxy.instance.start();

		beganTime = Time.realtimeSinceStartup;
		// Resets the shared byte counter so the size shown covers only this run.
		DownloadWorker.downloadSize = 0;
	}

	public void notifyPatchProgress(int progressLoaded, int progressTotal, string file)
	{
		string t1 = "Progress Loaded : " + progressLoaded + ", Total : " + progressTotal;
		string t2 = "File: " + file;
		float timeSpent = Time.realtimeSinceStartup - beganTime;
		// A total of 0 marks the end of patching: the handler detaches, the next button reappears,
		// and the first label switches to a final count.
		if ( progressTotal == 0 )
        {
			ContentPatchProxy.notifyProgress -= notifyPatchProgress;
			nextSceneButton.MakeVisible(true);
			t1 = "File downloaded: " + progressLoaded;
			t2 = string.Empty;
        }

		if (patchText != null && patchFile != null && patchSize != null)
		{
			patchText.Text = t1;
			patchFile.Text = t2;

			Debug.Log(t2);


			string downloadSizeStr = string.Empty;
			// Thresholds are decimal. 2,500,000 bytes shows "2.500 MB", 1,500 shows "1.5 KB", and
			// 800 or exactly 1,000 shows "800Bytes" or "1000Bytes".
			if ( DownloadWorker.downloadSize > 1000 )
            {
				if ( DownloadWorker.downloadSize > 1000000 )
				{
					float downloadSize = DownloadWorker.downloadSize / 1000000.0f;
					downloadSizeStr = string.Format("{0:0.000} MB", downloadSize);
				}
				else
				{
					float downloadSize = DownloadWorker.downloadSize / 1000.0f;
					downloadSizeStr = string.Format("{0} KB", downloadSize);
				}
            }
            else
            {
				downloadSizeStr = DownloadWorker.downloadSize.ToString() + "Bytes";
            }
			// Elapsed seconds are rounded to two decimals, so 12.3456 shows as "12.35".
			patchSize.Text = "Download Size: " + downloadSizeStr + " Time Spent: " + string.Format("{0:0.00}", timeSpent);
		}
	}

	protected void nextState()
	{
		if (nextScene != null)
		{
			SceneManager.instance.goScene(nextScene);
		}
	}

	[UIMethod("IncreaseThread")]
	public void IncreaseThread( UIObject receiver )
	{
		// The count has no upper limit here; the label is refreshed only if it is found.
		DownloadWorker.maxNumberOfWorkerPerDownload ++;
		var label = mainFrame.GetObjectByPath("thread_number_group.thread_number") as UIText;

		if (label != null)
		{
			label.Text = DownloadWorker.maxNumberOfWorkerPerDownload.ToString();
		}
    }

	[UIMethod("DecreaseThread")]
	public void DecreaseThread( UIObject receiver )
	{
		var label = mainFrame.GetObjectByPath("thread_number_group.thread_number") as UIText;

		// The count changes only when the label exists, and it never drops below 1: starting from
		// 2 or from 1, it ends at 1.
		if (label != null)
		{
			DownloadWorker.maxNumberOfWorkerPerDownload --;
			if ( DownloadWorker.maxNumberOfWorkerPerDownload <= 1)
            {
				DownloadWorker.maxNumberOfWorkerPerDownload = 1;
            }
			label.Text = DownloadWorker.maxNumberOfWorkerPerDownload.ToString();
		}
	}

	[UIMethod("DeletePatchClicked")]
	public void DeletePatchClicked( UIObject receiver )
	{
		// Shows the pressed colour; DeletePatch, which fires on release, swaps it back.
		var back = mainFrame.GetObjectByPath ("delete.color") as UIColorSprite;
		if (back != null) {
			back.MakeVisible(false);}

		var backReleased = mainFrame.GetObjectByPath ("delete.color_clicked") as UIColorSprite;
		if (backReleased != null) {
			backReleased.MakeVisible (true);
		}
	}

	[UIMethod("DeletePatch")]
	public void DeletePatch( UIObject receiver )
	{
		var back = mainFrame.GetObjectByPath ("delete.color") as UIColorSprite;
		if (back != null) {
			back.MakeVisible(true);}
		
		var backReleased = mainFrame.GetObjectByPath ("delete.color_clicked") as UIColorSprite;
		if (backReleased != null) {
			backReleased.MakeVisible (false);
		}

		// Deletes the Data folder under the persistent data path with all its contents; an
		// IOException is logged instead of thrown.
		string fullPath = Application.persistentDataPath + "/Data";
		if ( System.IO.Directory.Exists ( fullPath ) )
        {
            try
            {
				System.IO.Directory.Delete(fullPath, true);
			}
			catch (System.IO.IOException ioException)
            {
				DebugUtils.LogAlways (ioException.Message);
            }
        }
	}

	[UIMethod("GoPatchClicked")]
	public void GoPatchClicked( UIObject receiver )
	{
		var back = mainFrame.GetObjectByPath ("patch.color") as UIColorSprite;
		if (back != null) {
			back.MakeVisible(false);}
		
		// Shows the pressed colour for the patch button; GoPatch restores the normal one.
		var backReleased = mainFrame.GetObjectByPath ("patch.color_clicked") as UIColorSprite;
		if (backReleased != null) {
			backReleased.MakeVisible (true);
		}
	}

	[UIMethod("GoPatch")]
	public void GoPatch( UIObject receiver )
	{
		var back = mainFrame.GetObjectByPath ("patch.color") as UIColorSprite;
		if (back != null) {
			back.MakeVisible(true);}
		
		var backReleased = mainFrame.GetObjectByPath ("patch.color_clicked") as UIColorSprite;
		if (backReleased != null) {
			backReleased.MakeVisible (false);
		}

		// Reveals the progress labels, which are filled by notifyPatchProgress.
		var info = mainFrame.GetObjectByName("info");
		if ( info != null)
        {
			info.MakeVisible(true);
        }

		// The button stays hidden until notifyPatchProgress reports a total of 0, so GoNextScene
		// does nothing while the patch runs.
		nextSceneButton.MakeVisible(false);
		startPatch();
	}

	[UIMethod("GoNextScene")]
	public void GoNextScene(UIObject receiver)
	{
		if ( nextSceneButton.isVisible )
			nextState();
	}
}
