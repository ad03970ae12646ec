/*
 * Keeps a set of child widgets cloned from the template m_element under this GameObject and
 * arranges them in a table with UIGridEx.TableLayout. The children list is built lazily from the
 * existing sub-objects the first time it is used, so elements made in the editor by Generate are
 * picked up at runtime; after that, every add, remove and clear keeps the list in step with the
 * scene. Adding or removing a batch relays out the table and, depending on autoScrollMode, scrolls
 * an enclosing UIScrollView to the first or last element.
 */
using System.Collections.Generic;

public class XList : UnityEngine.MonoBehaviour, System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<UIWidget>
{
    public enum AUTO_SCROLL_MODE
    {
        NONE,
        FIRST,
        LAST,
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    public AUTO_SCROLL_MODE autoScrollMode
    {
        get { return m_scrollMode; }
        set { m_scrollMode = value; }
    }
    AUTO_SCROLL_MODE m_scrollMode;

    public enum DIR
    {
        Vertical,
        Horizontal,
    }

    public UnityEngine.GameObject m_element;

    public UIWidget.Pivot m_align;
    public int m_columns;
    public int m_initCount;
    public int x_padding;
    public int y_padding;
    public bool m_autoAdjustSize;
    public DIR m_dir;

    private List<UIWidget> m_children;
    private List<UIWidget> children
    {
        get
        {
            if (m_children == null)
            {
                m_children = new List<UIWidget>();
                var subs = gameObject.GetSubObjects();
                foreach (var e in subs)
                {
                    m_children.Add(e.GetComponent<UIWidget>());
                }
            }

            return m_children;
        }
    }

    public int count
    {
        get { return children.Count; }
    }

    public int Count()
    {
        return children.Count;
    }

    public System.Collections.Generic.IEnumerator<UIWidget> GetEnumerator()
    {
        return children.GetEnumerator();
    }

    //
    // element: 子节点模板
    //
    public UnityEngine.GameObject element
    {
        get { return m_element; }
        set { m_element = value; }
    }

    public UIWidget this[int index]
    {
        get
        {
            return children[index];
        }
    }

    //
    // AddElement: 添加一个子元素
    //
    public UIWidget AddElement()
    {
        // Relays out only when the template produced a widget; unlike AddElement(int), it does not
        // call UpdateScroll.
        var widget = __CreateElement();
        if (widget)
            Layout();

        return widget;
    }

    public void Resize(int count)
    {
        // Adds or removes elements at the end to reach count; e.g. five elements resized to 3 lose
        // the last two, and an equal count does nothing.
        if (count > children.Count)
        {
            AddElement(count - children.Count);
        }
        else if (count < children.Count)
        {
            RemoveElement(children.Count - count);
        }
    }

    //
    // AddElement: 添加一行子元素
    //
    public void AddElement(int count)
    {
        for (int i = 0; i < count; ++i)
        {
            __CreateElement();
        }
        Layout();
        UpdateScroll();
    }

    public void RemoveElement(int count)
    {
        // The count is capped at the current size, so asking for more empties the list. The last
        // count objects are destroyed, and the same range is then removed from children.
        count = UnityEngine.Mathf.Min(children.Count, count);

        for (int i = children.Count - count; i < children.Count; ++i)
        {
            NGUITools.Destroy(children[i].gameObject);
        }
        children.RemoveRange(children.Count - count, count);

        Layout();
        UpdateScroll();
    }

    //
    // clear
    //
    public void Clear()
    {
        var this_obj = gameObject;

        // Every transform child is destroyed, not only the tracked elements. They are copied to a
        // separate list first so the transform is not changed while it is being iterated.
        List<UnityEngine.GameObject> childObjects = new List<UnityEngine.GameObject>(this_obj.transform.childCount);
        foreach (UnityEngine.Transform child in this_obj.transform)
        {
            childObjects.Add(child.gameObject);
        }

        foreach (var child in childObjects)
        {
            NGUITools.Destroy(child);
        }

        children.Clear();
    }

    [UnityEngine.ContextMenu("Execute")]
    public void Generate()
    {
        // Editor command that rebuilds m_initCount elements from the template and makes sure this
        // object has a UIWidget.
        Clear();
        gameObject.CheckAddComponent<UIWidget>();

        for (int i = 0; i < m_initCount; ++i)
        {
            __CreateElement();
        }

        Layout();
    }

    UIWidget __CreateElement()
    {
        var child = NGUITools.AddChild(gameObject, m_element);
        var wdg = child.GetComponent<UIWidget>();
        // Elements are named by index: "0", "1", and so on. An instance without a UIWidget is
        // destroyed and null is returned, so it never enters children.
        if (wdg)
        {
            children.Add(wdg);
            wdg.name = (children.Count - 1).ToString();
        }
        else
        {
            NGUITools.Destroy(child);
        }

        return wdg;
    }

    public void Layout()
    {
        UIMgr.AdjustDepthRecursive(gameObject, true);

        int columns = m_columns;
        // For Vertical, m_columns is the column count. For Horizontal it acts as a row count and
        // columns becomes the count divided by m_columns, rounded up; e.g. 7 elements with
        // m_columns 3 give 3 columns.
        if (m_dir == DIR.Horizontal)
        {
            columns = (children.Count + m_columns - 1) / m_columns;
        }

        // Layout is relative to parentWidget, the nearest UIWidget found from this transform
        // upward.
        UIGridEx.TableLayout(parentWidget, children, columns, x_padding, y_padding, m_align, m_autoAdjustSize);
    }

    public UIWidget parentWidget
    {
        get { return NGUITools.FindInParents<UIWidget>(transform); }
    }

    public void UpdateScroll()
    {
        if (m_children.Count == 0)
        {
            return;
        }

        // NONE does nothing. FIRST or LAST brings that element into view in the nearest
        // UIScrollView above this object, if there is one.
        if (m_scrollMode == AUTO_SCROLL_MODE.LAST)
        {
            UIWidget last = m_children[m_children.Count - 1];

            UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(this.transform);
            if (scrollView != null)
                scrollView.SetGameObjectOnView(last.gameObject, true);
        }
        else if (m_scrollMode == AUTO_SCROLL_MODE.FIRST)
        {
            UIWidget first = m_children[0];

            UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(this.transform);
            if (scrollView != null)
                scrollView.SetGameObjectOnView(first.gameObject, true);
        }
    }
}
