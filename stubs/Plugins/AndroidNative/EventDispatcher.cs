// Stand-in for the Android Native plug-in's events (not the plug-in): listeners kept by event name, with or without
// the event, called at once, in the order they were added, when the event is dispatched.
using System;
using System.Collections.Generic;

namespace UnionAssets.FLE
{
    public class CEvent
    {
        public CEvent(object data) { this.data = data; }

        public object data { get; private set; }
    }

    public class EventDispatcher
    {
        readonly Dictionary<string, List<Delegate>> m_listeners = new Dictionary<string, List<Delegate>>();

        public void addEventListener(string eventName, Action listener) { Listeners(eventName).Add(listener); }
        public void addEventListener(string eventName, Action<CEvent> listener) { Listeners(eventName).Add(listener); }
        public void removeEventListener(string eventName, Action<CEvent> listener) { Listeners(eventName).Remove(listener); }

        // a listener may add or remove listeners while it is called; that takes effect from the next dispatch
        protected void dispatch(string eventName, object data)
        {
            CEvent e = new CEvent(data);
            foreach (Delegate listener in Listeners(eventName).ToArray())
            {
                if (listener is Action action) action();
                else ((Action<CEvent>)listener)(e);
            }
        }

        List<Delegate> Listeners(string eventName)
        {
            if (!m_listeners.TryGetValue(eventName, out List<Delegate> list))
            {
                list = new List<Delegate>();
                m_listeners[eventName] = list;
            }
            return list;
        }
    }
}
