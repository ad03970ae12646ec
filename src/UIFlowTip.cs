/*
 * Queues and plays floating tips: text, resource amounts or item boxes that rise and fade above a
 * position. The static helpers put a message into s_msgList and ask the UI manager to show this
 * UI. OnShow drains that list, plus the event payload if there is one, into AddFlow. AddFlow
 * spaces flows apart in time through a DynamicTimeSequence. StartFlow builds the widget from the
 * message's template, tweens it upward while fading, and calls the message's "cb" callback when no
 * tween is left running.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//飘字飘图界面
public class UIFlowTip : XUI
{
    /// <summary>
    /// Tweens now running; a finished tween removes itself, and the list becoming empty triggers
    /// the callback.
    /// </summary>
    private List<UITweenMonitor> m_flowList = new List<UITweenMonitor>();  //飘字控制

    private const int FLOW_HEIGHT = 80;  //飘出距离
    private const float FLOW_DELAY = 0.8f;  //飘字之间的间隔
    private const float FLOW_TIME = 1.5f;   //飘一次时间

    /// <summary>
    /// These three fields are overwritten from each message in AddFlow and again in StartFlow. A
    /// message value of zero or less falls back to the matching constant.
    /// </summary>
    private float m_flowHeight;
    private float m_flowDelay;
    private float m_flowTime;
    private DynamicTimeSequence m_waitingList;
    /// <summary>
    /// Time.time of the last StartFlow; with the delay it decides whether the next message can
    /// start at once.
    /// </summary>
    private float m_lastFlowTime = 0;      //上次飘字时间

    private UIFlowTip()
    {
        m_clickThrough = true;
    }

    //飘字飘图间延迟列表
    static List<JsonTree> s_msgList = new List<JsonTree>();

    private void Awake()
    {
        // CheckAddComponent reuses the sequence component if the GameObject already has one.
        m_waitingList = CheckAddComponent<DynamicTimeSequence>(gameObject);
    }

    protected override void OnShow(XEvent ev)
    {
        try
        {
            base.OnShow(ev);

            //上次残留信息
            foreach(var item in s_msgList)
            {
                AddFlow(item);
            }
            // Cleared after draining so the same messages are not replayed on the next show.
            s_msgList.Clear();

            //本次的新信息
            if (ev.ps != null && ev.ps.Count > 0)
            {
                AddFlow(ev.ps);
            }
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    //界面关闭
    protected override void OnClose(XEvent ev)
    {
        base.OnClose(ev);
    }

    private void AddFlow(JsonTree msg)
    {
        float delay = msg.GetFloat("flow_delay");
        // Example: a message without flow_delay, or with 0, gets the 0.8 second gap.
        m_flowDelay = delay > 0 ? delay : FLOW_DELAY;

        float height = msg.GetFloat("flow_height");
        m_flowHeight = height > 0 ? height : FLOW_HEIGHT;

        float time = msg.GetFloat("flow_time");
        m_flowTime = time > 0 ? time : FLOW_TIME;

        // With actions already waiting, the new one is scheduled one delay after the last
        // scheduled action. Example: last at 10.0 with delay 0.8 gives 10.8.
        if (m_waitingList.count > 0)
        {
            m_waitingList.AddTimedAction(m_waitingList[m_waitingList.count - 1].time + m_flowDelay, msg, delegate(object o)
            {
                StartFlow(msg);
            });
        }
        else
        {
            // Queue empty but the last flow started recently: schedule one delay after it.
            // Example: last at 10.0, now 10.3, delay 0.8 gives 10.8. Otherwise the flow starts at
            // once.
            if (Time.time - m_lastFlowTime < m_flowDelay)
            {
                m_waitingList.AddTimedAction(m_flowDelay + m_lastFlowTime, msg, delegate(object o)
                {
                    StartFlow(msg);
                });
            }
            else
            {
                StartFlow(msg);
            }
        }
    }

    private void StartFlow(JsonTree msg)
    {
        // Read again because a delayed message runs after later AddFlow calls may have overwritten
        // these fields.
        float height = msg.GetFloat("flow_height");
        m_flowHeight = height > 0 ? height : FLOW_HEIGHT;
        float time = msg.GetFloat("flow_time");
        m_flowTime = time > 0 ? time : FLOW_TIME;

        GameObject go = CreateWidget(gameObject, msg);
        Vector3 localPos = go.transform.localPosition;
        // Target is the widget's start position raised by the height, 80 units by default.
        localPos.y += m_flowHeight;

        // A group animation runs the position and alpha tweens side by side for the same duration.
        JsonTree animation = JsonTree.Create("type", "group");
        animation.SetSubJsonTree("value", JsonTree.Create(
            "1", JsonTree.Create(
                    "type", "position",
                    "duration", m_flowTime,
                    "position", localPos),
            "2", JsonTree.Create(
                    "type", "alpha",
                    "duration", m_flowTime))
        );

        UITweenMonitor m = new UITweenMonitor();
        m_flowList.Add(m);
        m.Start(go, animation, delegate
        {
            m_flowList.Remove(m);
            GameObject.Destroy(m.gameObject);

            // Only the flow whose tween ends while no other tween runs fires its own cb. A message
            // whose tween ends while others are still running never has its cb called.
            if (m_flowList.Count == 0)//队列中的都飘完了
            {
                EventDelegate.Callback cb = msg.GetObject("cb") as EventDelegate.Callback;
                if (cb != null)
                    cb();
            }
        });
        string sound = msg.GetString("sound");
        if (!String.IsNullOrEmpty(sound))
        {
            UIMgr.instance.PlaySound(sound);
        }

        // Stamped at start, not at end, so the delay measures the gap between starts.
        m_lastFlowTime = Time.time;
    }


    /// <summary>
    /// Every reward key except item_list that has a resource icon floats as a resource tip, with
    /// its value converted to int. item_list is read as a flat list of alternating id and count.
    /// </summary>
    public static void FlowGetRewards(Vector3 pos, JsonTree rewards)
    {
        try
        {
            if (rewards == null)
                return;

            foreach (var kv in rewards)
            {
                if (kv.Key != "item_list" && !string.IsNullOrEmpty(UIMgr.GetResourceIcon(kv.Key)))
                    FlowGetResourceTip(kv.Key, pos, System.Convert.ToInt32(kv.Value));
            }

            List<string> items = rewards.GetStringList("item_list");
            if (items.Count > 0)
            {
                // Steps two at a time and stops before an unpaired last entry. Example:
                // ["a","3","b","1"] floats a x3 and b x1; a list of five entries drops the fifth.
                for (int i = 0; i < items.Count - 1; i += 2)
                {
                    string id = items[i];
                    string count = items[i + 1];

                    JsonTree item = JsonTree.Create(
                        "id", id,
                        "count", count);
                    // Prototype set to the item config so the widget can read name and quality
                    // from it.
                    item.prototype = ConfigManager.GetConfig("item", id);

                    FlowItem(pos, item);
                }
            }
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public static void FlowGetResourceTip(string type, Vector3 pos, int count)
    {
        JsonTree ps = JsonTree.Create(
            "count", count,
            "type", type,
            "pos", pos,
            "template", "flow_resource_tip");
        // Queued, not started here; the next OnShow of this UI drains the queue.
        s_msgList.Add(ps);

        UIMgr.instance.ShowUI("FlowTipUI");
    }

    public static void FlowTip(Vector3 pos, string tip, string template = "flow_tip", string sound = "")
    {
        JsonTree ps = JsonTree.Create(
            "tip", tip,
            "pos", pos,
            "template", template,
            "sound", sound);
        s_msgList.Add(ps);

        UIMgr.instance.ShowUI("FlowTipUI");
    }

    public static void FlowItem(Vector3 pos, JsonTree item, string template = "flow_item", string sound = "")
    {
        JsonTree ps = JsonTree.Create(
            "item", item,
            "pos", pos,
            "template", template,
            "sound", sound);
        s_msgList.Add(ps);

        UIMgr.instance.ShowUI("FlowTipUI");
    }

    /// <summary>
    /// Builds and fills a widget according to the message's template name; an unknown template
    /// yields null.
    /// </summary>
    private static GameObject CreateWidget(GameObject gameObject, JsonTree msg)
    {
        string template = msg.GetString("template");
        GameObject ret = null;
        switch (template)
        {
            case "flow_tip":
                ret = XStyleMgr.instance.AddWidget(gameObject, template);
                UILabel tipLabel = ret.GetWidget<UILabel>("tip");
                tipLabel.text = msg.GetString("tip");
                break;
            case "flow_resource_tip":
                ret = XStyleMgr.instance.AddWidget(gameObject, template);
                GameObject icon_count = ret.FindSubObject("money_count");
                icon_count.GetWidget<UILabel>("value").text = msg.GetString("count");
                // The icon is chosen by the resource type carried in the message.
                icon_count.GetWidget<UISprite>("icon").SetSpriteName(UIMgr.GetResourceIcon(msg.GetString("type")));
                break;
            case "flow_item":
                GameObject go = XStyleMgr.instance.AddWidget(gameObject, template);
                XViewBox viewbox = go.GetComponentInChildren<XViewBox>();
                JsonTree item = msg.GetSubJsonTree("item");
                viewbox.SetItem(item);
                UILabel name_label = go.FindSubObject("name").GetComponent<UILabel>();
                name_label.SetTextKey(item.GetString("name"));
                // The name is coloured by the item's quality value.
                name_label.color = XColorTable.QualityToColor(item.GetInt("quality"));
                ret = go;
                break;
            default:
                break;
        }
        return ret;
    }
}
