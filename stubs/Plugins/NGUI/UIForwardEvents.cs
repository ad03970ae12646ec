// Stand-in for NGUI's UIForwardEvents (not NGUI): passes the OnClick and OnPress messages this object receives on
// to the target object.
using UnityEngine;

public class UIForwardEvents : MonoBehaviour
{
    public GameObject target;

    void OnClick()
    {
        if (target != null) target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    void OnPress(bool isPressed)
    {
        if (target != null) target.SendMessage("OnPress", isPressed, SendMessageOptions.DontRequireReceiver);
    }
}
