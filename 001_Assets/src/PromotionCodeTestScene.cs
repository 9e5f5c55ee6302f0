using GalriVo;
using GalriVo.Utility;
using GalriVo.Utility.Tools;
using GalriVo.UIFramework;

/// <summary>
/// This class is a gui test for the PromotionCodeGUI
/// </summary>
public class PromotionCodeTestScene : Scene 
{
    // the full main UI.
    private UIFrame m_MainFrame;

    public PromotionCodeTestScene()
    {
        // The frame is created here, so the null checks in Start and the stage handlers always see
        // it.
        m_MainFrame = new UIFrame();
        //need to bind the name of this class to the same name used when invoking codes below. 
        UIEventBinder.Register("PromotionCodeTestScene", this);
    }

    #region Scene method
    public override void HandleAddedToStage()
    {
        if (m_MainFrame != null)
        {
            // Registering the frame lets its buttons receive taps. HandleRemovedFromStage undoes
            // this before the scene leaves the stage.
            Futile.touchManager.AddSingleTouchTarget(m_MainFrame);
        }
        base.HandleAddedToStage();
    }

    public override void HandleRemovedFromStage()
    {
        if (m_MainFrame != null)
        {
            Futile.touchManager.RemoveSingleTouchTarget(m_MainFrame);
        }
        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// Start initializes graphics overlay.
    /// </summary>
    public override void Start()
    {
        if (m_MainFrame != null)
        {
            if (m_MainFrame.LoadFromFile("UI/TestScenes/PromotionCodeTestScene/PromotionCodeMenu", false))
            {
                AddChild(m_MainFrame);
            }
        }
    }
    #endregion

    [UIMethod("SendCode1")]
    public void SendCode1(UIObject receiver)
    {
        Promotion.SendPromotionRequest("0000-0000-0000-0000", true, null, null);
    }

    [UIMethod("SendCode2")]
    public void SendCode2(UIObject receiver)
    {
    }

    [UIMethod("SendCode")]
    public void SendCode(UIObject receiver)
    {
        // The dotted path names textbox1 inside enter_promo_code. The cast yields null if that
        // object is missing or is not a UITextbox. The text is read at the moment of the tap.
        UITextbox promocode = m_MainFrame.GetObjectByPath("enter_promo_code.textbox1") as UITextbox;
        DebugUtils.Log("Sending code: " + promocode.Text);
        Promotion.SendPromotionRequest(promocode.Text, true, null, null );
    }

    // go back to the previous scene
    [UIMethod("GoBack")]
    public void GoBack(UIObject receiver)
    {
        // goes to the main menu, not neccessarily the previous scene
        SceneManager.instance.goScene(new MainFrameScene());
    }
}
