using System;
using System.Globalization;
using UnityEngine;

// Guards the protected values (pint) inside saved JSON: each is written masked and signed with
// SaveRandom; while CheckSave is on, reading a value whose signature does not match marks the
// save as hacked. The "path" is where the current read is: how many protected values it has
// checked and the first one that failed.
public static class JsonHelper
{
    public static int SaveRandom = GlobalSetup.WealthKey;
    public static bool CheckSave;

    static bool wasHacked;
    static int valuesRead;
    static int firstHackedValue = -1;

    public static bool WasHacked
    {
        get { return wasHacked; }
    }

    public static void ClearHacking()
    {
        wasHacked = false;
        ClearPath();
    }

    public static void ClearPath()
    {
        valuesRead = 0;
        firstHackedValue = -1;
    }

    static uint Mix(uint h)
    {
        unchecked
        {
            h ^= h >> 16;
            h *= 0x7feb352d;
            h ^= h >> 15;
            h *= 0x846ca68b;
            h ^= h >> 16;
        }
        return h;
    }

    static uint Mask()
    {
        return Mix((uint)SaveRandom ^ 0x5bd1e995);
    }

    static uint Signature(uint value)
    {
        unchecked { return Mix(value * 0x9e3779b1 + (uint)SaveRandom); }
    }

    // 16 hex digits: the masked value, then its signature.
    internal static string Seal(int value)
    {
        uint v = unchecked((uint)value);
        return (v ^ Mask()).ToString("x8") + Signature(v).ToString("x8");
    }

    internal static int Unseal(string text)
    {
        uint masked, signature;
        if (text == null || text.Length != 16
            || !uint.TryParse(text.Substring(0, 8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out masked)
            || !uint.TryParse(text.Substring(8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out signature))
            throw new FormatException("Broken protected value in save: " + text);

        uint v = masked ^ Mask();
        valuesRead++;
        if (CheckSave && Signature(v) != signature)
        {
            if (firstHackedValue < 0)
            {
                firstHackedValue = valuesRead;
                Debug.LogWarning("Save hacking detected at protected value #" + valuesRead);
            }
            wasHacked = true;
        }
        return unchecked((int)v);
    }
}
