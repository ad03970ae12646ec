// 挖宝洞穴列表中的一项：洞穴图片和名字；没开启时图片变灰，显示锁和开启等级；冷却中显示倒计时
// 点击调用 SetListener 的回调（每次 SetCave 后要重新设置）
//
// 子节点:
//   Icon  XTextureWithMask  洞穴图片（配置 caves.icon）
//   Name  UILabel           洞穴名
//   Lock                    没开启时显示
//   Tip   UILabel           开启等级提示
//   CD    XCountdown + UILabel  冷却倒计时
//   UIButton 在本节点或子节点上
public class XCave : XUIBehaviour
{
    /// <summary>
    /// Click payload and callback. Every SetCave clears them, so a reused item cannot fire a stale
    /// callback.
    /// </summary>
    private JsonTree m_userdata;
    private UIEventCallback m_cb;

    void Awake()
    {
        // The button handler is installed once and reads the fields at click time, so SetListener
        // can swap them later. A click with no callback set does nothing.
        GetComponentInChildren<UIButton>().SetListener(() =>
        {
            if (m_cb != null)
            {
                m_cb(m_userdata);
            }
        });
    }

    public void SetCave(JsonTree cave)
    {
        CaveController caveCtrl = GlobalManager.main_actor.GetCaveController();
        // This single activation check drives the gray icon, the lock and the level tip together.
        bool activated = caveCtrl.IsCaveActivated(cave);

        XTextureWithMask icon = xWidget<XTextureWithMask>("Icon");
        icon.SetTextureBySpriteName(cave.GetString("icon"));
        icon.SetGray(!activated);

        xLabel("Name").SetTextKey(cave.GetString("name"));

        xSubObject("Lock").SetActive(!activated);
        UILabel tip = xLabel("Tip");
        tip.gameObject.SetActive(!activated);
        if (!activated)
        {
            // The tip is formatted only when the cave is locked, with the activation level as the
            // first format argument.
            tip.text = string.Format(Localization.Get("s_cave_level_tips"), caveCtrl.GetCaveActivateLevel(cave));
        }

        m_userdata = null;
        m_cb = null;

        // Any running countdown is stopped and hidden, so StartCD must be called again after
        // SetCave if the cave is still cooling down.
        XCountdown cd = xWidget<XCountdown>("CD");
        cd.StopCountDown();
        cd.gameObject.SetActive(false);
    }

    // 冷却倒计时，结束时隐藏并调用 cb
    public void StartCD(int seconds, XCountdown.MODE mode, EventDelegate.Callback cb)
    {
        XCountdown cd = xWidget<XCountdown>("CD");
        cd.gameObject.SetActive(true);
        // The finish handler hides the countdown before calling cb, so a cb that calls StartCD
        // again leaves the new countdown visible.
        cd.StartCountdown(seconds, mode, () =>
        {
            cd.gameObject.SetActive(false);
            if (cb != null)
            {
                cb();
            }
        });
    }

    // 点击调用 cb(userdata)
    public void SetListener(JsonTree userdata, UIEventCallback cb)
    {
        m_userdata = userdata;
        m_cb = cb;
    }
}
