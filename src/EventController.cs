/*
 * Adds listener removal to the event controller, looking up handlers by event name in the handler
 * map the controller keeps.
 */
using System.Collections.Generic;

public partial class EventController
{
    // 移除事件监听：标记失效，下次触发时清除
    public void RemoveEventListener(string name, UnityEngine.MonoBehaviour behaviour,
        CsCallbackFunc csfunc)
    {
        List<XEventHandler> handlers;
        if (m_eventMap.TryGetValue(name, out handlers))
        {
            foreach (XEventHandler h in handlers)
            {
                // A handler matches only when both the behaviour and the callback are equal; every
                // match under the name is flagged, duplicates included.
                if (h.behavior == behaviour && h.csfunc == csfunc)
                {
                    h.FlagDestroy();
                }
            }
        }
    }
}
