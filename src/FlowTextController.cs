/*
 * Spawns floating HUD text above a game object, animates it with four AnimationCurves and recycles
 * the label widgets. AddText takes a FlowObject from a static per-template pool, or creates one.
 * Init places it under the HUD root at the owner's position. Update then moves, scales and fades
 * each live entry by its age, pushing older entries up so they do not overlap. Once an entry
 * outlives the longest curve, Update returns it to the pool. OnDisable returns every live entry at
 * once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One floating text instance: its widget, the template it came from, its spawn time and the local
/// position that curve offsets are added to.
/// </summary>
public class FlowObject
{
    private Color m_initColor = Color.black;
    public string template_name;
    public float born_time;
    public GameObject flowUI;
    private UILabel m_label;
    /// <summary>
    /// Looks up the label on first use, first by the widget name "val" and then as any child
    /// UILabel, and saves that label's colour as the default colour for Init.
    /// </summary>
    public UILabel label
    {
        get
        {
            if (null == m_label)
            {
                m_label = flowUI.GetWidget<UILabel>("val");
                if (null == m_label)
                {
                    m_label = flowUI.GetComponentInChildren<UILabel>();
                }

                m_initColor = m_label.color;
            }
            return m_label;
        }
    }
    public Vector3 startPos;

    public void Init(GameObject parent, string text, string color, int font_size)
    {
        flowUI.GetComponent<UIWidget>().depth = NGUITools.CalculateNextDepth(parent);
        UIMgr.AdjustDepthRecursive(flowUI, true);
        flowUI.SetParent(GlobalManager.hudRoot);
        // Reading label must happen before the next line, because the first access is what fills
        // m_initColor with the label's own colour.
        label.text = text;
        Color clr = m_initColor;
        if (!string.IsNullOrEmpty(color))
        {
            clr = XColorTable.NameToColor(color);
        }
        // Reading labels fills m_labels on first use, so indexing m_labels inside the loop is
        // valid; colour and size go to every child label, not only the main one.
        for(int i=0; i<labels.Length; ++i)
        {
            m_labels[i].color = clr;
            m_labels[i].fontSize = font_size;
        }
        
        Transform tm = flowUI.transform;
        // Takes the owner's world position, then records the resulting local position under the
        // HUD root as the base for curve offsets.
        tm.position = parent.transform.position;
        // Starts at the same minimum scale that Update clamps to.
        tm.localScale = new Vector3(0.001f, 0.001f, 0.001f);

        startPos = tm.localPosition;
        born_time = Time.time;
    }

    #region for pooled free
    /// <summary>
    /// Only clears the spawn time; text, colour and parent are overwritten by the next Init.
    /// </summary>
    public void Reset()
    {
        born_time = 0;
    }
    #endregion

    UILabel[] m_labels;
    public UILabel[] labels
    {
        get
        {
            if(null == m_labels)
            {
                m_labels = flowUI.GetComponentsInChildren<UILabel>();
            }
            return m_labels;
        }
    }

    public void SetAlpha(float a)
    {
        for (int i = 0; i < labels.Length; ++i)
        {
            m_labels[i].alpha = a;
        }
    }

    public void SetColor(Color clr)
    {
        for (int i = 0; i < labels.Length; ++i)
        {
            m_labels[i].color = clr;
        }
    }
}

public class FlowTextController : MonoBehaviour 
{
    private static GameObject m_poolNode;

    /// <summary>
    /// Lifetime in Update is taken from the keyframes cached here, while positions and fades use
    /// the curves themselves.
    /// </summary>
    void Start()
    {
        offsetsy = offsetYCurve.keys;
        offsetsx = offsetXCurve.keys;
        alphas = alphaCurve.keys;
        scales = scaleCurve.keys;
    }

    /// <summary>
    /// Inactive FlowObjects keyed by template name; static, so all controllers share it.
    /// </summary>
    private static Dictionary<string, Stack<FlowObject>> s_freeCache
     = new Dictionary<string, Stack<FlowObject>>();
    
    FlowObject AllocateFlowObject(string template_name)
    {
        FlowObject fo = null;

        Stack<FlowObject> flows;
        if (s_freeCache.TryGetValue(template_name, out flows)
            && flows.Count > 0)
        {
            // A reused widget is reactivated under this object; Init later moves it under the HUD
            // root.
            fo = flows.Pop();
            fo.flowUI.SetParent(gameObject);
            fo.flowUI.SetActive(true);
        }
        
        if(null == fo)
        {
            fo = new FlowObject();
            fo.flowUI = XStyleMgr.instance.AddWidget(gameObject, template_name);
            fo.template_name = template_name;
        }

        return fo;
    }

    void Free(FlowObject flowObject)
    {
        // Free removes entries from m_flowList, which is why Update and OnDisable walk the list
        // backwards: indices below the removed one stay valid.
        m_flowList.Remove(flowObject);
        flowObject.Reset();

        Stack<FlowObject> flows;
        if (!s_freeCache.ContainsKey(flowObject.template_name))
        {
            flows = new Stack<FlowObject>();
            s_freeCache[flowObject.template_name] = flows;
        }
        else
        {
            flows = s_freeCache[flowObject.template_name];
        }
        flows.Push(flowObject);

        flowObject.flowUI.SetParent(pool_node);
        flowObject.flowUI.SetActive(false);
    }

    GameObject pool_node {
        get {
            if (null == m_poolNode) {
                m_poolNode = GlobalManager.pool_node.CheckCreateChildObject("hud");
            }
            return m_poolNode;
        }
    }

    /// <summary>
    /// Does nothing while the component is disabled, so no entries are added after OnDisable has
    /// emptied the list.
    /// </summary>
    public void AddText(string text, string template, string color, int font_size)
    {
        if(!enabled)
        {
            return;
        }

        FlowObject flowObject = AllocateFlowObject(template);
        if(null == flowObject)
        {
            return;
        }
        
        flowObject.Init(gameObject, text, color, font_size);
        m_flowList.Add(flowObject);
    }
        
    Keyframe[] offsetsy;
    Keyframe[] offsetsx;
    Keyframe[] alphas;
    Keyframe[] scales;
    /// <summary>
    /// With these defaults each text lives 3 seconds: scale reaches full size at 0.25 s, alpha
    /// holds at 1 until second 1 and reaches 0 at second 3, and the text drifts 40 units up and
    /// right.
    /// </summary>
    public AnimationCurve offsetYCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(3, 40));
    public AnimationCurve offsetXCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(3, 40));
    public AnimationCurve alphaCurve = new AnimationCurve(new Keyframe(1, 1), new Keyframe(3, 0));
    public AnimationCurve scaleCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 1));
    
    void Update()
    {
        float now = Time.time;
        float offsetyTime = offsetsy[offsetsy.Length - 1].time;
        float offsetxTime = offsetsx[offsetsx.Length - 1].time;
        float alphaTime = alphas[alphas.Length - 1].time;
        float scaleTime = scales[scales.Length - 1].time;
        // Lifetime is the latest final key time among the four curves; entries older than this are
        // freed.
        float laseTime = Mathf.Max(offsetxTime, Mathf.Max(scaleTime, Mathf.Max(offsetyTime, alphaTime)));
        // minY is the lowest y the next entry may take; it starts unbounded.
        float minY = float.MinValue; // 飘字之间防止重叠功能

        // Newest entries sit at the end, so they are placed first and each older entry is pushed
        // above the one placed before it.
        for (int i = m_flowList.Count - 1; i >= 0; --i)
        {
            FlowObject fo = m_flowList[i];
            float liveTime = now - fo.born_time;
            if (liveTime < 0)
            {
                continue;
            }

            if (liveTime > laseTime)
            {
                Free(fo);
                continue;
            }

            Transform tm = fo.flowUI.transform;
            fo.SetAlpha(alphaCurve.Evaluate(liveTime));
            float scale = scaleCurve.Evaluate(liveTime);
            if(scale < 0.001f)
            {
                scale = 0.001f;
            }
            tm.localScale = new Vector3(scale, scale, scale);

            float offsetY = offsetYCurve.Evaluate(liveTime);
            float offsetX = offsetXCurve.Evaluate(liveTime);
            Vector3 pos = fo.startPos + new Vector3(offsetX, offsetY, 0);
            // 防止飘字重叠
            if (pos.y < minY)
            {
                // Shifting startPos keeps the push in later frames; e.g. a previous entry at y=10
                // with height 20 and scale 1 gives minY=30, so an entry computed at y=25 gets
                // startPos.y += 5 and sits at 30.
                fo.startPos.y += (minY - pos.y);
                pos.y = minY;
            }
            tm.localPosition = pos;
            // The next entry must start at or above this entry's top edge, using its height scaled
            // by the current scale.
            minY = pos.y + fo.label.height * tm.localScale.y;
        }
    }

    List<FlowObject> m_flowList = new List<FlowObject>();

    /// <summary>
    /// Depth one above the newest flow's widget, or above this object's widget when none are live.
    /// </summary>
    int GetNextDepth()
    {
        if (m_flowList.Count == 0)
        {
            return this.gameObject.GetComponent<UIWidget>().depth + 1;
        }
        else
        {
            return m_flowList[m_flowList.Count - 1].flowUI.GetComponent<UIWidget>().depth + 1;
        }

    }

    /// <summary>
    /// True while any entry is still animating.
    /// </summary>
    public bool HaveFlowVisible()
    {
        return 0 != m_flowList.Count;
    }

    [ContextMenu("Test Animations")]
    private void TestAnimations()
    {
        AddText("-222", "flow_enemy_dmg", "red", 24);
    }

    void OnDisable()
    {
        // Skips pooling while the application is quitting.
        if (GlobalManager.isQuitting)
        {
            return;
        }

        for (int i = m_flowList.Count - 1; i >= 0; --i)
        {
            FlowObject fo = m_flowList[i];
            Free(fo);
        }
        m_flowList.Clear();
    }
}
