// Stand-in for NGUI's UILabel (not NGUI): a widget that holds a text, its font size and what happens to text that
// does not fit; nothing is drawn, and `ui` prints the text.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    [SerializeField] string m_text = string.Empty;
    [SerializeField] int m_fontSize = 16;
    [SerializeField] Overflow m_overflow = Overflow.ShrinkContent;

    public string text
    {
        get { return m_text; }
        set { m_text = value ?? string.Empty; }
    }

    public int fontSize { get { return m_fontSize; } set { m_fontSize = value; } }

    public Overflow overflowMethod { get { return m_overflow; } set { m_overflow = value; } }
}
