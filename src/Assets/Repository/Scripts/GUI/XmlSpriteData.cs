/*
 * Serializable entry mapping a sprite name to its dimensions, with linear lookups over a list in
 * which the first matching name wins.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class XmlSpriteData
{
    public Vector4 dims;
    public string spriteName = "Sprite";

    public static bool ContainsKey(List<XmlSpriteData> sprites, string s)
    {
        foreach (XmlSpriteData sprite in sprites)
        {
            if (sprite.spriteName == s)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns Vector4.zero for a missing name, so ContainsKey is needed to tell a missing name
    /// from a real zero entry.
    /// </summary>
    public static Vector4 Get(List<XmlSpriteData> sprites, string spriteNameReal)
    {
        foreach (XmlSpriteData sprite in sprites)
        {
            if (sprite.spriteName == spriteNameReal)
            {
                return sprite.dims;
            }
        }
        return Vector4.zero;
    }
}
