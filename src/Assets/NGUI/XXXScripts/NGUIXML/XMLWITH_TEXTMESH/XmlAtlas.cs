/*
 * A sprite atlas kept as lists. A name is first resolved through the spriteNameMap aliases, then
 * looked up in sprites for its pixel rectangle, a Vector4 of x, y, width and height. That
 * rectangle serves text as symbols or as inline quad tags. The first atlas to wake becomes
 * lastAtlas, the one XmlSprite falls back on.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class XmlAtlas : MonoBehaviour
{
    public static XmlAtlas lastAtlas;

    public Material material;
    public Font DefaultFont;
    public List<XmlSpriteData> sprites = new List<XmlSpriteData>();
    public List<XmlSpriteMap> spriteNameMap = new List<XmlSpriteMap>();
    public List<BMSymbol> symbols = new List<BMSymbol>();

    private void Awake()
    {
        // Later atlases do not replace the first one that woke.
        if (lastAtlas == null)
        {
            lastAtlas = this;
        }
    }

    public string GetRealSpriteName(string spriteName)
    {
        // A name with no alias is returned as given.
        if (XmlSpriteMap.ContainsKey(spriteNameMap, spriteName))
        {
            return XmlSpriteMap.Get(spriteNameMap, spriteName);
        }
        return spriteName;
    }

    public bool HasSprite(string spriteName)
    {
        return XmlSpriteData.ContainsKey(sprites, GetRealSpriteName(spriteName));
    }

    public Vector4 GetSpriteDimensions(string spriteName)
    {
        return XmlSpriteData.Get(sprites, GetRealSpriteName(spriteName));
    }

    public BMSymbol GetSymbol(string sequence)
    {
        foreach (BMSymbol symbol in symbols)
        {
            if (symbol.sequence == sequence)
            {
                return symbol;
            }
        }
        // An unknown sequence such as "[name]" has its brackets trimmed. If a sprite has that
        // name, a symbol is made and cached in symbols, so the loop above finds it next time.
        string spriteName = sequence.Trim('[', ']');
        if (spriteName.Length > 0 && HasSprite(spriteName))
        {
            BMSymbol symbol = new BMSymbol();
            symbol.sequence = sequence;
            symbol.spriteName = spriteName;
            symbols.Add(symbol);
            return symbol;
        }
        return null;
    }

    public string GetSpriteDimensionsForQuad(string spriteName, float fontSize, NGUIText.SymbolStyle symbolStyle)
    {
        Vector4 dims = GetSpriteDimensions(spriteName);
        float textureWidth = 1f;
        float textureHeight = 1f;
        // Without a material or texture, sizes stay 1, and Max keeps the divisions below from
        // dividing by zero.
        if (material != null && material.mainTexture != null)
        {
            textureWidth = Mathf.Max(1, material.mainTexture.width);
            textureHeight = Mathf.Max(1, material.mainTexture.height);
        }
        float x = dims.x / textureWidth;
        // The rectangle's y is flipped into a bottom-up UV: with a texture 256 high, y = 32 and
        // height 64 give 1 - 96/256 = 0.625.
        float y = 1f - (dims.y + dims.w) / textureHeight;
        float width = dims.z / textureWidth;
        float height = dims.w / textureHeight;
        // The size scales with the sprite's width-to-height ratio, but never below the font size:
        // at font size 20, a 64x32 sprite gives 40 and a 32x64 sprite gives 20.
        float size = dims.w > 0f ? fontSize * Mathf.Max(1f, dims.z / dims.w) : fontSize;
        string color = symbolStyle == NGUIText.SymbolStyle.Colored ? string.Empty : " color=#ffffff";
        // InvariantCulture keeps the decimal point a dot whatever the system locale.
        return string.Format(CultureInfo.InvariantCulture,
            "<quad material=1 size={0}{1} x={2} y={3} width={4} height={5} />",
            Mathf.RoundToInt(size), color, x, y, width, height);
    }
}
