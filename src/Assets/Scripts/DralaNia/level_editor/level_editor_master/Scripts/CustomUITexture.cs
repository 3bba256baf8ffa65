using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/CustomTexture")]
public class CustomUITexture : UITexture {
    [SerializeField, HideInInspector]
    UnityEngine.Texture mAlphaTexture;

    public TextAsset NativeTexture;
    public TextAsset AlphaTexture;

    public static Dictionary<TextAsset, Texture2D> CompiledNativeTexture = new Dictionary<TextAsset, Texture2D>();
    public static Dictionary<TextAsset, Texture2D> CompiledAlphaTexture = new Dictionary<TextAsset, Texture2D>();

    void LateUpdate() {
        if ((NativeTexture != null) || (AlphaTexture != null)) {
            UnityEngine.Debug.Log("Transpassing textures to new fields!");
        }

        if (NativeTexture != null) {
            MainTextureBin = NativeTexture;
            NativeTexture = null;
        }

        if (AlphaTexture != null) {
            AlphaTextureBin = AlphaTexture;
            AlphaTexture = null;
        }
    }

    TextAsset mMainTextureBin;
    TextAsset mAlphaTextureBin;

    public TextAsset MainTextureBin {
        get {
            return mMainTextureBin;
        }

        set {
            if (mMainTextureBin != value) {
                mMainTextureBin = value;
                Compile();
            }
        }
    }

    public TextAsset AlphaTextureBin {
        get {
            return mAlphaTextureBin;
        }
        set {
            if (mAlphaTextureBin != value) {
                mAlphaTextureBin = value;
                Compile();
            }
        }
    }

    public override UnityEngine.Material material {
        get {

            if (mMat != null) return mMat;
            if (mShader == null) mShader = Shader.Find("Unlit/Transparent Colored sep tex");
#if UNITY_EDITOR

            if (mMat == null) {
                mMat = new Material(mShader);
                mMat.hideFlags = HideFlags.DontSave;
            }
#else
			mMat = new Material(mShader);
			mMat.hideFlags = HideFlags.DontSave;
#endif

            {
                mMat.mainTexture = mTexture;
                mMat.SetTexture("_AlphaTex", mAlphaTexture);
                mPMA = 0;
                return mMat;
            }
        }
        set {
            if (mMat != value) {
                MarkAsChanged();
                mMat = value;
                mPMA = -1;
                MarkAsChanged();
            }
        }
    }

    /// <summary>
    /// Texture used by actual textures. It should not be confused with 'material.mainTexture'.
    /// Returns the set mainTexture, or the material's mainTexture (dynamic textures only).
    /// </summary>

    public override UnityEngine.Texture mainTexture {
        get {
            if (mMat != null) return mMat.mainTexture;
            if (mTexture != null) return mTexture;
            return null;
        }
        set {
            RemoveFromPanel();

            Material mat = material;

            if (mat != null) {
                // Remove this texture from the texture list and destroy the associated material
                panel = null;

                // Assign the new texture
                mTexture = value;
                mat.mainTexture = value;

                // Re-create the material
                MarkAsChangedLite();
                if (enabled) CreatePanel();

                // Re-add this texture to the list
                if (mPanel != null) mPanel.Refresh();
            }
        }
    }

    /// <summary>
    /// Alpha texture used by the material's "_AlphaTex" slot.
    /// Returns the material's alpha texture, or the set alpha texture.
    /// </summary>

    public Texture alphaTexture {
        get {
            if (mMat != null) return mMat.GetTexture("_AlphaTex");
            if (mAlphaTexture != null) return mAlphaTexture;
            return null;
        }
        set {
            RemoveFromPanel();

            Material mat = material;

            if (mat != null) {
                // Remove this texture from the texture list and destroy the associated material
                panel = null;

                // Assign the new texture
                mAlphaTexture = value;
                mat.SetTexture("_AlphaTex", mAlphaTexture);

                // Re-create the material
                MarkAsChangedLite();
                if (enabled) CreatePanel();

                // Re-add this texture to the list
                if (mPanel != null) mPanel.Refresh();
            }
        }
    }

    public void Compile() {

        UnityEngine.Debug.Log("Compile texture: " + this.transform.name);

        if (MainTextureBin != null) {
            if (!CompiledNativeTexture.ContainsKey(MainTextureBin)) {
                UnityEngine.Debug.Log(this + " " + MainTextureBin);
                var tex = new Texture2D(width, height, TextureFormat.RGB565, false);
                tex.LoadImage(MainTextureBin.bytes);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.Apply();
                mainTexture = tex;
                CompiledNativeTexture[MainTextureBin] = tex;
            } else {
                mainTexture = CompiledNativeTexture[MainTextureBin];
            }
        }

        if (AlphaTextureBin != null) {

            if (!CompiledAlphaTexture.ContainsKey(AlphaTextureBin)) {
                var tex = new Texture2D(width, height, TextureFormat.Alpha8, false);
                tex.LoadImage(AlphaTextureBin.bytes);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.Apply();
                alphaTexture = tex;
                CompiledAlphaTexture[AlphaTextureBin] = tex;
            } else {
                alphaTexture = CompiledAlphaTexture[AlphaTextureBin];
            }
        }

    }
}
