// Stand-in for NGUI: UITexture, a widget showing a whole texture through its own material (nothing is drawn).
using UnityEngine;

public class UITexture : UIWidget
{
    [SerializeField] protected Texture mTexture;
    [SerializeField] protected Shader mShader;
    protected Material mMat;
    protected int mPMA = -1;
    [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

    // The part of the texture shown, in 0..1 texture coordinates.
    public Rect uvRect { get { return mRect; } set { if (mRect != value) { mRect = value; MarkAsChanged(); } } }

    public override Material material
    {
        get { return mMat; }
        set { if (mMat != value) { mMat = value; mPMA = -1; MarkAsChanged(); } }
    }

    public override Texture mainTexture
    {
        get { if (mMat != null && mMat.mainTexture != null) return mMat.mainTexture; return mTexture; }
        set
        {
            if (mTexture == value) return;
            mTexture = value;
            if (mMat != null) mMat.mainTexture = value;
            MarkAsChanged();
        }
    }

    public override void MakePixelPerfect()
    {
        Texture tex = mainTexture;
        if (tex != null) { width = tex.width; height = tex.height; }
        base.MakePixelPerfect();
    }
}
