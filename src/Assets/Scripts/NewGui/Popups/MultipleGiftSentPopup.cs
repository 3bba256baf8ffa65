/*
 * Shows the localized "MultipleGiftSent" text on awake, with one OK button, also used as the Esc
 * button, that closes it.
 */
using UnityEngine;

public class MultipleGiftSentPopup : IngamePopup
{
    public UILabel Descr;
    public UIButton okButton;

    protected override void ManualAwake()
    {
        Descr.text = Localization.Localize("MultipleGiftSent");
        UIEventListener.Get(okButton.gameObject).onClick = delegate(GameObject go) { Close(); };
        onEscButton = okButton.gameObject;
    }
}
