// Stand-in for NGUI: UISlider and UIScrollBar, a value 0..1 that shows itself on a foreground widget and tells onChange listeners.
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour
{
    public static UISlider current;

    public UIWidget foregroundWidget;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] float mValue = 1f;
    int mFullWidth = -1;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            mValue = v;
            ForceUpdate();
            UISlider before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }

    void Start() { ForceUpdate(); }

    // A filled sprite shows the value as its fill amount; any other widget as its width.
    public void ForceUpdate()
    {
        if (foregroundWidget == null) return;
        UISprite sprite = foregroundWidget as UISprite;
        if (sprite != null && sprite.type == UISprite.Type.Filled) { sprite.fillAmount = mValue; return; }
        if (mFullWidth < 0) mFullWidth = foregroundWidget.width;
        foregroundWidget.width = Mathf.RoundToInt(mFullWidth * mValue);
    }
}

public class UIScrollBar : MonoBehaviour
{
    public static UIScrollBar current;

    public UIWidget backgroundWidget;
    public UIWidget foregroundWidget;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] float mValue;
    [SerializeField] float mSize = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            mValue = v;
            UIScrollBar before = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = before;
        }
    }

    /// <summary>
    /// Unlike NGUI's UIScrollBar, setting value or barSize here moves and resizes nothing, because
    /// backgroundWidget and foregroundWidget are never read.
    /// </summary>
    public float barSize { get { return mSize; } set { mSize = Mathf.Clamp01(value); } }
}
