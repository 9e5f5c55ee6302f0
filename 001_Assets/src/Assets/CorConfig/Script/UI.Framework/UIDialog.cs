/*
 * Bridges message box buttons to caller callbacks. On construction it registers itself with
 * UIEventBinder under "UIMessageBoxDelegator". Its UIMethod-tagged click methods destroy the box
 * first and then call the matching handler. Without a box nothing happens, and a null handler just
 * skips the callback.
 */
using UnityEngine;
using GalriVo;
using GalriVo.UIFramework;
using GalriVo.Utility.Tools;

public class UIMessageBoxDelegator
{
    public System.Action<UIObject> onOKHandler;
    public System.Action<UIObject> onYESHandler;
    public System.Action<UIObject> onNOHandler;
	
    public UIMessageBoxDelegator(UIDialog messageBox)
    {
        UIEventBinder.Register(@"UIMessageBoxDelegator", this);
        m_MessageBox = messageBox;
    }

    public UIDialog m_MessageBox { get; set; }

    [UIMethod(@"OKClicked")]
    public void OKClicked(UIObject receiver)
    {
        if (m_MessageBox != null)
        {
            m_MessageBox.Destroy();
            if (onOKHandler != null)
                onOKHandler(receiver);
        }
    }

    [UIMethod(@"YESClicked")]
    public void YESClicked(UIObject receiver)
    {
        if (m_MessageBox != null)
        {
            m_MessageBox.Destroy();

            if (onYESHandler != null)
                onYESHandler(receiver);
        }
    }

    [UIMethod(@"NOClicked")]
    public void NOClicked(UIObject receiver)
    {
        if (m_MessageBox != null)
        {
            m_MessageBox.Destroy();
            if (onNOHandler != null)
                onNOHandler(receiver);
        }
    }
}
