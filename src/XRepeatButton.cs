/*
 * Tracks the NGUI press state and, once the delay has passed, fires the listener on frame updates
 * with a count that restarts on every press or release.
 */
using UnityEngine;

// 按住连发：按下保持 m_delay 秒后开始，每隔 m_interval 秒调用一次监听（参数为本次按住的第几次）
// 单击不触发（单击由同一对象上的 UIButton 处理）；松开或 CancelPress 后停止
public class XRepeatButton : XUIBehaviour
{
    public delegate void RepeatCallback(int clickCount);

    public float m_delay = 0.5f;
    public float m_interval = 0.1f;

    private RepeatCallback m_cb;

    private bool m_pressed;
    private float m_nextTime;
    private int m_clickCount;

    public void SetListener(RepeatCallback cb)
    {
        m_cb = cb;
    }

    // 停止这次按住的连发，直到下次按下
    public void CancelPress()
    {
        m_pressed = false;
    }

    void OnPress(bool pressed)
    {
        m_pressed = pressed;
        // Release also resets the count and the next time; these values only matter on the next
        // press.
        m_clickCount = 0;
        m_nextTime = Time.time + m_delay;
    }

    protected override void OnFrameUpdate()
    {
        if (m_pressed && Time.time >= m_nextTime)
        {
            // The next time advances from the scheduled time, not from now, to keep the rhythm.
            // Example: with interval 0.1 and a 0.3 second frame, only one call fires per frame, so
            // calls fall behind and then fire every frame until they catch up.
            m_nextTime += m_interval;
            ++m_clickCount;
            if (m_cb != null)
            {
                m_cb(m_clickCount);
            }
        }
    }

    void OnDisable()
    {
        // Disabling clears the press, so a button that is hidden while held stops firing even if
        // it never sees the release.
        base.OnDisable();
        m_pressed = false;
    }
}
