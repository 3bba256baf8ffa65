/*
 * Shows a key name on one or both labels, and is visible only while shortcuts are shown globally
 * and this shortcut is marked active. Sync(bool) records the active flag and Sync applies the
 * visibility. Start marks the shortcut active.
 */
using UnityEngine;

public class ShortCutObject : MonoBehaviour
{
    public UILabel label;
    public XmlLabel labelXml;
    private bool isActiveNow;

    private void Start() {
        Sync(true);
    }

    internal void SetKey(KeyCode keyCode)
    {
    	string keyString = keyCode.ToString();
    	// Digit keys show just the digit: KeyCode.Alpha0 is 48, so Alpha3 (51) minus 48 gives "3".
    	if (keyCode<=KeyCode.Alpha9 && keyCode>=KeyCode.Alpha0) 
    		keyString = ((int)keyCode-48).ToString();

        SetText(keyString);
    }

    /// <summary>
    /// Either label may be unassigned, and each one that is assigned gets the text.
    /// </summary>
    private void SetText(string keyString)
    {
        if (labelXml != null)
        {
            labelXml.text = keyString;
        }
        if (label != null) {

            label.text = keyString;
        }
    }

    /// <summary>
    /// Call this again after GuiBase.ShowShortcuts changes; the object only updates when Sync runs.
    /// </summary>
    public void Sync()
    {
        if (GuiBase.ShowShortcuts && isActiveNow)
        {
            NGUITools.SetActive(gameObject, true);
        }
        else
        {
            NGUITools.SetActive(gameObject, false);
        }
    }


    public void Sync(bool b)
    {
        isActiveNow = b;
        Sync();
    }

    public void SetKey(string keyName)
    {
        // The text for a named input is taken from cInput.
        SetText(cInput.GetText(keyName));
    }
}
