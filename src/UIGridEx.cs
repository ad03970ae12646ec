/*
 * Arranges UI widgets inside a parent widget's rectangle. Reposition collects this object's active
 * direct children that have a UIWidget and lays them out in one row or column under the UIWidget
 * found by NGUITools.FindInParents from this transform. RowLayout and TableLayout can also be
 * called directly with any widget list. Both drop null widgets, measure the block, optionally
 * resize the parent, find the block's bottom-left corner in the parent's local space from its
 * pivot, margin and align, then place each widget by its own bottom-left corner.
 */
using System.Collections.Generic;
using UnityEngine;

// 布局工具：把子控件排成一行/一列（RowLayout）或表格（TableLayout），相对父控件的 pivot 对齐
//
// padding: 子控件之间的间距
// margin:  子控件与父控件边缘的距离
// align:   整组子控件在父控件矩形中的位置（如 Left: 靠左、上下居中；TopLeft: 靠左上角）
// autoAdjustSize: 父控件的大小改为正好包住子控件（pivot 点不动）
//
// 挂在 GameObject 上时，Reposition 用下面的设置排列自己已激活的直接子控件
public class UIGridEx : XUIBehaviour
{
    public bool m_horizontal;
    public int m_padding;
    public int m_margin;
    public UIWidget.Pivot m_align = UIWidget.Pivot.TopLeft;
    public bool m_autoAdjustSize;

    // 排列已激活的直接子控件
    public void Reposition()
    {
        List<UIWidget> children = new List<UIWidget>();
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            UIWidget w = child.GetComponent<UIWidget>();
            if (w != null)
            {
                children.Add(w);
            }
        }

        // If no UIWidget is found, nothing moves.
        UIWidget parent = NGUITools.FindInParents<UIWidget>(transform);
        if (parent == null)
        {
            return;
        }

        RowLayout(parent, children, m_horizontal, m_padding, m_margin, m_align, m_autoAdjustSize);
    }

    //
    // RowLayout: horizontal 时从左到右排成一行，否则从上到下排成一列；各子控件保留自己的大小
    //
    public static void RowLayout(UIWidget parent, List<UIWidget> children, bool horizontal, int padding, int margin, UIWidget.Pivot align, bool autoAdjustSize)
    {
        List<UIWidget> list = __ValidWidgets(children);

        // 整组的大小
        Vector2 size = Vector2.zero;
        foreach (UIWidget w in list)
        {
            if (horizontal)
            {
                size.x += w.width;
                size.y = Mathf.Max(size.y, w.height);
            }
            else
            {
                size.x = Mathf.Max(size.x, w.width);
                size.y += w.height;
            }
        }
        // Padding goes only between neighbours, so 3 widgets 40 wide with padding 10 give a width
        // of 140.
        if (list.Count > 1)
        {
            if (horizontal)
            {
                size.x += padding * (list.Count - 1);
            }
            else
            {
                size.y += padding * (list.Count - 1);
            }
        }

        // The parent grows by the margin on both sides, so a 140x40 block with margin 5 makes it
        // 150x50. Because the resize happens before __BlockOrigin, the block then fits exactly.
        if (autoAdjustSize)
        {
            parent.width = (int)size.x + margin * 2;
            parent.height = (int)size.y + margin * 2;
        }

        // 整组左下角（父控件本地坐标）
        Vector2 origin = __BlockOrigin(parent, size, margin, align);
        Vector2 alignOffset = __PivotFactor(align);

        // 从左（或从上）开始依次放置
        float x = origin.x;
        // y starts at the block's top edge because a column fills downwards; each widget first
        // steps down by its own height.
        float y = origin.y + size.y;
        foreach (UIWidget w in list)
        {
            Vector2 corner;
            if (horizontal)
            {
                // 行内按 align 上下对齐
                corner = new Vector2(x, origin.y + (size.y - w.height) * alignOffset.y);
                // x moves past this widget plus one padding.
                x += w.width + padding;
            }
            else
            {
                // 列内按 align 左右对齐
                y -= w.height;
                corner = new Vector2(origin.x + (size.x - w.width) * alignOffset.x, y);
                y -= padding;
            }
            __PlaceWidget(parent, w, corner);
        }
    }

    //
    // TableLayout: 按行排成 columns 列的表格，格子大小取子控件中最大的宽和高；columns <= 0 时排成一行
    //
    public static void TableLayout(UIWidget parent, List<UIWidget> children, int columns, int xPadding, int yPadding, UIWidget.Pivot align, bool autoAdjustSize)
    {
        List<UIWidget> list = __ValidWidgets(children);

        if (columns <= 0)
        {
            // Non-positive columns puts every widget on one row; Max with 1 keeps the division
            // below from being by zero when the list is empty.
            columns = Mathf.Max(list.Count, 1);
        }
        // Rows round up, so 7 widgets in 3 columns make 3 rows. cols is capped by the count, so 2
        // widgets with 3 columns span only 2 cells.
        int rows = (list.Count + columns - 1) / columns;
        int cols = Mathf.Min(columns, list.Count);

        // 格子大小
        Vector2 cell = Vector2.zero;
        foreach (UIWidget w in list)
        {
            cell.x = Mathf.Max(cell.x, w.width);
            cell.y = Mathf.Max(cell.y, w.height);
        }

        Vector2 size = new Vector2(
            cols * cell.x + Mathf.Max(cols - 1, 0) * xPadding,
            rows * cell.y + Mathf.Max(rows - 1, 0) * yPadding);

        if (autoAdjustSize)
        {
            parent.width = (int)size.x;
            parent.height = (int)size.y;
        }

        Vector2 origin = __BlockOrigin(parent, size, 0, align);
        Vector2 alignOffset = __PivotFactor(align);

        for (int i = 0; i < list.Count; ++i)
        {
            UIWidget w = list[i];
            int row = i / columns;
            int col = i % columns;

            // 格子左下角，第 0 行在最上面
            float cellX = origin.x + col * (cell.x + xPadding);
            // Rows count down from the block top, so row 1 with cell height 50 and yPadding 10 has
            // its bottom at top minus 110.
            float cellY = origin.y + size.y - (row + 1) * cell.y - row * yPadding;

            // 格子内按 align 对齐
            Vector2 corner = new Vector2(
                cellX + (cell.x - w.width) * alignOffset.x,
                cellY + (cell.y - w.height) * alignOffset.y);
            __PlaceWidget(parent, w, corner);
        }
    }

    static List<UIWidget> __ValidWidgets(List<UIWidget> children)
    {
        List<UIWidget> list = new List<UIWidget>();
        if (children == null)
        {
            return list;
        }
        foreach (UIWidget w in children)
        {
            if (w != null)
            {
                list.Add(w);
            }
        }
        return list;
    }

    // pivot 的位置系数：x 0 左 .. 1 右，y 0 下 .. 1 上
    static Vector2 __PivotFactor(UIWidget.Pivot pivot)
    {
        // Uses NGUI's Pivot order TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom,
        // BottomRight. For example, Right (5) gives column 2 and row 1, which is (1, 0.5).
        int column = (int)pivot % 3;
        int row = (int)pivot / 3;
        return new Vector2(column * 0.5f, 1f - row * 0.5f);
    }

    // 大小为 size 的一组控件按 align 放进父控件（留出 margin）后的左下角，父控件本地坐标
    static Vector2 __BlockOrigin(UIWidget parent, Vector2 size, int margin, UIWidget.Pivot align)
    {
        Vector2 parentPivot = parent.pivotOffset;
        // pivotOffset is the pivot's fraction of the size, so a centred 200-wide parent has its
        // left edge at -100, then the margin is added.
        float left = -parentPivot.x * parent.width + margin;
        float bottom = -parentPivot.y * parent.height + margin;
        float innerWidth = parent.width - margin * 2;
        float innerHeight = parent.height - margin * 2;

        Vector2 f = __PivotFactor(align);
        // Leftover space is split by the align factor: inner width 200, block 140 and Center (0.5)
        // give left + 30.
        return new Vector2(
            left + (innerWidth - size.x) * f.x,
            bottom + (innerHeight - size.y) * f.y);
    }

    // 把控件的左下角放到父控件本地坐标 corner 处（控件可以不是父控件的直接子节点）
    static void __PlaceWidget(UIWidget parent, UIWidget w, Vector2 corner)
    {
        Vector2 pivot = w.pivotOffset;
        // Converts the bottom-left corner to the widget's pivot point, e.g. a centred 40x20 widget
        // with corner (0,0) goes to (20,10).
        Vector3 local = new Vector3(
            corner.x + pivot.x * w.width,
            corner.y + pivot.y * w.height,
            0f);

        Transform t = w.transform;
        // A direct child is set in local space and keeps its z; any other widget is placed through
        // world space, so it can sit deeper in the hierarchy.
        if (t.parent == parent.transform)
        {
            local.z = t.localPosition.z;
            t.localPosition = local;
        }
        else
        {
            t.position = parent.transform.TransformPoint(local);
        }
    }
}
