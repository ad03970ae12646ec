/*
 * Plays HUD reward effects: loot pickups that pop up at a world position and fly into a UI target,
 * and throws that scatter objects outward along arcs. Each loot method creates its widget under
 * the HUD root and fills it with a money amount, an item or nothing. It then hands the widget to
 * one shared tween routine, which calls the caller's callback and destroys the widget. BatchThrow
 * arranges objects in rings, and Throw moves one object along a DOTween path. The instance is
 * assigned in Start, so it is null before that.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;

using Path = DG.Tweening.Plugins.Core.PathCore.Path;


/// <summary>
/// 管理飘字HUD和啥的，包括拉怪物奖励收集动画之类的东西
/// </summary>
public class HudMgr : MonoBehaviour
{
    private static HudMgr _instance;
    public static HudMgr instance
    {
        get
        {
            return _instance;
        }
    }

    void Start()
    {
        _instance = this;
    }

    const string LOOT_MONEY_RES = "cssRoot/loot_money";
    const string LOOT_ITEM_RES = "cssRoot/loot_item";

    /// <summary>
    /// Shows "+money" in the loot-money template's label.
    /// </summary>
    public void LootMoney(Vector3 start_pos, int money, 
        Vector3 targetUIWorldPos, EventDelegate.Callback cb)
    {
        GameObject hudObject = XStyleMgr.instance.AddWidget(GlobalManager.hudRoot,
                    LOOT_MONEY_RES);
        UILabel lb = hudObject.GetComponentInChildren<UILabel>();
        lb.text = "+" + money;

        __PlayLootAnimation(start_pos, hudObject, targetUIWorldPos, cb);
    }

    public void LootItem(Vector3 start_pos, string item_id, int count, 
        Vector3 targetUIWorldPos, EventDelegate.Callback cb)
    {
        GameObject hudObject = XStyleMgr.instance.AddWidget(GlobalManager.hudRoot, LOOT_ITEM_RES);
        XViewBox vb = hudObject.GetComponentInChildren<XViewBox>();
        vb.SetItem(item_id, count);

        __PlayLootAnimation(start_pos, hudObject, targetUIWorldPos, cb);
    }

    public void LootWidget(Vector3 start_pos, Vector3 targetUIWorldPos, 
        string widgetName, out GameObject widget, EventDelegate.Callback cb)
    {
        GameObject hudObject = XStyleMgr.instance.AddWidget(GlobalManager.hudRoot, widgetName);
        // The created widget is handed back through widget so the caller can fill it, but it is
        // destroyed when the animation ends.
        widget = hudObject;

        __PlayLootAnimation(start_pos, widget, targetUIWorldPos, cb);
    }

    public void LootItem(Vector3 start_pos, JsonTree item, 
        Vector3 targetUIWorldPos, EventDelegate.Callback cb)
    {
        GameObject hudObject = XStyleMgr.instance.AddWidget(GlobalManager.hudRoot, LOOT_ITEM_RES);
        XViewBox vb = hudObject.GetComponentInChildren<XViewBox>();
        vb.SetItem(item);

        __PlayLootAnimation(start_pos, hudObject, targetUIWorldPos, cb);
    }

    private void __PlayLootAnimation(Vector3 startWorldPos, 
        GameObject hudObject, Vector3 targetUIWorldPos, EventDelegate.Callback cb)
    {
        // Reuses any sequence already on the object after clearing it, so earlier tweens are not
        // kept.
        UITweenSequence seq = hudObject.CheckAddComponent<UITweenSequence>();
        seq.Clear();
        // The callback runs before the widget is destroyed, so it can still read the widget.
        seq.SetOnFinished(delegate()
        {
            if (null != cb)
            {
                cb();
            }

            XStyleMgr.instance.DestroyWidget(hudObject);
        });

        // The start is converted from a game world position and the end from a UI world position,
        // both into the same desktop space.
        Vector3 hudPos = UIMgr.WorldPosToDesktopPos(startWorldPos);
        Vector3 desktopEndPos = UIMgr.UIWorldPosToDesktopPos(targetUIWorldPos);

        hudObject.transform.localPosition = hudPos;
        
        // The widget starts at 40% of this captured scale, and the popup tween grows it back to
        // full size.
        Vector3 normalScale = hudObject.transform.localScale;
        hudObject.transform.localScale = normalScale * 0.4f;
        JsonTree popupTween = JsonTree.Create("type", "scale", "duration", 0.4f, 
            "scale", normalScale);
        
        seq.AddTweener(popupTween);

        // Tweening to the current position changes nothing visible and only holds the widget in
        // place for 0.3 s.
        JsonTree popupHoldTween = JsonTree.Create("type", "position", "duration", 0.3f, 
            "position", hudPos);
        seq.AddTweener(popupHoldTween);

        // The group combines a move to the target with a shrink to 0.3, both lasting 0.5 s.
        JsonTree vanishTween = JsonTree.Create(
            "type", "group",
            "value", JsonTree.Create(
                "1", JsonTree.Create(
                         "type", "position",
                         "duration", 0.5f,
                         "position", desktopEndPos
                    ),
                "2", JsonTree.Create(
                         "type", "scale",
                         "duration", 0.5f,
                         "scale", new Vector3(0.3f, 0.3f, 0.3f)
                     )
                )
            );
        seq.AddTweener(vanishTween);

        // Fades the widget to alpha 0 over 0.4 s.
        JsonTree vanishHoldTween = JsonTree.Create("type", "alpha", 
            "duration", 0.4f, "alpha", 0f);
        seq.AddTweener(vanishHoldTween);

        seq.Begin();
    }

    /// <summary>
    /// Adds the loot and flow widget templates to the caller's preload set.
    /// </summary>
    public static void GetPreLoadResource(Dictionary<string, bool> preloads)
    {
        preloads[LOOT_ITEM_RES] = true;
        preloads[LOOT_MONEY_RES] = true;

        preloads["cssRoot/flow_item"] = true;
        preloads["cssRoot/flow_tip"] = true;
    }

    public static void Test()
    {
        List<JsonTree> items = new List<JsonTree>();
        items.Add(ConfigManager.GetConfig("item", "5001"));
        items.Add(ConfigManager.GetConfig("item", "5002"));
        items.Add(ConfigManager.GetConfig("item", "5003"));
        items.Add(ConfigManager.GetConfig("item", "5004"));
        items.Add(ConfigManager.GetConfig("item", "5005"));
        items.Add(ConfigManager.GetConfig("item", "5006"));
        items.Add(ConfigManager.GetConfig("item", "5007"));
        items.Add(ConfigManager.GetConfig("item", "5008"));
        items.Add(ConfigManager.GetConfig("item", "5009"));
        items.Add(ConfigManager.GetConfig("item", "5010"));
        items.Add(ConfigManager.GetConfig("item", "5011"));
        items.Add(ConfigManager.GetConfig("item", "5012"));
        items.Add(ConfigManager.GetConfig("item", "5013"));
    }

    /// <summary>
    /// 奖励按梯次抛出，每一圈的数量、距离和时间都翻倍
    /// </summary>
    public static void BatchThrow(List<GameObject> gos, 
        float see, float init_dist, int init_count, float init_time,
        StdCallbackFunc cb = null)
    {
        // Each ring doubles the count, distance and time of the one before, and the last ring
        // takes whatever remains; e.g. 13 objects with init_count 4 give rings of 4, 8 and 1. An
        // empty list leaves on the first pass. The loop only advances while init_count is at least
        // 1. cb is passed to every Throw, so it fires once per object.
        int idx = 0;
        int count = init_count;
        float dt = init_time;
        float dist = init_dist;

        while(true)
        {
            count = Mathf.Min(gos.Count - idx, count);
            float yaw = 0;

            for(int i=0; i<count; ++i)
            {
                var go = gos[idx++];
                
                // Spreads the ring evenly: with count 4, yaw is 0, 90, 180 and 270 degrees.
                yaw = 360.0f * i / count;
                Throw(go, yaw, see, dist, dt, cb);
            }

            count *= 2;
            dist *= 2;
            dt *= 2;

            if (idx == gos.Count)
            {
                break;
            }
        }
    }

    /// <summary>
    /// yaw turns the object's forward direction around world up; see is an elevation angle in
    /// degrees that lifts the midpoint.
    /// </summary>
    public static void Throw(GameObject go, float yaw, float see, float dist, float dt,
        StdCallbackFunc cb)
    {
        Transform tm = go.transform;
        var forward = tm.forward;
        var q = Quaternion.AngleAxis(yaw, Vector3.up);
        forward = q * forward;

        Vector3[] wayPoints = new Vector3[3];
        wayPoints[0] = tm.position;
        wayPoints[1] = wayPoints[0] + forward * dist / 2;
        // Midpoint height is half the distance times tan(see); e.g. dist 4 and see 45 raise it by
        // 2.
        wayPoints[1].y += dist / 2 * Mathf.Tan(see * Mathf.Deg2Rad);
        wayPoints[2] = wayPoints[0] + forward * dist;

        // Catmull-Rom passes through all three points, and OutExpo makes the object leave fast and
        // settle at the end.
        tm.DOPath(wayPoints, dt, PathType.CatmullRom, 
            PathMode.Full3D)
            .SetEase(Ease.OutExpo)
            .OnComplete(delegate(){
                if (null != cb)
                {
                    cb();
                }
            });
    }
}
