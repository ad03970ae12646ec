// Stand-in for NGUI's TypewriterEffect (not NGUI): types out the text of the UILabel on its object, charsPerSecond
// characters a second in real time, starting over when enabled, reset or given a new text, and runs onFinished once
// all of it shows.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;

    [NonSerialized] public List<EventDelegate> onFinished = new List<EventDelegate>();

    UILabel m_label;
    string m_fullText;
    string m_shownText;
    float m_typed;
    bool m_reset = true;
    bool m_finished;

    // types the label's text again from its first character
    public void ResetToBeginning()
    {
        m_reset = true;
        m_finished = false;
    }

    void OnEnable() { ResetToBeginning(); }

    void Update()
    {
        if (m_label == null) m_label = GetComponent<UILabel>();
        if (m_label == null) return;
        // a text set by the game while typing starts the typing over
        if (!m_reset && m_label.text != m_shownText) ResetToBeginning();
        if (m_reset)
        {
            m_reset = false;
            m_fullText = m_label.text;
            m_typed = 0f;
            Show(0);
            return;
        }
        if (m_finished) return;
        m_typed += Mathf.Max(charsPerSecond, 1) * Time.unscaledDeltaTime;
        int count = Mathf.Min(m_fullText.Length, Mathf.FloorToInt(m_typed));
        Show(count);
        if (count < m_fullText.Length) return;
        m_finished = true;
        EventDelegate.Execute(onFinished);
    }

    void Show(int count)
    {
        m_shownText = m_fullText.Substring(0, count);
        m_label.text = m_shownText;
    }
}
