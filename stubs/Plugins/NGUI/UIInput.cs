// Stand-in for NGUI's UIInput (not NGUI): a text field; `type <path> <text>` sets its value as typing would, and a
// change runs onChange and shows the value on its label.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    [SerializeField] string m_value = string.Empty;

    [NonSerialized] public List<EventDelegate> onChange = new List<EventDelegate>();

    // the label that shows the value (none set: the label on this object, if any)
    public UILabel label;

    public string value
    {
        get { return m_value; }
        set
        {
            value = value ?? string.Empty;
            if (m_value == value) return;
            m_value = value;
            UILabel shown = label != null ? label : GetComponent<UILabel>();
            if (shown != null) shown.text = value;
            EventDelegate.Execute(onChange);
        }
    }
}
