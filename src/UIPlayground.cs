/*
 * Test screen for trying out UI widgets. Pressing play starts effects, a star level, a counter, a
 * delayed skill layout animation and a scale and glow animation on a view box, and it rebinds a
 * checkbox that grows or shrinks the grow bar. Test adds a Show entry to the component's inspector
 * context menu that opens the screen.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class UIPlayground : XUI 
{

    private UIPlayground()
	{
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow(XEvent e)
	{

        try
        {
            base.OnShow(e);

            xWidget<XGrowSlideBar>("XGrowProcessBar").SetTargetValue(10, 1, false, 11, HeroController.s_heroGrowList);



            xButton("play").SetListener(() =>
            {
                UIMgr.instance.PlayFX(xWidget<UIWidget>("abcd"), "ui/pointOfInterest", 5f);
                UIMgr.instance.PlayFX(xWidget<UIWidget>("vb_glow"), "ui/pointOfInterest", 5f);
                XStarLevel xs = xWidget<XStarLevel>("star");
                xs.SetStarLevel(3, "1");

                TimeSequence ts = gameObject.CheckAddComponent<TimeSequence>();
                ts.Clear();
                // __layout runs twice: once at once and again after 5 s.
                ts.AddDelayedAction(0f, null, __layout);
                ts.AddDelayedAction(5f, null, __layout);
                ts.Begin();

                xWidget<XCounter>("counter").StartCount(80, 1254, 2f);

                // 动画测试
                vbScaleAnimation();

                // checkbox
                xWidget<XCheckBox>("XCheckbox").SetListener((bool isCheck) => {
                    Debug.Log(isCheck);
                    if (isCheck)
                    {
                        // Checking adds 192 to the grow bar, and unchecking takes the same amount
                        // off.
                        xWidget<XGrowSlideBar>("XGrowProcessBar").AddValue(192, true);
                    }
                    else
                    {
                        xWidget<XGrowSlideBar>("XGrowProcessBar").ReduceValue(192, true);
                    }
                });

                xWidget<XCheckBox>("XCheckbox").SetCheck(false);
            });
            
        }
        catch (Exception exp)
        {
            GlobalManager.LogException(exp);
        }
	}

    void __layout(object userdata, int no)
    {
        GameObject skill_list = GameObjectEx.FindSubObjectRecursive(gameObject, "skill_list");
        TimeSequence ts = skill_list.CheckAddComponent<TimeSequence>();
        ts.Clear();
        // A no of 0 picks layout_1; any other value picks layout_2.
        GameObject layout = GameObjectEx.FindSubObjectRecursive(gameObject, no != 0 ? "layout_2" : "layout_1");
        for (int i = 0; i < skill_list.transform.childCount; i++)
        {
            GameObject skill = skill_list.transform.GetChild(i).gameObject;
            // Each child skill starts 0.5 s after the one before it, so three skills start moving
            // at 0, 0.5 and 1.0 s. Each move is a 0.5 s tween to the world position of the layout
            // child chosen by __no.
            ts.AddDelayedAction(i * 0.5f, null, new TimeSequenceCallBack((object __userdata, int __no) => {
                GameObject pos = layout.transform.GetChild(__no).gameObject;
                UITweenSequence t = skill.CheckAddComponent<UITweenSequence>();
                Vector3 p = pos.transform.position;
                TweenPosition tt = TweenPosition.Begin(skill, 0.5f, p, true);
            }));
        }

        ts.Begin();
    }

    void vbScaleAnimation()
    {
        JsonTree jt = ConfigManager.GetConfig("item", "2001");
        
        TimeSequence seq = gameObject.CheckAddComponent<TimeSequence>();
        seq.Clear();
        var viewbox = xWidget<XViewBox>("vb");
        viewbox.SetItem(jt);
        var oldScale = viewbox.transform.localScale;
        var newScale = oldScale * 2.5f;
        // The box jumps to 2.5 times its scale and tweens back over 0.4 s. The glow starts as the
        // shrink ends and stops 0.3 s later.
        viewbox.transform.localScale = newScale;
        seq.AddDelayedAction(0, null, (userdata, __no) => {
            TweenScale.Begin(viewbox.gameObject, 0.4f, oldScale);
        });
        seq.AddDelayedAction(0.4f, null, (userdata, __no) => {
            viewbox.StartGlow("vb_glow");
        });
        seq.AddDelayedAction(0.7f, null, (userdata, __no) => {
            viewbox.EndGlow();
        });
        seq.Begin();
    }

	[ContextMenu("Show")]
	void Test()
	{
		UIMgr.instance.ShowUI("PlaygroundUI");
	}
}
