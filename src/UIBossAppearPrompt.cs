#if NOT_UI_SCRIPT
using UnityEngine;

public class UIBossAppearPrompt : XUI
{
    enum STATE
    {
        HIDDEN,
        SHOW
    }
    
    float m_hiddenTime;
    STATE m_state;

    UIBossAppearPrompt()
    {}
    
	protected override void OnStart()
	{
		base.OnStart();
        StartSmartUpdate();
	}

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        UITweenSequence seq = topFrame.CheckAddComponent<UITweenSequence>();
        topFrame.transform.localScale = Vector3.one * 2;
        seq.Clear();
        seq.AddTweener(JsonTree.Create("type", "scale",
                                        "duration", 0.2f,
                                        "scale", Vector3.one));
        seq.Begin();

        m_hiddenTime = ConfigManager.misc.GetFloat("boss_appear_prompt_keep_time");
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
                    CloseUI();
                }
            break;
        }
    }
	
}

#endif //NOT_UI_SCRIPT
