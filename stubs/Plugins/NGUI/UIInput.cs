// Stand-in for NGUI's UIInput (not NGUI): a text field; `type <path> <text>` sets its value as typing would, and a
// change runs onChange.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    [SerializeField] string m_value = string.Empty;

    [NonSerialized] public List<EventDelegate> onChange = new List<EventDelegate>();

    public string value
    {
        get { return m_value; }
        set
        {
            value = value ?? string.Empty;
            if (m_value == value) return;
            m_value = value;
            EventDelegate.Execute(onChange);
        }
    }
}
