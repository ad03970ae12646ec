/*
 * Full-screen progress screen that reads a shared UpdateState every frame. Show passes the state
 * in, OnShow keeps it and resets the slider, and Update copies progress and description text to
 * the labels.
 */
using System;
using UnityEngine;

public class UIUpdate: XUI
{
	UpdateState m_updateState;
    UISlider m_slider;
    UILabel m_value;
    UILabel m_updateDesc;

	UIUpdate() : base(){
        uiType = XUI.UI_TYPE.FULL_SCREEN;
	}

    protected override void OnStart()
    {
		base.OnStart ();

        m_slider = this.xWidget<UISlider>("progress");
        m_value = xLabel("progress_value");
        m_updateDesc = xLabel("update_desc");
    }

    protected override void OnShow(XEvent xe)
    {
        try
        {
            base.OnShow(xe);

            // The state object comes from the "update_state" key that Show puts in.
            m_updateState = xe.ps.GetObject("update_state") as UpdateState;
            m_slider.value = 0;
            xLabel("core_version").text = VersionNo.core_version_string;
		}
        catch (Exception e)
        {
            GlobalManager.LogException(e); 
        }
	}

    void Update()
	{
        m_slider.value = m_updateState.progress;

        // Progress is a fraction; it is scaled and truncated, so 0.456 shows "45%".
        m_value.text = (int)(m_updateState.progress * 100) + "%";
        m_updateDesc.text = m_updateState.update_desc;
	}

	public static void Show(UpdateState state)
	{
		JsonTree ps = JsonTree.Create ("update_state", state);
		UIMgr.instance.ShowUI("UpdateUI", ps);
	}
}
