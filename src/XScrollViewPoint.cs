/*
 * Keeps a growing pool of point widgets cloned from the Point template. Each update activates the
 * first pageCount points, marks the one at pageIndex as current, and lays the active ones out in a
 * centered row. Points left over from a larger earlier count are hidden, not destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

// 翻页圆点：每页一个点，排成一行居中，当前页的点显示 Current
//
// 子节点:
//   Point  UIWidget  圆点模板（不激活），复制出的点名为 "0", "1", ...
//     Current        当前页标记
public class XScrollViewPoint : XUIBehaviour
{
    // 点之间的间距
    public int m_padding = 10;

    private List<UIWidget> m_points = new List<UIWidget>();

    public void UpdatePointList(int pageCount, int pageIndex)
    {
        GameObject template = gameObject.FindSubObject("Point");

        // 不够时从模板复制
        while (m_points.Count < pageCount)
        {
            GameObject point = NGUITools.AddChild(gameObject, template);
            // Names come from the pool size before each add, giving 0, 1, 2 in creation order.
            point.name = m_points.Count.ToString();
            m_points.Add(point.GetComponent<UIWidget>());
        }

        List<UIWidget> shown = new List<UIWidget>();
        for (int i = 0; i < m_points.Count; ++i)
        {
            GameObject point = m_points[i].gameObject;
            point.SetActive(i < pageCount);
            if (i < pageCount)
            {
                shown.Add(m_points[i]);
                GameObject current = point.FindSubObject("Current");
                if (current != null)
                {
                    // A pageIndex outside 0..pageCount-1 leaves no point marked as current.
                    current.SetActive(i == pageIndex);
                }
            }
        }

        UIWidget parent = GetComponent<UIWidget>();
        if (parent != null)
        {
            // Layout runs only when this node has its own UIWidget; otherwise the points keep
            // their positions.
            UIGridEx.RowLayout(parent, shown, true, m_padding, 0, UIWidget.Pivot.Center, false);
        }
    }
}
