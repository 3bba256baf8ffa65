// Stand-in for NGUI: UITextList, a scrolling list of text lines shown in a label, trimmed to what fits into maxHeight.
using System.Collections.Generic;
using UnityEngine;

public class UITextList : MonoBehaviour
{
    public UILabel textLabel;
    public float maxHeight;
    public int maxEntries = 50;
    readonly List<string> mLines = new List<string>();

    public void Add(string text)
    {
        mLines.Add(text ?? "");
        while (mLines.Count > maxEntries) mLines.RemoveAt(0);
        UILabel label = textLabel != null ? textLabel : GetComponent<UILabel>();
        if (label == null) return;
        int fit = mLines.Count;
        if (maxHeight > 0f) fit = Mathf.Max(1, Mathf.FloorToInt(maxHeight / Mathf.Max(1, label.fontSize + label.spacingY)));
        int first = Mathf.Max(0, mLines.Count - fit);
        label.text = string.Join("\n", mLines.GetRange(first, mLines.Count - first).ToArray());
    }
}
