using UnityEngine;

// A single WWW request outside the content system; onComplete gets the body, or the error.
public class SimpleDownloader
{
    public delegate void handleComplete(string text, string error);

    readonly WWW m_Request;
    readonly handleComplete m_OnComplete;
    readonly Futile m_UpdateOwner;

    public SimpleDownloader(string url, handleComplete onComplete)
    {
        m_Request = new WWW(url);
        m_OnComplete = onComplete;
        m_UpdateOwner = Futile.instance;
        m_UpdateOwner.SignalUpdate += update;
    }

    void update()
    {
        if (!m_Request.isDone)
        {
            return;
        }
        m_UpdateOwner.SignalUpdate -= update;
        if (m_OnComplete != null)
        {
            m_OnComplete(m_Request.text, m_Request.error);
        }
    }
}
