/*
 * Displays a message and reports which button was pressed. Ok passes btnIndex 1 and cancel passes
 * 0 to the callback taken from the event parameters.
 */
using UnityEngine;

// 消息框（MessageBoxUI）：文本 msg，按钮 ok / cancel，结果 btnIndex 交给回调
public class UIMessageBox : XUI
{
    UIEventCallback m_cb;

    UIMessageBox()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        base.OnStart();
        xButton("ok").SetListener(() => OnButton(1));
        xButton("cancel").SetListener(() => OnButton(0));
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        string msg = e.ps.GetString("msg");
        // Strings starting with s_ are treated as localization keys; any other text is shown as
        // given.
        if (msg.StartsWith("s_"))
        {
            xLabel("msg").SetTextKey(msg);
        }
        else
        {
            xLabel("msg").text = msg;
        }

        m_cb = e.ps.GetObject("cb") as UIEventCallback;
        // Cancel is visible only in OK_CANCEL mode; otherwise only ok can be pressed.
        xButton("cancel").gameObject.SetActive(e.ps.GetString("mode") == MessageBoxMode.OK_CANCEL.ToString());
    }

    private void OnButton(int btnIndex)
    {
        // The callback is taken and cleared before CloseUI, so it runs at most once and only after
        // the box has closed.
        UIEventCallback cb = m_cb;
        m_cb = null;
        CloseUI();
        if (cb != null)
        {
            cb(JsonTree.Create("btnIndex", btnIndex));
        }
    }
}
