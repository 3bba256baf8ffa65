// Stand-in for NGUI: ByteReader, reads the lines of a text asset and its "key = value" entries.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ByteReader
{
    readonly byte[] mBuffer;
    int mOffset;

    public ByteReader(byte[] bytes) { mBuffer = bytes ?? new byte[0]; SkipBom(); }
    public ByteReader(TextAsset asset) : this(asset != null ? asset.bytes : null) { }

    void SkipBom()
    {
        if (mBuffer.Length >= 3 && mBuffer[0] == 0xEF && mBuffer[1] == 0xBB && mBuffer[2] == 0xBF) mOffset = 3;
    }

    public bool canRead { get { return mOffset < mBuffer.Length; } }

    // The next line without its line break, or null at the end.
    public string ReadLine()
    {
        if (!canRead) return null;
        int start = mOffset;
        while (mOffset < mBuffer.Length && mBuffer[mOffset] != '\n' && mBuffer[mOffset] != '\r') mOffset++;
        string line = Encoding.UTF8.GetString(mBuffer, start, mOffset - start);
        if (mOffset < mBuffer.Length && mBuffer[mOffset] == '\r') mOffset++;
        if (mOffset < mBuffer.Length && mBuffer[mOffset] == '\n') mOffset++;
        return line;
    }

    // Every "key = value" line (blank lines and // comments skipped); "\n" in a value becomes a line break.
    public Dictionary<string, string> ReadDictionary()
    {
        var dict = new Dictionary<string, string>();
        string line;
        while ((line = ReadLine()) != null)
        {
            if (line.StartsWith("//")) continue;
            int eq = line.IndexOf('=');
            if (eq <= 0) continue;
            string key = line.Substring(0, eq).Trim();
            string val = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
            if (key.Length > 0) dict[key] = val;
        }
        return dict;
    }
}
