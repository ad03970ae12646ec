using UnityEngine;

// GameObject 上各控制器组件的取得
public static class GameObjectComponentEx
{
    public static T CheckAddComponent<T>(this GameObject go) where T : Component
    {
        T c = go.GetComponent<T>();
        if (c == null)
        {
            c = go.AddComponent<T>();
        }
        return c;
    }

    public static EventController GetEventController(this GameObject go)
    {
        return go.GetComponent<EventController>();
    }
}
