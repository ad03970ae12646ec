#if NOT_UI_SCRIPT
using System;
using UnityEngine;

public class UIAutoHiddenMessage : XUI
{
    enum STATE
    {
        HIDDEN,
        SHOW
    }

    float m_hiddenTime;
    STATE m_state;
	
    public float m_delayTime = 3.0f;

    UIAutoHiddenMessage()
    {}
    
	protected override void OnStart()
	{
		base.OnStart();
        StartSmartUpdate();
	}

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        string msg = e.ps.GetString("msg");
        if (msg.StartsWith("s_"))
        {
            NGUIEx.SetTextKey(xWidget<UILabel>("Label"), msg);
        }
        else
        {
            xWidget<UILabel>("Label").text = msg;
        }

        m_hiddenTime = m_delayTime;
        m_state = STATE.SHOW;
    }

    protected override void SmartUpdate()
    {
        switch (m_state)
        {
            case STATE.SHOW:
                m_hiddenTime -= m_waitInterval;
                if (m_hiddenTime <= 0)
                {
                    m_state = STATE.HIDDEN;
                    xWidget<UILabel>("Label").text = string.Empty;
                    CloseUI();
                }
            break;
        }
    }
	
}

#endif //NOT_UI_SCRIPT
