/*
 * Full-screen modal loading screen. Each frame, Update moves the smooth slide bar toward the
 * LoadingMgr progress and brings in a new tip once the configured interval has passed. UpdateTip
 * fills the name, icon and description according to the tip's t_type.
 */
using UnityEngine;

public class UISceneLoading : XUI 
{
    UISceneLoading()
    {
        uiType = UI_TYPE.FULL_SCREEN;
        modal = XUI.MODAL_TYPE.MODAL;
    }

    float m_interval;

    protected override void OnStart()
    {
        m_slider = GetComponentInChildren<XSmoothSlideBar>();
        // Seconds between tips; 5 when the misc config has no tip_refresh_interval.
        m_interval = ConfigManager.misc.GetInt("tip_refresh_interval", 5);
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        // The bar restarts at zero and the tip timer restarts from now, so a reused screen does
        // not carry over the last load.
        m_slider.GetComponent<UISlider>().value = 0;
        m_lastRefreshTiptime = Time.time;
        UpdateTip();
        m_loadSceneState = e.ps.GetObject("load_state") as LoadingMgr;

        GameObject logo = GameObjectEx.FindSubObjectRecursive(gameObject, "logo");
        logo.GetComponent<XLogo>().ShowFx();
    }


    private float m_lastRefreshTiptime = 0;
    private XSmoothSlideBar m_slider;
    private LoadingMgr m_loadSceneState = null;
    void Update()
    {
        if (m_slider != null)
        {
            m_slider.SetTargetValue(LoadingMgr.instance.GetLoadProgress(), true);
        }
        
        
        float curTime = Time.time;
        // With an interval of 5 and the last tip at 10.0 s, the next tip comes on the first frame
        // after 15.0 s.
        if (curTime - m_lastRefreshTiptime > m_interval)
        {
            m_lastRefreshTiptime = curTime;
            UpdateTip();
        }
    }

    void UpdateTip()
    {
        JsonTree tip = TipManager.instance.SelectOneTip();
        UILabel name = xLabel("name");
        name.SetTextKey(tip.GetString("name"));
        
        GameObject icon_area = GameObjectEx.FindSubObjectRecursive(gameObject, "icon_area");

        string type = tip.GetString("t_type");
        // Types 1 and 2 show a bare icon with border 5 in orange, and type 3 shows the item with
        // border 7 in purple. Other types besides 4 change only the name text, keeping the
        // previous tip's icon, colour and description.
        if (type == "1" || type == "2")
        {
            XViewBox vb = icon_area.GetWidget<XViewBox>("vb");
            vb.Clear();
            vb.SetIcon(tip.GetString("icon"));
            vb.SetBorder(XViewBox.GetSkillQualityBoder(5));
            name.color = XColorTable.orange;
            xLabel("desc").SetTextKey(tip.GetString("desc"));
        }
        else if (type == "3")
        {
            XViewBox vb = icon_area.GetWidget<XViewBox>("vb");
            vb.showTip = false;
            vb.SetItem(tip);
            vb.SetBorder(XViewBox.s_itemQualityBorders[7]);
            name.color = XColorTable.purple;
            xLabel("desc").SetTextKey(tip.GetString("desc"));
        }
        else if (type == "4")
        {
            XViewBox vb = icon_area.GetWidget<XViewBox>("vb");
            vb.showTip = false;
            vb.SetItem(tip);
            name.color = XColorTable.purple;
            // Type 4 adds one "name +value" entry per n_cp property, separated by four spaces. The
            // builder is taken with AllocateSB and handed back with FreeSB once its text is read.
            System.Text.StringBuilder sb = JsonTreeEx.AllocateSB();
            sb.Append(Localization.Get(tip.GetString("desc")));
            JsonTree n_cp = tip.GetSubJsonTree("n_cp");
            if (n_cp != null)
            {
                sb.Append("\n");
                foreach (var pair in n_cp)
                {
                    string desc = Localization.Get(pair.Key) + " +" + LocalizationMgr.FormatPropValue(pair.Key, n_cp.GetFloat(pair.Key));
                    sb.Append(desc);
                    sb.Append("    ");
                }
            }
            xLabel("desc").text = sb.ToString();
            JsonTreeEx.FreeSB(sb);

        }
    }

    [ContextMenu("show")]
    void Show()
    {
        UIMgr.instance.ShowUI("SceneLoadingUI");
    }
}
