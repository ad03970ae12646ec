/*
 * Shows either the opened or the closed child and toggles a highlight child, skipping any child
 * that is missing.
 */
using UnityEngine;

// 宝箱：打开/关闭两种样子，可领取时高亮
//
// 子节点:
//   Opened     打开的宝箱
//   Closed     关闭的宝箱
//   Highlight  高亮
public class XBox : XUIBehaviour
{
    // 切换打开/关闭，同时去掉高亮
    public void SetBoxOpen(bool open)
    {
        __SetActive("Opened", open);
        __SetActive("Closed", !open);
        // Opening or closing always clears the highlight, so callers re-enable it afterwards if
        // the box is still claimable.
        SetHighlight(false);
    }

    public void SetHighlight(bool b)
    {
        __SetActive("Highlight", b);
    }

    private void __SetActive(string childName, bool b)
    {
        GameObject go = xSubObject(childName);
        if (go != null)
        {
            go.SetActive(b);
        }
    }
}
