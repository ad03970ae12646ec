// Stand-in for NGUI's UIEventListener (not NGUI): turns the OnClick and OnPress messages an object receives into
// calls of its onClick and onPress delegates.
using System;
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    [NonSerialized] public VoidDelegate onClick;
    [NonSerialized] public BoolDelegate onPress;

    // the listener on go, added when there is none
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }

    void OnClick()
    {
        if (onClick != null) onClick(gameObject);
    }

    void OnPress(bool isPressed)
    {
        if (onPress != null) onPress(gameObject, isPressed);
    }
}
