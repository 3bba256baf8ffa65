// Stand-in for NGUI: UIPanel, the container that collects the widgets below it (alpha, depth, clip rectangle; nothing is drawn).
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public enum Clipping { None, HardClip, AlphaClip, SoftClip }

    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;
    [SerializeField] Vector4 mClipRange = Vector4.zero;
    public Clipping clipping = Clipping.None;
    public Vector2 clipSoftness = new Vector2(40f, 40f);
    public readonly List<UIWidget> widgets = new List<UIWidget>();

    public float alpha { get { return mAlpha; } set { float a = Mathf.Clamp01(value); if (mAlpha != a) { mAlpha = a; Refresh(); } } }
    public int depth { get { return mDepth; } set { if (mDepth != value) { mDepth = value; Refresh(); } } }
    // x, y: the clip window's center in the panel's space; z, w: its width and height.
    public Vector4 clipRange { get { return mClipRange; } set { if (mClipRange != value) { mClipRange = value; Refresh(); } } }

    internal void AddWidget(UIWidget w) { if (!widgets.Contains(w)) widgets.Add(w); }
    internal void RemoveWidget(UIWidget w) { widgets.Remove(w); }

    public void Refresh()
    {
        foreach (UIWidget w in widgets) if (w != null) w.MarkAsChanged();
    }

    void OnDisable()
    {
        foreach (UIWidget w in widgets.ToArray()) if (w != null) w.panel = null;
        widgets.Clear();
    }
}
