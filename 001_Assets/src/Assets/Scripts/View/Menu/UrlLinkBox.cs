/*
 * Shows a one-time dialog that offers the player a community link, keyed by an index into the
 * per-player ShowUrlLinkBox flags. OnStart closes the dialog at once when the index is out of
 * range or its flag is already set; otherwise it loads the layout and attaches the dialog. Yes and
 * No set every flag, so no box shows again, while Later sets only this index's flag.
 */
using System;
using UnityEngine;
using GalriVo.UIFramework;
using GalriVo.Utility.Tools;
using GalriVo.Utility;
using GalriVo.InAppPurchase;

public class UrlLinkBox : UIDialog
{
    private FContainer m_TargetContainer = null;
    private readonly string UrlLink = "http://www.studio.example/#!community/cke5";

    private int _index;

    public UrlLinkBox(int index)
    {
        _index = index;
        UIEventBinder.Register("UrlLinkBox", this);
        m_TargetContainer = Futile.stage;
    }

    public FContainer TargetContainer
    {
        get { return m_TargetContainer; }
        set
        {
            if (m_TargetContainer != value)
            {
                m_TargetContainer = value;
            }            
        }
    }

    private void Initial()
    {
        
    }

    protected override void OnStart()
    {
        // Example: with three flags and index 3, Count <= index holds and the box never appears.
        if (UserData.Instance.data.ShowUrlLinkBox.Count <= _index || UserData.Instance.data.ShowUrlLinkBox[_index])
        {
            Destroy();
            return;
        }
        if (LoadFromFile("UI/MessageBox/UrlLinkBoxLayout"))
        {
            Initial();
            // TargetContainer can be set to null, so the dialog falls back to the stage.
            if (m_TargetContainer == null)
            {
                Futile.stage.AddChild(this);
            }
            else
            {
                m_TargetContainer.AddChild(this);
            }
        }
    }

    [UIMethod("OnYes")]
    public void OnRateNow(UIObject receiver)
    {
        for (int i = 0; i < UserData.Instance.data.ShowUrlLinkBox.Count; i++)
        {
            UserData.Instance.data.ShowUrlLinkBox[i] = true;
        }
        Destroy();
        SSToolkit.OpenURL(UrlLink);
    }

    [UIMethod("OnLater")]
    public void OnRateLater(UIObject receiver)
    {
        // Other indexes stay unset and can still show their box.
        UserData.Instance.data.ShowUrlLinkBox[_index] = true;
        Destroy();
    }

    [UIMethod("OnNo")]
    public void OnRateNo(UIObject receiver)
    {
        for (int i = 0; i < UserData.Instance.data.ShowUrlLinkBox.Count; i++)
        {
            UserData.Instance.data.ShowUrlLinkBox[i] = true;
        }        
        Destroy();
    }

    protected override void OnDestroy()
    {
        RemoveFromContainer();
    }
}
