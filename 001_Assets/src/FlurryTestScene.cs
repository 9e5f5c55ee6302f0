using UnityEngine;
using GalriVo;
using GalriVo.Utility.Tools;
using GalriVo.UIFramework;


/// <summary>
/// This class is for testing flurry statistics. To test, implement your statistics calls to flurry in
/// the functions below, labeled with UIMethod tags. Be careful not to confuse your flurry
/// bindings with those of the promotions server (two classes use native methods called
/// StartSession and EndSession)
/// </summary>
public class FlurryTestScene : Scene
{
    /// <summary>
    /// Both text fields are filled in Start only when the layout loads and holds UIText objects
    /// with these names. Otherwise they stay null, and PrintMessage needs them.
    /// </summary>
    private UIFrame m_MainFrame;
    private UIText serverResult;
    private UIText serverResponse;

    public FlurryTestScene()
        :base()
    {
        // The frame is built here, so the null checks in Start and the stage handlers pass for the
        // whole life of the scene.
        m_MainFrame = new UIFrame();
        //need to bind the name of this class to the same name used when invoking codes below. 
        UIEventBinder.Register("FlurryTestScene", this);
    }

    public static void onGUI() { }

    #region Scene method
    public override void HandleAddedToStage()
    {
        if (m_MainFrame != null)
        {
            // The frame must be a touch target for its buttons to get taps. HandleRemovedFromStage
            // removes it again so a removed scene takes no input.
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
            // The frame goes on stage only if the layout loads. The "as" casts give null for a
            // missing name or a non-UIText object.
            if (m_MainFrame.LoadFromFile("UI/TestScenes/FlurryTestScene/FlurryMenu", false))
            {
                AddChild(m_MainFrame);
                serverResponse = m_MainFrame.GetObjectByName("text_serverresponse") as UIText;
                serverResult = m_MainFrame.GetObjectByName("text_serverresult") as UIText;
            }
            
        }
    }
    #endregion
    
    #region UI invoking methods

    /// <summary>
    /// Write your Flurry code within the callback for the start button
    /// </summary>
    /// <param name="receiver"></param>
    /// <example> FlurryBindings.StartSession("your flurry token");</example>
    /// <returns></returns>
    [UIMethod("StartSession")]
    public void StartSession(UIObject receiver)
    {
        Debug.Log("Flurry StartSession");
        FlurryBindings.StartSession("YOUR_FLURRY_API_KEY"); // "your flurry token"
        PrintMessage("Starting Session");
    }

    /// <summary>
    /// Write your Flurry Code within the callback for the  on the LogEvent button
    /// </summary>
    /// <param name="receiver"></param>
    /// <example>FlurryBindings.LogEvent("your event name");</example>
    /// <returns></returns>
    [UIMethod("LogEvent")]
    public void LogEvent(UIObject receiver)
    {
        Debug.Log("Flurry Log Event");
        FlurryBindings.LogEvent("Test Event");
        PrintMessage("Log Event");
    }

    /// <summary>
    /// Write your Flurry sode within the callback for the event params button
    /// </summary>
    /// <param name="receiver"></param>
    /// <example>FlurryBindings.LogEventParams ("your event name", "param1,param1 name,param2,param2 name");</example>
    /// <returns></returns>
    [UIMethod("LogEventParams")]
    public void LogEventParams(UIObject receiver)
    {
        Debug.Log("Flurry log event parameters");
        // Parameters go in one comma-separated string, each value followed by its name. Here that
        // is two pairs, four elements.
        FlurryBindings.LogEventParams( "Test Event Params", "Value1,ParamName1,Value2,ParamName2");
        PrintMessage("Log Event Params");
    }

    /// <summary>
    /// Write your Flurry code within the callback for the end session button
    /// </summary>
    /// <param name="receiver"></param>
    /// <exmaple>FlurryBindings.EndSession();</exmaple>
    /// <returns></returns>
    [UIMethod("EndSession")]
    public void EndSession(UIObject receiver)
    {
        Debug.Log("Ending session");
        FlurryBindings.EndSession();
        PrintMessage("Ending session");
    }

    #endregion

    public override void Update()
    {
    }

    /// <summary>
    /// Update overlay with server result message and server result
    /// </summary>
    /// <param name="result"></param>
    /// <param name="response"></param>
    /// <returns></returns>
    protected void PrintMessage(string result, string response="")
    {
        serverResult.Text = result;
        serverResponse.Text = response;
    }
}
