// Stand-in for NGUI: NGUIText, the [RRGGBB] color codes of label text.
using System.Globalization;
using UnityEngine;

public static class NGUIText
{
    public enum SymbolStyle { None, Uncolored, Colored }

    static int Channel(float v) { return Mathf.Clamp(Mathf.RoundToInt(v * 255f), 0, 255); }

    public static string EncodeColor(Color c)
    {
        return Channel(c.r).ToString("X2") + Channel(c.g).ToString("X2") + Channel(c.b).ToString("X2");
    }

    // Six hex digits at `offset`, e.g. "F7C41A", as an opaque color; black when they aren't hex.
    public static Color ParseColor(string text, int offset = 0)
    {
        int rgb;
        if (text == null || offset < 0 || text.Length < offset + 6 ||
            !int.TryParse(text.Substring(offset, 6), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
            return Color.black;
        return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1f);
    }
}
