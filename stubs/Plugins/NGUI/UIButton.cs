// Stand-in for NGUI's UIButton (not NGUI): a click (the OnClick message) runs onClick with UIButton.current set,
// unless the button is disabled (isEnabled false) or the component is off; normalSprite is the sprite it shows.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public static UIButton current;

    [SerializeField] bool m_isEnabled = true;
    [SerializeField] string m_normalSprite;

    [NonSerialized] public List<EventDelegate> onClick = new List<EventDelegate>();

    public bool isEnabled { get { return m_isEnabled; } set { m_isEnabled = value; } }

    // the sprite shown while not pressed: the UISprite on this object takes it (until set, it is that sprite's)
    public string normalSprite
    {
        get
        {
            UISprite sprite = GetComponent<UISprite>();
            return m_normalSprite == null && sprite != null ? sprite.spriteName : m_normalSprite;
        }
        set
        {
            m_normalSprite = value;
            UISprite sprite = GetComponent<UISprite>();
            if (sprite != null) sprite.spriteName = value;
        }
    }

    void OnClick()
    {
        if (!enabled || !m_isEnabled) return;
        UIButton previous = current;
        current = this;
        try
        {
            EventDelegate.Execute(onClick);
        }
        finally
        {
            current = previous;
        }
    }
}
