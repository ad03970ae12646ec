/*
 * Holds a current and a target total progress. While sliding, each frame moves the current value
 * toward the target by speed bars per second, scaled into the 0..1 range by the bar count. Every
 * value written goes through __SetValue, which splits the total into a remaining-bar count for the
 * label and a within-bar fraction for the slider. It raises value_changed only when the total
 * actually changed.
 */
using UnityEngine;

// 多段平滑进度条（如 boss 的多条血）：总进度分成 blockCount 段，UISlider 显示当前这一段，
// BarInfo 显示剩余段数；总进度以 speed（每秒几段）移向目标值，每次变化调用监听（ps.value 为当前总进度）
//
// 子节点:
//   UISlider（本节点或子节点上）
//   BarInfo  UILabel  剩余段数，如 "x3"
public class XMultiSmoothSlideBar : XUIBehaviour
{
    // 每秒移动的段数
    public float speed = 1f;

    private float m_curValue;

    private float m_targetValue;

    private int m_blockCount = 1;

    private bool m_sliding;

    private CsCallbackFunc m_cb;

    private UISlider m_slider;

    private UISlider slider
    {
        get
        {
            if (m_slider == null)
            {
                m_slider = GetComponentInChildren<UISlider>();
            }
            return m_slider;
        }
    }

    // pct: 总进度 0..1
    public void SetTargetValue(float pct, bool animate, int blockCount)
    {
        // A bar count below one is raised to one, which also keeps the per-frame step from
        // dividing by zero.
        m_blockCount = Mathf.Max(blockCount, 1);
        m_targetValue = Mathf.Clamp01(pct);

        if (animate)
        {
            m_sliding = true;
        }
        else
        {
            m_sliding = false;
            // Without animation the bar jumps at once, and any slide already in progress is
            // cancelled.
            __SetValue(m_targetValue);
        }
    }

    public void ShowBarInfo(bool b)
    {
        UILabel info = xLabel("BarInfo");
        if (info != null)
        {
            info.gameObject.SetActive(b);
        }
    }

    public void SetListenter(CsCallbackFunc cb)
    {
        m_cb = cb;
    }

    protected override void OnFrameUpdate()
    {
        if (!m_sliding)
        {
            return;
        }

        // The step is in total-progress units. Example: speed 1 with 4 bars moves 0.25 of the
        // total per second, which is one bar.
        float value = Mathf.MoveTowards(m_curValue, m_targetValue, speed * Time.deltaTime / m_blockCount);
        // MoveTowards returns the target exactly once it is within one step, so this equality test
        // reliably ends the slide.
        if (value == m_targetValue)
        {
            m_sliding = false;
        }
        __SetValue(value);
    }

    private void __SetValue(float value)
    {
        bool changed = value != m_curValue;
        m_curValue = value;

        // 例: 4 段，总进度 0.6 → 剩 3 段（2.4），当前段 0.4
        float blocks = m_curValue * m_blockCount;
        int left = Mathf.CeilToInt(blocks);
        // An exact bar boundary shows a full slider. Example: total 0.5 with 4 bars gives blocks
        // 2, left 2 and slider 1. At zero the slider is empty and the label reads x0.
        slider.value = left > 0 ? blocks - (left - 1) : 0f;

        UILabel info = xLabel("BarInfo");
        if (info != null)
        {
            info.text = "x" + left;
        }

        // Only the total is compared, so a call that changes only the bar count redraws without
        // firing the callback.
        if (changed && m_cb != null)
        {
            m_cb(XEvent.Create("value_changed", "value", m_curValue));
        }
    }
}
