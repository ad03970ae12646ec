/*
 * Toggles a private checked flag on each click, mirrors it on the Check child, then reports the
 * new value to a single listener. SetCheck changes the state without notifying.
 */
using UnityEngine;

// 复选框：点击切换选中，选中时显示 Check，并调用监听
//
// 子节点:
//   Check  选中标记
public class XCheckBox : XUIBehaviour
{
    public delegate void CheckCallback(bool on);

    private bool m_check;

    private CheckCallback m_cb;

    void Awake()
    {
        gameObject.SetListener(OnClickBox);
    }

    // 只设置状态，不调用监听
    public void SetCheck(bool b)
    {
        m_check = b;
        GameObject check = xSubObject("Check");
        if (check != null)
        {
            check.SetActive(b);
        }
    }

    public void SetListener(CheckCallback cb)
    {
        m_cb = cb;
    }

    private void OnClickBox()
    {
        // The state is updated before the callback runs, so the listener receives the new value.
        SetCheck(!m_check);
        if (m_cb != null)
        {
            m_cb(m_check);
        }
    }
}
