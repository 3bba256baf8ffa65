// Stand-in for NGUI: the Tween* components (position, scale, rotation, alpha, color, width, height), each with its static Begin.
using UnityEngine;

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition comp = UITweener.Begin<TweenPosition>(go, duration);
        comp.from = comp.value;
        comp.to = pos;
        if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
        return comp;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = UITweener.Begin<TweenScale>(go, duration);
        comp.from = comp.value;
        comp.to = scale;
        if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
        return comp;
    }
}

/// <summary>
/// Unlike NGUI's TweenRotation, this one has no static Begin, so from and to must be set by hand
/// before the tween runs.
/// </summary>
public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Quaternion value { get { return transform.localRotation; } set { transform.localRotation = value; } }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Quaternion.Euler(from * (1f - factor) + to * factor);
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    UIWidget mWidget;
    UIPanel mPanel;
    bool mCached;

    // The panel on this object, else a widget on it or below it.
    void Cache()
    {
        if (mCached && (mPanel != null || mWidget != null)) return;
        mCached = true;
        mPanel = GetComponent<UIPanel>();
        if (mPanel == null) mWidget = GetComponent<UIWidget>() ?? GetComponentInChildren<UIWidget>();
    }

    public float value
    {
        get { Cache(); return mPanel != null ? mPanel.alpha : (mWidget != null ? mWidget.alpha : 1f); }
        set { Cache(); if (mPanel != null) mPanel.alpha = value; else if (mWidget != null) mWidget.alpha = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
        return comp;
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    UIWidget mWidget;
    Material mMat;
    bool mCached;

    // A widget on this object or below it, else the material of its renderer.
    void Cache()
    {
        if (mCached && (mWidget != null || mMat != null)) return;
        mCached = true;
        mWidget = GetComponent<UIWidget>() ?? GetComponentInChildren<UIWidget>();
        if (mWidget == null)
        {
            Renderer ren = GetComponent<Renderer>();
            if (ren != null) mMat = ren.material;
        }
    }

    public Color value
    {
        get { Cache(); return mWidget != null ? mWidget.color : (mMat != null ? mMat.color : Color.black); }
        set { Cache(); if (mWidget != null) mWidget.color = value; else if (mMat != null) mMat.color = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
        comp.from = comp.value;
        comp.to = color;
        if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
        return comp;
    }
}

public class TweenWidth : UITweener
{
    public int from = 100;
    public int to = 100;

    public UIWidget cachedWidget { get { return GetComponent<UIWidget>(); } }
    public int value { get { UIWidget w = cachedWidget; return w != null ? w.width : 0; } set { UIWidget w = cachedWidget; if (w != null) w.width = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.RoundToInt(from * (1f - factor) + to * factor); }

    public static TweenWidth Begin(UIWidget widget, float duration, int width)
    {
        TweenWidth comp = UITweener.Begin<TweenWidth>(widget.gameObject, duration);
        comp.from = widget.width;
        comp.to = width;
        if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
        return comp;
    }
}

public class TweenHeight : UITweener
{
    public int from = 100;
    public int to = 100;

    public UIWidget cachedWidget { get { return GetComponent<UIWidget>(); } }
    public int value { get { UIWidget w = cachedWidget; return w != null ? w.height : 0; } set { UIWidget w = cachedWidget; if (w != null) w.height = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.RoundToInt(from * (1f - factor) + to * factor); }

    public static TweenHeight Begin(UIWidget widget, float duration, int height)
    {
        TweenHeight comp = UITweener.Begin<TweenHeight>(widget.gameObject, duration);
        comp.from = widget.height;
        comp.to = height;
        if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
        return comp;
    }
}
