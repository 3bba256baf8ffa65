// Stand-in for NGUI: UIWidget, the base of every drawn element (color, alpha, depth, pivot, size, its panel).
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;
    protected UIPanel mPanel;
    internal bool mChanged = true;

    public bool autoResizeBoxCollider;

    public Color color { get { return mColor; } set { if (mColor != value) { mColor = value; MarkAsChanged(); } } }
    public float alpha { get { return mColor.a; } set { Color c = mColor; c.a = value; color = c; } }
    public int depth { get { return mDepth; } set { if (mDepth != value) { mDepth = value; MarkAsChanged(); } } }
    public Pivot pivot { get { return mPivot; } set { if (mPivot != value) { mPivot = value; MarkAsChanged(); } } }
    public int width { get { return mWidth; } set { if (mWidth != value) { mWidth = value; SizeChanged(); } } }
    public int height { get { return mHeight; } set { if (mHeight != value) { mHeight = value; SizeChanged(); } } }

    public virtual Material material { get { return null; } set { } }
    public virtual Texture mainTexture { get { Material m = material; return m != null ? m.mainTexture : null; } set { } }

    public UIPanel panel
    {
        get { if (mPanel == null) CreatePanel(); return mPanel; }
        set { mPanel = value; }
    }

    // Offset of the rectangle's lower-left corner from the transform's origin, from the pivot.
    internal Vector2 pivotOffset
    {
        get
        {
            float x = 0f, y = 0f;
            if (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom) x = -mWidth * 0.5f;
            else if (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) x = -mWidth;
            if (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right) y = -mHeight * 0.5f;
            else if (mPivot == Pivot.TopLeft || mPivot == Pivot.Top || mPivot == Pivot.TopRight) y = -mHeight;
            return new Vector2(x, y);
        }
    }

    void SizeChanged()
    {
        MarkAsChanged();
        if (autoResizeBoxCollider)
        {
            BoxCollider box = GetComponent<BoxCollider>();
            if (box != null) NGUITools.UpdateWidgetCollider(box);
        }
    }

    /// <summary>
    /// Only raises mChanged and redraws nothing. In NGUI the widget also marks its panel so the
    /// geometry is rebuilt.
    /// </summary>
    public virtual void MarkAsChanged() { mChanged = true; }
    public void MarkAsChangedLite() { mChanged = true; }
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
    }

    public void CreatePanel()
    {
        if (mPanel == null && enabled && gameObject.activeInHierarchy)
        {
            mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
            if (mPanel != null) mPanel.AddWidget(this);
        }
    }

    public void RemoveFromPanel()
    {
        if (mPanel != null) { mPanel.RemoveWidget(this); mPanel = null; }
    }

    protected virtual void OnEnable() { mChanged = true; CreatePanel(); }
    protected virtual void OnDisable() { RemoveFromPanel(); }
}
