/*
 * Asks the player to rate the app, at most once per ShowRateTimeDist span of the timestamp clock,
 * until they either rate or decline. ShowRateDialog checks the stored flag and time, stamps the
 * current time and starts the box. The box's three buttons either open the app page, dismiss it
 * for now, or switch the prompt off for good.
 */
using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.Utility.Tools;
using GalriVo.DoctorWho.Config;

public class AppRateBox : UIDialog
{
	private FContainer m_TargetContainer;
	public AppRateBox() {
		UIEventBinder.Register("AppRateBox", this);
		m_TargetContainer = Futile.stage;
	}

	/// <summary>
	/// Compared against the difference between two values from ContentHelper.getUnixTimeStamp.
	/// </summary>
	protected static int ShowRateTimeDist = 86400;
	
	public static void ShowRateDialog()
	{
		if(!UserData.Instance.data.ShowRateMessage)
			return;
		if(ContentHelper.getUnixTimeStamp() - UserData.Instance.data.LastShowRateTime < ShowRateTimeDist)
			return;
		// The time is stamped before the box appears, so choosing "later" still waits a full
		// interval before the next prompt.
		UserData.Instance.data.LastShowRateTime = ContentHelper.getUnixTimeStamp();
		AppRateBox box = new AppRateBox();
		box.Start(false, false);
	}
	
	public FContainer TargetContainer {
        get {
			return m_TargetContainer;
        }
		set {
			if(m_TargetContainer != value) {
				m_TargetContainer = value;
			}
        }
    }

	private void Initial() {
	}
	
	protected override void OnStart() {
		if(LoadFromFile("UI/AppRateBox/AppRateBox", false)) {
			Initial();
			if(m_TargetContainer == null) {
				Futile.stage.AddChild(this);
			}
			else {
				m_TargetContainer.AddChild(this);	
			}
		}
	}
	
	[UIMethod("OnRateNow")]
	public void OnRateNow(UIObject receiver) {
		UserData.Instance.data.ShowRateMessage = false;
		Destroy();
		// The box is destroyed first, and then the store address from the content patch
		// configuration is opened.
		SSToolkit.OpenURL(ContentPatchProxy.instance.AppUrl);
	}
	
	[UIMethod("OnRateLater")]
	public void OnRateLater(UIObject receiver) {
		// Leaves ShowRateMessage set, so the prompt can come back once the interval passes.
		Destroy();
	}
	
	[UIMethod("OnRateNo")]
	public void OnRateNo(UIObject receiver) {
		UserData.Instance.data.ShowRateMessage = false;
		Destroy();
	}

	protected override void OnDestroy()
	{
		RemoveFromContainer();
	}
}
