using UnityEngine;

// 数量选择：- / + 按钮在 min 到 max 之间改变数量，数量变化时调用 onChange（参数 num）
//
// 子节点:
//   Minus  UIButton  减一
//   Plus   UIButton  加一
//   Num    UILabel   当前数量
public class XSelectNumWidget : XUIBehaviour
{
    private int m_num;
    private int m_min;
    private int m_max;

    private UIEventCallback m_onChange;

    public int GetNum()
    {
        return m_num;
    }

    // 数量从 min 开始，并立即调用一次 onChange
    public void SetSelectNumWidget(int min, int max, UIEventCallback onChange)
    {
        m_min = min;
        m_max = max;
        m_onChange = onChange;

        xButton("Minus").SetListener(() => __SetNum(m_num - 1));
        xButton("Plus").SetListener(() => __SetNum(m_num + 1));

        __SetNum(min);
    }

    private void __SetNum(int num)
    {
        m_num = Mathf.Max(Mathf.Min(num, m_max), m_min);

        xLabel("Num").text = m_num.ToString();
        xButton("Minus").isEnabled = m_num > m_min;
        xButton("Plus").isEnabled = m_num < m_max;

        if (m_onChange != null)
        {
            m_onChange(JsonTree.Create("num", m_num));
        }
    }
}
