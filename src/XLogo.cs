/*
 * Shows a localized logo effect over this widget. A single effect instance, held in the static
 * s_logoFx, is shared by all XLogo objects: it is created on the first ShowFx and after that
 * reactivated, moved to the current widget and given that widget as its render-order target. Its
 * scale is the widget width divided by 618, e.g. width 309 gives 0.5, and disabling any XLogo
 * hides it.
 */
using UnityEngine;

public class XLogo : XUIBehaviour
{
    private static GameObject s_logoFx;
    private UIWidget m_uiwidget;
    public void ShowFx()
    {
        string fxName = Localization.Get("s_icon_logo_fx");

        m_uiwidget = GetComponent<UIWidget>();

        if (s_logoFx == null)
        {
            s_logoFx = UIMgr.instance.PlayFX(m_uiwidget, "ui/"+fxName, 0f, GlobalManager.root);
        }
        else
        {
            s_logoFx.SetActive(true);
            s_logoFx.SetPosition(m_uiwidget.transform.position);
            UIFXRenderQueueModifier modifier = s_logoFx.CheckAddComponent<UIFXRenderQueueModifier>();
            modifier.m_target = m_uiwidget;
        }

        var scale = m_uiwidget.width / 618f;
        s_logoFx.SetScale(new Vector3(scale, scale, scale));
    }

    protected new void OnDisable()
    {
        base.OnDisable();
        if (s_logoFx != null)
        {
            s_logoFx.SetActive(false);
        }
    }
}
