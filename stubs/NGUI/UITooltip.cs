// Stand-in for NGUI: UITooltip, the one tooltip of the UI: ShowText puts a text into its label and shows it, null hides it.
using UnityEngine;

public class UITooltip : MonoBehaviour
{
    static UITooltip mInstance;
    public static string shownText;

    public UILabel text;

    void Awake() { mInstance = this; }
    void OnDestroy() { if (mInstance == this) mInstance = null; }

    public static void ShowText(string tooltipText)
    {
        shownText = string.IsNullOrEmpty(tooltipText) ? null : tooltipText;
        if (mInstance == null || mInstance.text == null) return;
        mInstance.text.text = shownText ?? "";
        mInstance.text.enabled = shownText != null;
    }
}
