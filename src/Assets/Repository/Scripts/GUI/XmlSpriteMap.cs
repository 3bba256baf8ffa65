/*
 * Serializable entry mapping a sprite name to a path, searched linearly, with the first match
 * winning.
 */
using System.Collections.Generic;

[System.Serializable]
public class XmlSpriteMap
{
    public string spriteName;
    public string spriteNamePath;

    public static bool ContainsKey(List<XmlSpriteMap> spriteNameMap, string crop)
    {
        foreach (XmlSpriteMap entry in spriteNameMap)
        {
            if (entry.spriteName == crop)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns string.Empty when no entry matches, so callers use ContainsKey to tell a missing
    /// name from an empty path.
    /// </summary>
    public static string Get(List<XmlSpriteMap> spriteNameMap, string crop)
    {
        foreach (XmlSpriteMap entry in spriteNameMap)
        {
            if (entry.spriteName == crop)
            {
                return entry.spriteNamePath;
            }
        }
        return string.Empty;
    }
}
