// Stand-in for NGUI's EventDelegate (not NGUI): a callback kept in a list of callbacks, and the list helpers.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback m_callback;

    public EventDelegate(Callback call) { m_callback = call; }

    internal void Execute()
    {
        if (m_callback != null) m_callback();
    }

    // runs each callback of the list as it was when called (callbacks may change the list)
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate del in list.ToArray())
            if (del != null) del.Execute();
    }

    // the list then holds only this callback
    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        list.Clear();
        return Add(list, callback);
    }

    // adds the callback unless the list already has it
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        foreach (EventDelegate del in list)
            if (del != null && del.m_callback == callback) return del;
        EventDelegate added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }
}
