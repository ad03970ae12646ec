// Stand-in for NGUI's NGUIText (not NGUI): the colors of color tags, as six hex digits "rrggbb".
using UnityEngine;

public static class NGUIText
{
    // "rrggbb" of the color (its alpha is left out), lower case
    public static string EncodeColor(Color c)
    {
        Color32 c32 = c;
        return c32.r.ToString("x2") + c32.g.ToString("x2") + c32.b.ToString("x2");
    }

    // the opaque color of the six hex digits of text at offset; a character that is not a hex digit counts as 0
    public static Color ParseColor(string text, int offset)
    {
        int r = (Hex(text, offset) << 4) | Hex(text, offset + 1);
        int g = (Hex(text, offset + 2) << 4) | Hex(text, offset + 3);
        int b = (Hex(text, offset + 4) << 4) | Hex(text, offset + 5);
        return new Color(r / 255f, g / 255f, b / 255f, 1f);
    }

    static int Hex(string text, int index)
    {
        if (text == null || index < 0 || index >= text.Length) return 0;
        char ch = text[index];
        if (ch >= '0' && ch <= '9') return ch - '0';
        if (ch >= 'a' && ch <= 'f') return ch - 'a' + 10;
        if (ch >= 'A' && ch <= 'F') return ch - 'A' + 10;
        return 0;
    }
}
