// Stand-in for NGUI: UILabel, a text widget (text, effects, overflow; its size is estimated from the text, nothing is drawn).
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline }
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    [SerializeField] string mText = "";
    public int fontSize = 16;
    public int PrefFontSize;
    public int spacingY;
    public Effect effectStyle = Effect.None;
    public Color effectColor = Color.black;
    public Vector2 effectDistance = Vector2.one;
    public bool supportEncoding = true;
    public NGUIText.SymbolStyle symbolStyle = NGUIText.SymbolStyle.Uncolored;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;

    public string text
    {
        get { return mText; }
        set
        {
            value = value ?? "";
            if (mText == value) return;
            mText = value;
            Resize();
            MarkAsChanged();
        }
    }

    public Overflow overflowMethod { get { return mOverflow; } set { if (mOverflow != value) { mOverflow = value; Resize(); MarkAsChanged(); } } }

    // The text without [RRGGBB]/[-] color codes, as it would be shown.
    public string processedText { get { return supportEncoding ? Regex.Replace(mText, @"\[([0-9a-fA-F]{6}|-)\]", "") : mText; } }

    // No font metrics exist here: a glyph is taken as half the font size wide, a line as the font size high.
    void Resize()
    {
        if (mOverflow != Overflow.ResizeFreely && mOverflow != Overflow.ResizeHeight) return;
        float glyph = Mathf.Max(1f, fontSize * 0.5f);
        string[] lines = processedText.Split('\n');
        int rows = 0, longest = 0;
        foreach (string line in lines)
        {
            if (line.Length > longest) longest = line.Length;
            if (mOverflow == Overflow.ResizeHeight && mWidth > 0) rows += Mathf.Max(1, Mathf.CeilToInt(line.Length * glyph / mWidth));
            else rows++;
        }
        if (mOverflow == Overflow.ResizeFreely) mWidth = Mathf.Max(2, Mathf.CeilToInt(longest * glyph));
        mHeight = Mathf.Max(2, rows * (fontSize + spacingY));
    }
}
