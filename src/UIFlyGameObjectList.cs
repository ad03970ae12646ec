/*
 * Same fly-to-target effect as UIFlyGameObject: copies of given objects are created under the "ui"
 * child at their world positions, then move, scale and fade one after another toward a target.
 * OnShow reads parameters from the event payload, builds the copies and runs FlyTo. FlyTo's
 * completion clears the copies, closes the UI and calls the caller's callback. FlyToClone shows
 * the UI registered as FlyGameObjectUI, the same name UIFlyGameObject.FlyToClone uses.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

//用来实现get item飞向背包的效果
public class UIFlyGameObjectList : XUI
{
    private GameObject ui;

    private UIFlyGameObjectList()
    {
        m_clickThrough = true;
    }

    protected override void OnStart()
    {
        // The copy container; it must exist before OnShow or Clear runs.
        ui = gameObject.FindSubObject("ui");

        base.OnStart();
    }

    protected override void OnShow(XEvent ev)
    {
        try
        {
            base.OnShow(ev);

            // Leftover copies from a previous run are destroyed first.
            Clear();

            IEnumerable<GameObject> goList = ev.ps.GetObject("go_list") as IEnumerable<GameObject>;

            Vector3 targetPos = (Vector3)ev.ps.GetObject("target_pos");
            float targetScaleFactor = ev.ps.GetFloat("target_scale_factor");
            float flyTime = ev.ps.GetFloat("fly_time");
            float flyInterval = ev.ps.GetFloat("fly_interval");
            bool worldSpace = ev.ps.GetBool("world_space");
            bool clone = ev.ps.GetBool("clone");

            EventDelegate.Callback cb = ev.ps.GetObject("cb") as EventDelegate.Callback;

            List<GameObject> cloneGo = new List<GameObject>();

            foreach (var go in goList)
            {
                // Each copy starts at the original's world position so the flight appears to leave
                // from it.
                var g = NGUITools.AddChild(ui, go);
                g.transform.position = go.transform.position;
                cloneGo.Add(g);
            }

            // Depths are adjusted after all copies are added.
            UIMgr.AdjustDepthRecursive(ui);
            FlyTo(gameObject, cloneGo, targetPos, targetScaleFactor, flyTime, flyInterval, worldSpace, delegate
            {
                Clear();
                CloseUI();

                if (cb != null)
                    cb();
            });


        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public static void FlyTo(GameObject seqAttachGo, IEnumerable<GameObject> goList, Vector3 targetPos, float targetScaleFactor, float flyTime, float flyInterval, bool worldSpace, EventDelegate.Callback cb)
    {
        TimeSequence ts = seqAttachGo.CheckAddComponent<TimeSequence>();
        // Pending actions from an earlier call on this GameObject are dropped.
        ts.Clear();
        int i = 0;
        int count = goList.Count();
        // An empty list calls back immediately.
        if (count == 0)
        {
            if (cb != null)
                cb();
            return;
        }
        foreach (GameObject go in goList)
        {
            GameObject go1 = go;
            var idx = i;
            // Staggered start: object i begins after flyInterval * i seconds. Loop variables are
            // copied for each delegate.
            ts.AddDelayedAction(flyInterval * i, null, delegate
            {
                UITweener g = TweenPosition.Begin(go1, flyTime, targetPos, worldSpace);
                TweenScale.Begin(go1, flyTime, go1.transform.localScale * targetScaleFactor);

                g.SetOnFinished(delegate
                {
                    // A 0.1 second fade to zero follows the move.
                    TweenAlpha.Begin(go1, 0.1f, 0).SetOnFinished(()=> {
                        // Only the last scheduled object's fade triggers the callback.
                        if (idx == count - 1 && cb != null)
                            cb();
                    });
                });
            });
            i++;
        }
        ts.Begin();
    }

    private void Clear()
    {
        ui.DestroyAllChildren();
    }

    public static void FlyToClone(IEnumerable<GameObject> goList, Vector3 targetPos, float flyTime, float flyInterval, float targetScaleFactor, EventDelegate.Callback cb)
    {
        JsonTree data = new JsonTree();
        data.SetObject("go_list", goList);
        data.SetObject("target_pos", targetPos);
        data.SetFloat("target_scale_factor", targetScaleFactor);
        data.SetFloat("fly_time", flyTime);
        data.SetFloat("fly_interval", flyInterval);
        // Always world space, so targetPos is a world position.
        data.SetBool("world_space", true);
        data.SetObject("cb", cb);

        UIMgr.instance.ShowUI("FlyGameObjectUI", data);
    }
}
