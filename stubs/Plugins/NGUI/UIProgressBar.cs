// Stand-ins for NGUI's UIProgressBar and UISlider (not NGUI): a value from 0 to 1; nothing is drawn, and `ui`
// prints the value.
using System;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public delegate void OnDragFinished();

    [SerializeField] float m_value = 1f;

    // called when a drag of the bar ends; there is no dragging here
    [NonSerialized] public OnDragFinished onDragFinished;

    // clamped to 0..1
    public float value
    {
        get { return m_value; }
        set { m_value = Mathf.Clamp01(value); }
    }
}

public class UISlider : UIProgressBar
{
}
