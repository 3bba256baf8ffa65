// Stand-in for NGUI: UILocalize, sets its label's text (or sprite's name) from the localization key, again on each language change.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
    public string key;

    void OnLocalize(Localization loc) { Localize(); }
    void Start() { Localize(); }

    public void Localize()
    {
        UILabel label = GetComponent<UILabel>();
        UISprite sprite = GetComponent<UISprite>();
        if (string.IsNullOrEmpty(key) && label != null) key = label.text;
        string val = string.IsNullOrEmpty(key) ? "" : Localization.Localize(key);
        if (label != null) label.text = val;
        else if (sprite != null) sprite.spriteName = val;
    }
}
