/*
 * Fills empty texture slots of the attached UITexture at Awake. The main texture and the
 * material's _AlphaTex slot are each filled from the raw image bytes of a TextAsset. A slot that
 * already holds a texture, or whose TextAsset is unset, is left alone.
 */
using UnityEngine;

public class TextureLoader : MonoBehaviour {

    public int Width;
    public int Height;
    public TextAsset NativeTexture;
    public TextAsset AlphaTexture;

    void Awake() {
        var texture = GetComponent<UITexture>();
        if (texture.mainTexture == null && NativeTexture != null) {
            // Width and Height only size the new texture; LoadImage replaces its size with that of
            // the decoded image.
            Texture2D diffuseTexture = new Texture2D(Width, Height);
            diffuseTexture.LoadImage(NativeTexture.bytes);
            texture.mainTexture = diffuseTexture;
        }
        // The alpha texture is written into the material's _AlphaTex property, not the UITexture
        // itself.
        if (texture.material.GetTexture("_AlphaTex") == null && AlphaTexture != null) {
            Texture2D alphaTexture = new Texture2D(Width, Height);
            alphaTexture.LoadImage(AlphaTexture.bytes);
            texture.material.SetTexture("_AlphaTex", alphaTexture);
        }
    }
}
