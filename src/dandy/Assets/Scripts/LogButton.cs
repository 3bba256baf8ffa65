/*
 * Keeps the last ten messages and shows them on the label, one per line with the oldest first.
 * Clicking toggles the log panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class LogButton : MonoBehaviour
{
    private const int MaxLines = 10;

    public UILabel logLabel;
    public GameObject logPanel;

    private readonly List<string> lines = new List<string>();

    internal void SetLogText(string message)
    {
        lines.Add(message);
        // The eleventh message drops the oldest one.
        if (lines.Count > MaxLines)
        {
            lines.RemoveAt(0);
        }
        if (logLabel != null)
        {
            logLabel.text = string.Join("\n", lines.ToArray());
        }
    }

    void OnClick()
    {
        if (logPanel != null)
        {
            NGUITools.SetActive(logPanel, !logPanel.activeSelf);
        }
    }
}
