/*
 * Moves a UISlider toward a target value clamped to 0..1, either setting it at once or stepping it
 * each frame by speed times the frame time until it reaches the target, and can show a progress
 * text on the Label child.
 */
using UnityEngine;

// 平滑进度条：UISlider 的值以 speed 的速度移向目标值（0..1），或立即设到目标值
//
// 子节点:
//   UISlider（本节点或子节点上）
//   Label  UILabel  进度文字
public class XSmoothSlideBar : XUIBehaviour
{
    // 每秒移动的进度（整条为 1）
    public float speed = 1f;

    private float m_targetValue;

    private bool m_sliding;

    private UISlider m_slider;

    private UISlider slider
    {
        get
        {
            if (m_slider == null)
            {
                // A found slider is cached; while none is found, the search runs again on every
                // access.
                m_slider = GetComponentInChildren<UISlider>();
            }
            return m_slider;
        }
    }

    public void SetTargetValue(float value)
    {
        SetTargetValue(value, true);
    }

    public void SetTargetValue(float value, bool animate)
    {
        // 0/0 之类的值按 0 处理
        if (float.IsNaN(value))
        {
            value = 0f;
        }
        // A target outside the slider's range is clamped, e.g. 1.4 becomes 1 and -0.2 becomes 0.
        m_targetValue = Mathf.Clamp01(value);

        if (animate)
        {
            m_sliding = true;
        }
        else
        {
            m_sliding = false;
            slider.value = m_targetValue;
        }
    }

    public void SetText(string text)
    {
        UILabel label = xLabel("Label");
        // The label is activated on every call, so text shows even if the label starts hidden.
        label.gameObject.SetActive(true);
        label.text = text;
    }

    protected override void OnFrameUpdate()
    {
        if (!m_sliding)
        {
            return;
        }

        // MoveTowards never overshoots, so the equality below is eventually met exactly; e.g. at
        // speed 1 with 0.5 s frames, going from 0 to 1 takes two frames.
        slider.value = Mathf.MoveTowards(slider.value, m_targetValue, speed * Time.deltaTime);
        if (slider.value == m_targetValue)
        {
            m_sliding = false;
        }
    }
}
