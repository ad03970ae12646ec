/*
 * Show finds the shade child of a UI object or builds it on first use, placing it first among the
 * siblings and giving it a sprite, a collider and this component. It then sets the tint and the
 * click callback stored on the component, and Hide deactivates the child. The highlight position
 * and radius are only stored here for code that reads those properties.
 */
using UnityEngine;

// 界面的模态遮罩：挡住界面后面的点击，点击遮罩时回调；dark 时半透明黑色
public class XScreenModalShade : XUIBehaviour
{
    const string SHADE_NAME = "ModalShade";

    EventDelegate.Callback m_onClickScreen;

    public static void Show(GameObject ui, bool dark, EventDelegate.Callback onClickScreen)
    {
        GameObject go = ui.FindSubObject(SHADE_NAME);
        if (go == null)
        {
            go = ui.CheckCreateChildObject(SHADE_NAME);
            // Being the first sibling puts the shade before the UI's other children in hierarchy
            // order.
            go.transform.SetAsFirstSibling();
            go.AddComponent<UISprite>();
            go.AddComponent<BoxCollider>();
            go.AddComponent<XScreenModalShade>();
            // The click listener is wired only when the shade is created. Later Show calls just
            // replace m_onClickScreen, which the listener reads at click time.
            go.SetListener(() => go.GetComponent<XScreenModalShade>().OnClickScreen());
        }

        go.SetActive(true);
        // A shade that is not dark is fully transparent but keeps its collider.
        go.GetComponent<UISprite>().color = dark ? new Color(0f, 0f, 0f, 0.5f) : Color.clear;
        go.GetComponent<XScreenModalShade>().m_onClickScreen = onClickScreen;
    }

    // 遮罩上留出的高亮圆形区域（新手引导指向的控件）
    public Vector3 highlightPos
    {
        get;
        private set;
    }

    public int highlightRadius
    {
        get;
        private set;
    }

    public void SetAreaHighlight(Vector3 pos, int radius)
    {
        highlightPos = pos;
        highlightRadius = radius;
    }

    public static void Hide(GameObject ui)
    {
        GameObject go = ui.FindSubObject(SHADE_NAME);
        if (go != null)
        {
            go.SetActive(false);
        }
    }

    private void OnClickScreen()
    {
        if (m_onClickScreen != null)
        {
            m_onClickScreen();
        }
    }
}
