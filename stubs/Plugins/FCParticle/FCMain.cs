// Stand-in for the FC chest-particle plug-in's FCMain (not the plug-in itself): a chest that is closed until it is
// opened. Only its open/closed state is kept; no lid or particle is drawn.
using UnityEngine;

public class FCMain : MonoBehaviour
{
    bool m_open;

    public bool IsClosed()
    {
        return !m_open;
    }

    public void ToggleOpen()
    {
        m_open = !m_open;
    }

    public void Close()
    {
        m_open = false;
    }
}
