/*
 * Manages what is shown on a hero. Effects are parented to it and tracked by generated uids,
 * floating text is handed to FlowTextController, and scale tweens run as coroutines tracked by
 * uids so they can be cancelled. An effect leaves m_fxs either through RemoveFX, which also
 * disposes it, or through OnAttachFxDestroyed, which only drops the entry. A scale tween removes
 * its own entry when it reaches the target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 英雄的外观：挂在身上的特效、飘字、缩放、模型的渲染器
public class AvatarController : XActorBehaviour
{
    private Dictionary<string, FxEffect> m_fxs = new Dictionary<string, FxEffect>();
    private Dictionary<string, Coroutine> m_scales = new Dictionary<string, Coroutine>();
    private List<Renderer> m_meshRenderers;

    public List<Renderer> meshRenderers
    {
        get
        {
            if (m_meshRenderers == null)
            {
                // The list is built on first use and cached, and it includes inactive children;
                // renderers added after that are not picked up.
                m_meshRenderers = new List<Renderer>(GetComponentsInChildren<Renderer>(true));
            }
            return m_meshRenderers;
        }
    }

    //////////////////////////特效//////////////////////////

    // 在身上挂一个特效，返回其 uid
    public string AddFX(GameObject sender, string fxID, string belongSkillID)
    {
        GameObject go = ObjectBuilder.CreateFxEffect(JsonTree.Create("fx_id", fxID, "sender", sender,
            "belong_skill_id", belongSkillID, "src_object", gameObject, "src_pos", gameObject.GetPosition()));
        FxEffect fx = go != null ? go.GetComponent<FxEffect>() : null;
        if (fx == null)
        {
            // Callers get an empty uid when the effect could not be built; GetFx and RemoveFX then
            // find nothing for it.
            return string.Empty;
        }

        go.SetParent(gameObject, false);
        // Each call gets a fresh uid, so the same fxID can be attached several times and removed
        // one copy at a time.
        string uid = LocalUIDGenerator.NextUID();
        m_fxs[uid] = fx;
        return uid;
    }

    public FxEffect GetFx(string uid)
    {
        FxEffect fx;
        m_fxs.TryGetValue(uid, out fx);
        return fx;
    }

    public void RemoveFX(string uid)
    {
        FxEffect fx;
        if (m_fxs.TryGetValue(uid, out fx))
        {
            m_fxs.Remove(uid);
            if (fx != null)
            {
                fx.Dispose();
            }
        }
    }

    // 挂在身上的特效自行销毁了
    public void OnAttachFxDestroyed(FxEffect fx)
    {
        // The loop runs over a copy because removing from a Dictionary while enumerating it
        // throws; every entry holding this effect is removed.
        foreach (var kv in new List<KeyValuePair<string, FxEffect>>(m_fxs))
        {
            if (kv.Value == fx)
            {
                m_fxs.Remove(kv.Key);
            }
        }
    }

    //////////////////////////飘字//////////////////////////

    // 飘字的样式
    public static void GetPreLoadResource(Dictionary<string, bool> preloads)
    {
        preloads["cssRoot/flow_damage"] = true;
        preloads["cssRoot/flow_critical"] = true;
        preloads["cssRoot/flow_buf"] = true;
    }

    // 头顶飘字（FlowTextController）：template 为飘字样式（cssRoot 下），color 为颜色名
    public void FlowText(string text, string template, string color, int size)
    {
        GetComponent<FlowTextController>().AddText(text, template, color, size);
    }

    public void FlowTextByID(string id)
    {
        FlowTextByID(id, string.Empty);
    }

    // 按 id 飘字：id 即文字的本地化键
    public void FlowTextByID(string id, string text)
    {
        FlowText(Localization.Get(id) + text, "flow_tip", string.Empty, 24);
    }

    // 属性增减的提示
    public void FlowBuffText(string numericType, bool isBuff)
    {
        // Shows the localized property name followed by " +" in green or " -" in red.
        FlowText(Localization.Get(numericType) + (isBuff ? " +" : " -"), "flow_buf", isBuff ? "green" : "red", 24);
    }

    //////////////////////////缩放//////////////////////////

    // 以 speed（每秒）缩放到 target，返回 uid 供 CancelScale
    public string Scale(float target, float speed)
    {
        string uid = LocalUIDGenerator.NextUID();
        m_scales[uid] = StartCoroutine(__Scale(uid, target, speed));
        return uid;
    }

    public void CancelScale(string uid)
    {
        Coroutine co;
        if (!string.IsNullOrEmpty(uid) && m_scales.TryGetValue(uid, out co))
        {
            m_scales.Remove(uid);
            if (co != null)
            {
                StopCoroutine(co);
            }
        }
    }

    IEnumerator __Scale(string uid, float target, float speed)
    {
        float scale = transform.localScale.x;
        // Mathf.MoveTowards lands exactly on the target, so the loop ends; for example, going from
        // 1 to 2 at speed 0.5 takes about two seconds.
        while (scale != target)
        {
            scale = Mathf.MoveTowards(scale, target, speed * Time.deltaTime);
            gameObject.SetScale(scale);
            yield return null;
        }
        // This line is reached only when the tween finishes normally; a cancelled tween is removed
        // in CancelScale instead.
        m_scales.Remove(uid);
    }
}
