/*
 * A UISprite whose material and pixel size come from an XmlAtlas, falling back to the shared
 * lastAtlas when none is assigned.
 */
using UnityEngine;

public class XmlSprite : UISprite
{
    public XmlAtlas atlas;

    public XmlAtlas Atlas
    {
        get
        {
            if (atlas == null)
            {
                atlas = XmlAtlas.lastAtlas;
            }
            return atlas;
        }
        set { atlas = value; }
    }

    public override Material material
    {
        get { return Atlas != null ? Atlas.material : null; }
        // Assignments are ignored, so the material follows the atlas.
        set { }
    }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        // After NGUI's own sizing, width and height are set to the sprite's rectangle when the
        // atlas has it.
        if (Atlas != null && Atlas.HasSprite(spriteName))
        {
            Vector4 dims = Atlas.GetSpriteDimensions(spriteName);
            width = Mathf.RoundToInt(dims.z);
            height = Mathf.RoundToInt(dims.w);
        }
    }
}
