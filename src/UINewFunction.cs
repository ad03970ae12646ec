/*
 * Shows feature-unlock notices one at a time. ShowNewFunctionTip queues a key and starts showing
 * only when the popup is not already active. Each dismissal, by ok or by a screen click, closes
 * the current notice and dequeues the next key. The queue is static, so every call shares it.
 */
using System.Collections.Generic;

// 新功能开启提示（NewFunctionUI）：主角升级时每开启一个功能（配置 feature）显示一次功能名
// 同时开启几个时排队，关掉一个再显示下一个。点 ok 或点屏幕关闭
public class UINewFunction : XUI
{
    // 还没显示的功能
    static Queue<string> s_keys = new Queue<string>();

    UINewFunction()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
        animationMode = ANIMATION_MODE.SCALE;
    }

    protected override void OnStart()
    {
        base.OnStart();
        xButton("ok").SetListener(ShowNext);
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        JsonTree cfg = ConfigManager.GetConfig("feature", e.ps.GetString("key"));
        xLabel("name").SetTextKey(cfg.GetString("name"));
    }

    protected override void OnClickScreen()
    {
        base.OnClickScreen();
        ShowNext();
    }

    // 关掉这一个，有排队的就显示下一个
    private void ShowNext()
    {
        CloseUI();
        __ShowNext();
    }

    private static void __ShowNext()
    {
        if (s_keys.Count > 0)
        {
            UIMgr.instance.ShowUI("NewFunctionUI", JsonTree.Create("key", s_keys.Dequeue()));
        }
    }

    public static void ShowNewFunctionTip(string key)
    {
        s_keys.Enqueue(key);
        // If three keys are queued during one level-up, the first call shows one notice and the
        // other two wait for ShowNext.
        if (!UIMgr.instance.IsUIActive("NewFunctionUI"))
        {
            __ShowNext();
        }
    }
}
