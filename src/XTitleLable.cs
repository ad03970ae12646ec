/*
 * Writes text and color only to the Value label, found by name and cached after the first
 * successful lookup; the Title label is never changed.
 */
using UnityEngine;

// 带标题的数值标签：标题文字由界面给出，SetText 只改数值部分
//
// 子节点:
//   Title  UILabel  标题（不改动）
//   Value  UILabel  数值
public class XTitleLable : XUIBehaviour
{
    private UILabel m_value;

    private UILabel valueLabel
    {
        get
        {
            if (m_value == null)
            {
                m_value = xLabel("Value");
            }
            return m_value;
        }
    }

    public void SetText(string text)
    {
        valueLabel.text = text;
    }

    public void SetValueColor(Color color)
    {
        valueLabel.color = color;
    }
}
