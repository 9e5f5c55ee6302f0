// One handler hooked on Futile's per-frame signal, on the Futile that runs now (after a restart of the player, a new one).
public class UpdateHook
{
    Futile m_Owner;
    Futile.FutileUpdateDelegate m_Handler;

    public void Hook(Futile.FutileUpdateDelegate handler)
    {
        Futile owner = Futile.instance;
        if (m_Owner == owner && m_Handler == handler)
        {
            return;
        }
        Unhook();
        m_Owner = owner;
        m_Handler = handler;
        m_Owner.SignalUpdate += m_Handler;
    }

    public void Unhook()
    {
        if (m_Owner != null)
        {
            m_Owner.SignalUpdate -= m_Handler;
            m_Owner = null;
        }
    }
}
