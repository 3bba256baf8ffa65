// Stand-in for NGUI: UISprite, a widget showing one sprite of an atlas (name, type, fill; nothing is drawn).
using UnityEngine;

public class UISprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled }
    public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }

    [SerializeField] string mSpriteName = "";
    [SerializeField] Type mType = Type.Simple;
    [SerializeField] FillDirection mFillDirection = FillDirection.Radial360;
    [SerializeField] float mFillAmount = 1f;
    [SerializeField] bool mInvert;

    /// <summary>
    /// The name is only stored: this sprite has no atlas to look it up in, unlike NGUI's UISprite.
    /// </summary>
    public string spriteName { get { return mSpriteName; } set { if (mSpriteName != value) { mSpriteName = value; MarkAsChanged(); } } }
    public Type type { get { return mType; } set { if (mType != value) { mType = value; MarkAsChanged(); } } }
    public FillDirection fillDirection { get { return mFillDirection; } set { if (mFillDirection != value) { mFillDirection = value; MarkAsChanged(); } } }
    public float fillAmount { get { return mFillAmount; } set { value = Mathf.Clamp01(value); if (mFillAmount != value) { mFillAmount = value; MarkAsChanged(); } } }
    public bool invert { get { return mInvert; } set { if (mInvert != value) { mInvert = value; MarkAsChanged(); } } }
}
